// 替身（stand-in）：INS 相机 SDK（Garlalin 网口相机的厂家 SDK）的结构体、枚举与回调委托，只含 GarlalinCamera 与 GarlalinEnumerate 用到的。
// 结构体按互操作布局声明（定长 ANSI 字符串、联合体），与原生 SDK 一样经 IntPtr 封送。
using System;
using System.Runtime.InteropServices;
using Cameras.Garlalin;

namespace Cameras.Garlalin
{
    public enum INS_DeviceType
    {
        GigeDevice = 0,
    }

    public enum INS_ConnectEventType
    {
        Connected = 0,
        LostConnected = 1,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_ConnectEventArg
    {
        public INS_ConnectEventType EventType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_DeviceList
    {
        public uint DeviceNum;
        public IntPtr pDevInfo;
    }

    /// <summary>设备信息：名称、序列号、相机的网络地址与看到它的本机网卡地址</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct INS_DeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string IpAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string SubnetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Gateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string HostIp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string HostMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string HostGateway;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_FrameParams
    {
        public IntPtr pFrameData;
        public uint FrameSize;
        public uint FrameWidth;
        public uint FrameHeight;
        public ulong TimeStamp;
        public ulong FrameId;
    }

    /// <summary>节点属性：当前值（整型或浮点，共用 8 字节）与最大/最小/步长</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INS_Node
    {
        public _NumicValue NumicValue;
        public long MaxValue;
        public long MinValue;
        public long IncValue;

        [StructLayout(LayoutKind.Explicit)]
        public struct _NumicValue
        {
            [FieldOffset(0)] public long IntValue;
            [FieldOffset(0)] public double FloatValue;
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct INS_String
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string str;
    }
}

namespace Cameras
{
    /// <summary>INS SDK 的回调委托</summary>
    public static class DelegateCollection
    {
        /// <summary>连接状态回调</summary>
        public delegate void INS_ConnectEventCallback(ref INS_ConnectEventArg eventArg, IntPtr pUser);
        /// <summary>流事件/帧回调（GarlalinCamera 都传 null；模拟设备只登记，帧由 INS_GetOneFrame 取）</summary>
        public delegate void INS_StreamCallback(IntPtr pArg, IntPtr pUser);
    }
}
