namespace EvdaDex
{
    public struct ZenlanoCom_Device
    {
        public string driverName; // Device name.
        public string driverId;   // Device ID.
    }

    public struct ZenlanoCom_HeaderParam
    {
        public uint pImageData;       // Pointer to image data buffer.
        public uint Moving_Roi_Fid;   // Rows summation count.
        public uint Moving_Roi_Cid;   // Columns summation count.
        public uint WinAddrx;         // Start row.
        public uint WinAddry;         // Start column.
        public uint WinWidth;         // Window width.
        public uint WinHeight;        // Window height.
        public float SensorTemp;      // Sensor temperature.
        public uint AGCEnable;        // AGC enable.
        public uint AECEnable;        // AEC enable.
        public uint GainNum;          // Gain value.
        public float IntTime;         // Integration time.
        public uint Cam_Imx_Mode;     // Integration-time gear.
        public uint AutoTemp;         // Thermostat enable.
        public float fPIDOutput;      // PID output.
        public uint Cmos_Reg_Vsize;   // Frame rate.
        public uint Cmos_Reg_Hsize;   // HSIZE.
        public uint CameraNo;         // Area-array camera number.
        public uint LogicVer;         // Logic version.
    }
}
