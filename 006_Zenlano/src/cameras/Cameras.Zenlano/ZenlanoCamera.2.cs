using Cameras.Parms;

namespace Cameras.Zenlano
{
    public partial class ZenlanoCamera
    {
        public override bool SetSampleBinning(EnumBinning binning)
        {
            var result = camera.SetSampleBinning(binning);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.SampleBinning, EnumParamType.Samples);

            return result;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            var result = camera.SetBandBinning(binning);
            if (result)
            {
                zones.Clear();
                InternalParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI);
            }

            return result;
        }

        public override bool SetBandROI(BandZone bandZone)
        {
            int top = bandZone.Offset.Value, height = bandZone.Size.Value;
            if (bandZone.Index == 0 && !bandZone.Enable) // 0 通道关闭时恢复为整个窗口，同 OpenCamera
                camera.GetHeightMax(out top, out height, out _, out _);

            var result = camera.SetRoi(bandZone.Index, bandZone.Enable, top, height);
            if (result)
            {
                zones.Clear();
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            }

            return result;
        }
    }
}
