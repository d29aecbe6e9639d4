namespace Cameras
{
    /// <summary>
    /// 相机ICameraInfo
    /// </summary>
    public class CameraInfo
    {
        /// <summary>
        /// 获取或设置产品码
        /// </summary>
        public int DeviceCode { get; set; }
        /// <summary>
        /// 获取或设置产品型号
        /// </summary>
        public string ModelName { get; set; }
        /// <summary>
        /// 获取或设置设备序列号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 获取或设置传感器序列号
        /// </summary>
        public string SensorSN { get; set; }
        /// <summary>
        /// 获取或设置传感器序列号与波长序列号不匹配
        /// </summary>
        public bool SensorSnUnmatched { get; set; }
        /// <summary>
        /// 获取或设置传感器像素尺寸（微米为单位）
        /// </summary>
        public float PixelSize { get; set; }
        /// <summary>
        /// 获取或设置是否启用Mcu快门 true为启用
        /// </summary>
        public bool EnableMcuShutter { get; set; }
        /// <summary>
        /// 获取或设置是否启用传感器快门 true为启用
        /// </summary>
        public bool EnableSensorShutter { get; set; }
        /// <summary>
        /// 获取或设置传感器类型
        /// </summary>
        public EnumSensorType SensorType { get; set; }
        /// <summary>
        /// 获取或设置连接方式
        /// </summary>
        public EnumConnectionMethod ConnectionMethod { get; set; }
    }
}
