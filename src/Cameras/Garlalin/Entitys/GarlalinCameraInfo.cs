/*
 * Holds the data of one Garlalin GigE camera: the SDK name, the addresses of the camera and of the
 * host adapter that sees it, and the sensor, device and wavelength properties shared through
 * ICameraInfo, ICameraInfo2 and ICameraWaveLength. GarlalinEnumerate fills only the name, serial
 * number, sensor type, connection method and addresses, so the other properties keep their type
 * defaults after enumeration.
 */
namespace Cameras.Garlalin.Entitys
{
    /// <summary>
    /// 网口地址：相机当前地址与看到相机的本机网卡地址
    /// </summary>
    public class GarlalinGigEInfo
    {
        /// <summary>
        /// Addresses are dotted text; Ip and Mask describe the camera, while the Sys properties
        /// describe the host adapter, and both can be passed to IPHandler.IsInSameSubnet.
        /// </summary>
        public string Ip { get; set; }

        public string Mask { get; set; }

        public string Gateway { get; set; }

        public string SysIp { get; set; }

        public string SysMask { get; set; }

        public string SysGateway { get; set; }
    }

    public class GarlalinCameraInfo : ICameraInfo, ICameraInfo2, ICameraWaveLength
    {
        /// <summary>
        /// SDK 设备名称（INS_CreateHandle 用）
        /// </summary>
        public string SensorName { get; set; }

        /// <summary>
        /// 网口地址
        /// </summary>
        public GarlalinGigEInfo GigE { get; set; }

        public EnumSensorType SensorType { get; set; }

        public string SensorSN { get; set; }

        public bool SensorSnUnmatched { get; set; }

        public EnumConnectionMethod ConnectionMethod { get; set; }

        public int DeviceCode { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public bool EnableMotor { get; set; }

        public bool EnableDoubleTrackMotor { get; set; }

        public bool EnableMcuShutter { get; set; }

        public bool EnableSensorShutter { get; set; }

        public bool IsNeutral { get; set; }

        public bool IsPrototype { get; set; }

        public float[] Coefficients { get; set; }

        public int Binning { get; set; }

        public int Bands { get; set; }

        public int BandStart { get; set; }

        public int BandNumber { get; set; }

        public float PixelSize { get; set; }

        public bool RevereseBands { get; set; }

        public bool RevereseSamples { get; set; }

        public float[] FixedWavelengths { get; set; }
    }
}
