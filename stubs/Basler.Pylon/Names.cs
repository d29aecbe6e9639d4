// 替身（stand-in）：Basler pylon .NET SDK 的参数名、相机信息键与枚举，只含 BaslerCamera 与 BaslerEnumerate 调用的成员。
namespace Basler.Pylon
{
    public class BooleanName
    {
        public BooleanName(string name) { Name = name; }
        public string Name { get; }
    }

    public class IntegerName
    {
        public IntegerName(string name) { Name = name; }
        public string Name { get; }
    }

    public class FloatName
    {
        public FloatName(string name) { Name = name; }
        public string Name { get; }
    }

    public class StringName
    {
        public StringName(string name) { Name = name; }
        public string Name { get; }
    }

    public class EnumName
    {
        public EnumName(string name) { Name = name; }
        public string Name { get; }
    }

    public class AcquisitionModeEnum : EnumName
    {
        public AcquisitionModeEnum() : base("AcquisitionMode") { }
        public string Continuous => "Continuous";
    }

    /// <summary>相机节点名</summary>
    public static class PLCamera
    {
        public static BooleanName AcquisitionFrameRateEnable { get; } = new BooleanName("AcquisitionFrameRateEnable");
        public static IntegerName BinningVertical { get; } = new IntegerName("BinningVertical");
        public static IntegerName HeightMax { get; } = new IntegerName("HeightMax");
        public static IntegerName OffsetY { get; } = new IntegerName("OffsetY");
        public static IntegerName Height { get; } = new IntegerName("Height");
        public static IntegerName OffsetX { get; } = new IntegerName("OffsetX");
        public static IntegerName WidthMax { get; } = new IntegerName("WidthMax");
        public static IntegerName Width { get; } = new IntegerName("Width");
        public static EnumName ExposureAuto { get; } = new EnumName("ExposureAuto");
        public static EnumName GainAuto { get; } = new EnumName("GainAuto");
        public static AcquisitionModeEnum AcquisitionMode { get; } = new AcquisitionModeEnum();
    }

    /// <summary>相机信息键</summary>
    public static class CameraInfoKey
    {
        public const string VendorName = "VendorName";
        public const string SerialNumber = "SerialNumber";
        public const string UsbPortVersionBcd = "UsbPortVersionBcd";
    }

    /// <summary>
    /// Only monochrome formats are declared here, whereas pylon's PixelType also covers colour and
    /// Bayer formats, so pylon values outside this list have no counterpart in the stub.
    /// </summary>
    public enum PixelType { Mono8, Mono8signed, Mono10, Mono12, Mono12p, Mono12packed, Mono16 }

    public enum GrabStrategy { OneByOne }

    public enum GrabLoop { ProvidedByStreamGrabber }
}
