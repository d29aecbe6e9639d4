/*
 * Converts between the raw device-information record exchanged with the hardware and an editable
 * object holding plain strings and booleans. The first Parse decodes each byte field to text
 * through CmdHelper and splits the Properties bit field into four switches. The second Parse goes
 * the other way: it rebuilds the bit field and encodes each text field with a length of 30 and
 * UTF-8. The two bit mappings mirror each other, so a round trip keeps the four switches, while
 * ModelDisplayFlag and LimitTimes are always written as zero.
 */
using Singlechips.Cmd;
using Singlechips.Structs;

namespace Singlechips
{
    /// <summary>
    /// 设备信息
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 固件码
        /// </summary>
        public int DeviceCode { get; set; }

        /// <summary>
        /// 内部编号
        /// </summary>
        public string InternalNumber { get; set; }

        /// <summary>
        /// 显示的型号
        /// </summary>
        public string DisplayModel { get; set; }

        /// <summary>
        /// 出厂序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// 硬件版本
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// 原型机标记
        /// </summary>
        public bool IsPrototype { get; set; }

        /// <summary>
        /// 是否为中性点亮
        /// </summary>
        public bool IsNeutral { get; set; }

        /// <summary>
        /// 是否开启了控制板快门
        /// </summary>
        public bool EnableMcuShutter { get; set; }

        /// <summary>
        /// 是否开启了传感器快门
        /// </summary>
        public bool EnableSensorShutter { get; set; }

        /// <summary>
        /// 是否开启了波长选择轮
        /// </summary>
        public bool EnableWavelength { get; set; }

        /// <summary>
        /// 是否开启了亮度调节装置
        /// </summary>
        public bool EnableMotor { get; set; }

        /// <summary>
        /// A flag counts as true only when its byte is exactly 1. Bits 0 and 3 mean enabled when
        /// set, but bits 1 (wavelength) and 2 (motor) mean enabled when clear. For example,
        /// Properties 0x05 gives McuShutter on, Motor off, Wavelength on and SensorShutter off.
        /// </summary>
        public static DeviceInfo Parse(StructDeviceInfo info)
            => new DeviceInfo
            {
                DeviceCode = info.DeviceCode,
                InternalNumber = CmdHelper.Bytes2String(info.InternalNumber),
                DisplayModel = CmdHelper.Bytes2String(info.DisplayModel),
                SerialNumber = CmdHelper.Bytes2String(info.SerialNumber),
                SoftwareVersion = CmdHelper.Bytes2String(info.SoftwareVersion),
                HardwareVersion = CmdHelper.Bytes2String(info.HardwareVersion),
                IsPrototype = info.PrototypeFlag == 1,
                IsNeutral = info.NeutralFlag == 1,
                EnableMcuShutter = (info.Properties & 0x01) == 0x01,
                EnableSensorShutter = (info.Properties & 0x08) == 0x08,
                EnableMotor = (info.Properties & 0x04) != 0x04,
                EnableWavelength = (info.Properties & 0x02) != 0x02,
            };

        /// <summary>
        /// Builds the bit field with the inverted sense for bits 1 and 2: all four features enabled
        /// yields 1|0|0|8 = 0x09, and all disabled yields 0|2|4|0 = 0x06.
        /// </summary>
        public static StructDeviceInfo Parse(DeviceInfo info)
        {
            //bit0:fMcuShutter,bit1:fWavelength,bit2:fMotor,bit3:fSensorShutter
            uint bit3210 = (uint)(
                (info.EnableMcuShutter ? 1 : 0) |
                (info.EnableWavelength ? 0 : 2) |
                (info.EnableMotor ? 0 : 4) |
                (info.EnableSensorShutter ? 8 : 0));

            // DeviceCode is narrowed by a ushort cast, so values outside 0–65535 do not survive
            // it. Flag, ModelDisplayFlag and LimitTimes are fixed constants whatever the source
            // object holds.
            return new StructDeviceInfo
            {
                Flag = (byte)'V',
                DeviceCode = (ushort)info.DeviceCode,
                InternalNumber = CmdHelper.String2Bytes(info.InternalNumber, 30, "utf-8"),
                DisplayModel = CmdHelper.String2Bytes(info.DisplayModel, 30, "utf-8"),
                SerialNumber = CmdHelper.String2Bytes(info.SerialNumber, 30, "utf-8"),
                SoftwareVersion = CmdHelper.String2Bytes(info.SoftwareVersion, 30, "utf-8"),
                HardwareVersion = CmdHelper.String2Bytes(info.HardwareVersion, 30, "utf-8"),
                ModelDisplayFlag = 0x00,
                PrototypeFlag = (byte)(info.IsPrototype ? 0x01 : 0x00),
                NeutralFlag = (byte)(info.IsNeutral ? 0x01 : 0x00),
                LimitTimes = 0,
                Properties = bit3210,
            };
        }
    }
}
