/*
 * Holds one grabbed image: ID, width, height and pixel array; Dispose only drops the array
 * reference.
 */
using System;

namespace IXMELIO
{
  internal class CSImgT : IDisposable
  {
    public readonly long ID;
    public readonly int Width;
    public readonly int Height;
    public ushort[] Range;

    public CSImgT(long id, int width, int height, ushort[] range)
    {
      ID = id;
      Width = width;
      Height = height;
      Range = range;
    }

    public void Dispose()
    {
      Range = null;
    }
  }
}
