namespace Cameras
{
    /// <summary>   
    /// 光谱通用格式  
    /// </summary>
    public class BrireToInfBase
    {
        /// <summary>
        /// 获取或设置产品代码
        /// </summary>
        public int DeviceCode { get; set; }
        /// <summary>
        /// 获取或设置设备的型号
        /// </summary>
        public string DisplayModel { get; set; }
        /// <summary>
        /// 获取或设置内部序列号
        /// </summary>
        public string InternalSN { get; set; }
        /// <summary>
        /// 获取或设置设备序列号SN
        /// </summary>
        public string InstrumentSN { get; set; }
        /// <summary>
        /// 获取或设置MCU程序版本号
        /// </summary>
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// 获取或设置硬件版本号
        /// </summary>
        public string HardwareVersion { get; set; }
        /// <summary>
        /// 获取或设置是否为原型 true代表是
        /// </summary>
        public bool IsPrototype { get; set; } = false;
        /// <summary>
        /// 获取或设置是否为中性产品 true代表是
        /// </summary>
        public bool IsNeutral { get; set; } = false;
        /// <summary>
        /// 获取或设置设备描述性质的文本
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 获取或设置是否启用Mcu滤光轮控制 true为启用
        /// </summary>
        public bool EnableMotor { get; set; }
        /// <summary>
        /// 获取或设置是否启用Mcu双轮滤光控制 true为启用
        /// </summary>
        public bool EnableDoubleTrackMotor { get; set; }
        /// <summary>
        /// 获取或设置Mcu快门控制 true为启用
        /// </summary>
        public bool EnableMcuShutter { get; set; }
        /// <summary>
        /// 获取或设置传感器快门控制 true为启用
        /// </summary>
        public bool EnableSensorShutter { get; set; }
        /// <summary>
        /// 获取或设置是否启用波长 true为启用
        /// </summary>
        public bool EnableWavelength { get; set; } = true;
    }
}
