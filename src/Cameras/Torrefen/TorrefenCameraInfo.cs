/*
 * Holds what enumeration learns about one camera. The SDK device record and name, serial and URL
 * are always set. The model, wave-length and property fields are set only when the device's stored
 * memory block passes the flag check in TorrefenEnumerate; otherwise they keep default values.
 */
using Cameras.Structs;
using Cameras.Torrefen.Expands;

namespace Cameras.Torrefen
{
    public class TorrefenCameraInfo : ICameraInfo
        ,ICameraInfo2
        , ICameraWaveLength
    {
        public EnumSensorType SensorType { get; set; }
        public string SensorSN { get; set; }
        public bool SensorSnUnmatched { get; set; }
        public EnumConnectionMethod ConnectionMethod { get; set; }
        public string SensorName { get; set; }
        public string SensorUrl { get; set; }

        /// <summary>
        /// The raw SDK device record; TorrefenCamera.OpenCamera passes it to OpenDevice to reach
        /// this device.
        /// </summary>
        public TorrefenCameraSdk.DeviceInformation Information { get; set; }

        /// <summary>
        /// From here on the values come from the device's stored memory, read during enumeration.
        /// </summary>
        public int DeviceCode { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public float[] Coefficients { get; set; }
        public int Binning { get; set; }
        public int Bands { get; set; }
        public int BandStart { get; set; }
        public int BandNumber { get; set; }
        public float PixelSize { get; set; }

        /// <summary>
        /// Each of these flags is one bit of the stored Properties value, tested separately.
        /// </summary>
        public bool EnableMotor { get; set; }
        public bool EnableDoubleTrackMotor { get; set; }
        public bool EnableMcuShutter { get; set; }
        public bool EnableSensorShutter { get; set; }
        public bool RevereseBands { get; set; }
        public bool RevereseSamples { get; set; }
        public bool IsNeutral { get; set; }
        public bool IsPrototype { get; set; }
        public float[] FixedWavelengths { get; set; }
    }
}
