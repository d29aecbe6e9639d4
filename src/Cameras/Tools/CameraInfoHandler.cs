/*
 * Extension methods that read optional wavelength and device data from any ICameraInfo. Both
 * casting helpers return the same object when it implements the wanted interface and otherwise a
 * new all-default object, so callers never get null. The band helpers build on them to report a
 * fixed wavelength count and to rescale the stored band start and count to another binning.
 */
namespace Cameras.Tools
{
    /// <summary>
    /// 相机信息扩展
    /// </summary>
    public static class CameraInfoHandler
    {
        /// <summary>
        /// 获取波长信息（同一对象，无波长信息时为空对象）
        /// </summary>
        public static ICameraWaveLength ToCameraWaveLength(this ICameraInfo info)
        {
            return info as ICameraWaveLength ?? new EmptyCameraInfo();
        }
        /// <summary>
        /// 获取相机信息2（同一对象，没有时为空对象）
        /// </summary>
        public static ICameraInfo2 ToCameraInfo2(this ICameraInfo info)
        {
            return info as ICameraInfo2 ?? new EmptyCameraInfo();
        }
        /// <summary>
        /// 获取固定波长数量，0为不固定
        /// </summary>
        public static int ToCameraWaveLengthByFixedCount(this ICameraInfo info)
        {
            var wave = info.ToCameraWaveLength();
            // A non-empty FixedWavelengths list wins; otherwise the device code decides, so 5060
            // gives 60, while an unknown code or an info without ICameraInfo2 (DeviceCode 0) gives
            // 0.
            if (wave.FixedWavelengths is not null && wave.FixedWavelengths.Length > 0)
                return wave.FixedWavelengths.Length;
            return info.ToCameraInfo2().DeviceCode switch
            {
                5030 => 30,
                5060 => 60,
                5090 => 90,
                50120 => 120,
                50150 => 150,
                50180 => 180,
                _ => 0,
            };
        }
        /// <summary>
        /// 获取指定合并下的起始波段
        /// </summary>
        public static int ToCameraWaveLengthByBandStart(this ICameraInfo info, int binning)
        {
            var wave = info.ToCameraWaveLength();
            // The stored value is in units of the stored binning, so it is scaled to unbinned rows
            // and then divided: BandStart 100 at Binning 2 asked for binning 4 gives 100 × 2 / 4 =
            // 50. Division rounds down, binning 0 throws DivideByZeroException, and an info
            // without wavelength data gives 0.
            return wave.BandStart * wave.Binning / binning;
        }
        /// <summary>
        /// 获取指定合并下的波段数量
        /// </summary>
        public static int ToCameraWaveLengthByBandNumber(this ICameraInfo info, int binning)
        {
            var wave = info.ToCameraWaveLength();
            return wave.BandNumber * wave.Binning / binning;
        }

        /// <summary>
        /// 没有波长信息或相机信息2时的空对象
        /// </summary>
        private class EmptyCameraInfo : ICameraWaveLength, ICameraInfo2
        {
            public float[] Coefficients { get; set; }
            public int Binning { get; set; }
            public int Bands { get; set; }
            public int BandStart { get; set; }
            public int BandNumber { get; set; }
            public float PixelSize { get; set; }
            public bool RevereseBands { get; set; }
            public bool RevereseSamples { get; set; }
            public float[] FixedWavelengths { get; set; }
            public int DeviceCode { get; set; }
            public string ModelName { get; set; }
            public string SerialNumber { get; set; }
            public bool EnableMotor { get; set; }
            public bool EnableDoubleTrackMotor { get; set; }
            public bool EnableMcuShutter { get; set; }
            public bool EnableSensorShutter { get; set; }
            public bool IsNeutral { get; set; }
            public bool IsPrototype { get; set; }
        }
    }
}
