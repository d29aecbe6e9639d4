/*
 * Holds descriptive and configuration data for one camera as plain settable properties with no
 * logic: the Sapera acquisition resource to open, device identity, sensor type and serial,
 * connection method, hardware feature flags and spectral parameters.
 */
using Cameras.ZenlanoCameraLink.Expands;

namespace Cameras.ZenlanoCameraLink.Entitys
{
    public class ZenlanoCameraLinkInfo : ICameraInfo, ICameraInfo2, ICameraWaveLength
    {
        /// <summary>
        /// Sapera acquisition resource of the camera
        /// </summary>
        public SaperaAcquisitionResource Resource { get; set; }

        /// <summary>
        /// device name and ID
        /// </summary>
        public global::ZenlanoCom_Device Device { get; set; }

        /// <summary>
        /// sensor Type
        /// </summary>
        public EnumSensorType SensorType { get; set; }

        /// <summary>
        /// sensor SN
        /// </summary>
        public string SensorSN { get; set; }

        /// <summary>
        /// SN confirm detect flag
        /// </summary>
        public bool SensorSnUnmatched { get; set; }

        /// <summary>
        /// conection method
        /// </summary>
        public EnumConnectionMethod ConnectionMethod { get; set; }
        /// <summary>
        /// Int and bool properties start at zero or false, and strings and arrays at null, until a
        /// caller assigns them; nothing here checks or links their values.
        /// </summary>
        public int DeviceCode { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public bool EnableMotor { get; set; }
        public bool EnableDoubleTrackMotor { get; set; }
        public bool EnableMcuShutter { get; set; }
        public bool EnableSensorShutter { get; set; }
        public bool IsNeutral { get; set; }
        public bool IsPrototype { get; set; }

        // SpectralParas 
        public float[] Coefficients { get; set; }
        /// <summary>
        /// Binning, band and pixel-size values are stored as given, with no range or consistency
        /// checks among them or against Coefficients.
        /// </summary>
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
