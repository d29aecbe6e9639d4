/// <summary>
/// Value type: a default instance has both strings null.
/// </summary>
public struct ZenlanoCom_Device
{
    public string driverName; //设备名
    public string driverId;   //设备ID
}

/// <summary>
/// Mutable struct: assigning it copies every field, so edits to a copy don't reach the original.
/// </summary>
public struct ZenlanoCom_HeaderParam //图像头结构体
{
    public uint pImageData;           //保存图像数据指针
    public uint Moving_Roi_Fid;       //行明细
    public uint Moving_Roi_Cid;       //列明细    
    public uint WinAddrx;           //起始行
    public uint WinAddry;           //起始列
    public uint WinWidth;           //行宽度
    public uint WinHeight;          //列高度
    public float SensorTemp;         //Sensor温度
    public uint AGCEnable;          //AGC使能
    public uint AECEnable;          //AEC使能
    public uint GainNum;            //增益值
    public float IntTime;            //积分时间
    public uint Cam_Imx_Mode;        //积分挡位
    public uint AutoTemp;           //恒温使能
    public float fPIDOutput;         //PID输出
    public uint Cmos_Reg_Vsize;      //帧频
    public uint CameraNo;            //面阵相机序号
    public uint LogicVer;            //逻辑版本
}
