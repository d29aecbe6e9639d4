/*
 * Each factory method ignores its interleave argument and returns the BIL implementation of the
 * matching abstract processor: line, point, SPE or surface.
 */
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc.BIL;
using Hyperspectral.Tools;

namespace Hyperspectral.SpectralProc
{
  public class SpectraFactory
  {
    public static SpectraOfLine SpectraOfLine(EnumInterleave interleave)
    {
      return new LineBIL();
    }

    public static SpectraOfPoint SpectraOfPoint(EnumInterleave interleave)
    {
      return new PointBIL();
    }

    public static SpectraOfSPE SpectraOfSPE(EnumInterleave interleave)
    {
      return new SPEBIL();
    }
    public static SpectraOfSurface SpectraOfSurface(EnumInterleave interleave)
    {
      return new SurfaceBIL();
    }
  }
}
