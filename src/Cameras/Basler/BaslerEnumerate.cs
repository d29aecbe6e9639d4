using System;
using System.Collections.Generic;
using Basler.Pylon;
using Cameras;

namespace Cameras.Basler
{
    /// <summary>
    /// Lists the devices pylon finds and wraps each one whose vendor name is "Basler". Other
    /// vendors are skipped, and an empty list comes back when none match.
    /// </summary>
    public class BaslerEnumerate : Enumerate
    {

        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> cameras = new List<ICameraInfo>();
            foreach (global::Basler.Pylon.ICameraInfo cameraInfo in global::Basler.Pylon.CameraFinder.Enumerate())
            {
                // Exact, case-sensitive comparison, so a device reporting the vendor in any other
                // spelling is dropped.
                if (cameraInfo[CameraInfoKey.VendorName] == "Basler")
                {
                    // Only the pylon handle, the serial and the connection method are filled in;
                    // DeviceCode, ModelName, the wave fields and the flags keep their defaults.
                    // The port version is parsed as hex and compared with 800. A missing key or
                    // any other value counts as GigE. A value that isn't hex throws
                    // FormatException, which ends the whole enumeration.
                    cameras.Add(new BaslerCameraInfo()
                    {
                        Camera = cameraInfo,
                        SensorSN = cameraInfo[CameraInfoKey.SerialNumber],
                        SensorType = EnumSensorType.None,
                        ConnectionMethod = (cameraInfo.ContainsKey(CameraInfoKey.UsbPortVersionBcd) && Convert.ToInt32(cameraInfo[CameraInfoKey.UsbPortVersionBcd], 16) == 800) ? EnumConnectionMethod.USB3 : EnumConnectionMethod.GigE
                    });
                }
            }
            return cameras;
        }

    }


    /// <summary>
    /// Also implements ICameraInfo2 and ICameraWaveLength, so the Camera constructor builds Info
    /// from it and copies PixelSize.
    /// </summary>
    public class BaslerCameraInfo : ICameraInfo, ICameraInfo2, ICameraWaveLength
    {
        /// <summary>
        /// Basler 的相机信息
        /// </summary>
        public global::Basler.Pylon.ICameraInfo Camera { get; set; }
        /// <summary>
        /// 传感器类型
        /// </summary>
        public EnumSensorType SensorType { get; set; }
        /// <summary>
        /// 传感器厂家编码
        /// </summary>
        public string SensorSN { get; set; }
        /// <summary>
        /// 传感器编码不匹配
        /// </summary>
        public bool SensorSnUnmatched { get; set; }
        /// <summary>
        /// 链接方法
        /// </summary>
        public EnumConnectionMethod ConnectionMethod { get; set; }
        /// <summary>
        /// 设备设别码
        /// </summary>
        public int DeviceCode { get; set; }
        /// <summary>
        /// 相机型号 
        /// </summary>
        public string ModelName { get; set; }
        /// <summary>
        /// 相机序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 开启电机控制 
        /// </summary>
        public bool EnableMotor { get; set; }
        /// <summary>
        /// 开启双轨道电机控制 
        /// </summary>
        public bool EnableDoubleTrackMotor { get; set; }
        /// <summary>
        /// 开启机械快门 
        /// </summary>
        public bool EnableMcuShutter { get; set; }
        /// <summary>
        /// 开启快门，电子快门 (目前只有sony的imx304).
        /// </summary>
        public bool EnableSensorShutter { get; set; }
        /// <summary>
        /// 是中性相机，直接进入下一个校正
        /// </summary>
        public bool IsNeutral { get; set; }
        /// <summary>
        /// 是原型
        /// </summary>
        public bool IsPrototype { get; set; }
        /// <summary>
        /// 系数
        /// </summary>
        public float[] Coefficients { get; set; }
        /// <summary>
        /// 合并像素
        /// </summary>
        public int Binning { get; set; }
        /// <summary>
        /// 通道数量
        /// </summary>
        public int Bands { get; set; }
        /// <summary>
        /// 通道开始序号
        /// </summary>
        public int BandStart { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int BandNumber { get; set; }
        /// <summary>
        /// 像素大小
        /// </summary>
        public float PixelSize { get; set; }
        /// <summary>
        /// 每个波段的波长不相同
        /// </summary>
        public bool RevereseBands { get; set; }
        /// <summary>
        /// 每个样本的波长不相同（针对SAMPLE 推扫）
        /// </summary>
        public bool RevereseSamples { get; set; }

        /// <summary>
        /// 波长
        /// </summary>
        public float[] FixedWavelengths { get; set; }

    }



}
