// 替身（stand-in）：INS 相机 SDK 的函数入口 DllModule（Garlalin 网口相机的厂家原生 SDK，此处无法获得），
// 只含 GarlalinCamera 与 GarlalinEnumerate 调用的 INS_* 函数，托管实现，驱动 SimulatedGigEDevice.Devices 中的模拟设备。返回 1 为成功。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using static Cameras.DelegateCollection;

namespace Cameras.Garlalin
{
    /// <summary>一个设备句柄</summary>
    internal class InsSession
    {
        public SimulatedGigEDevice Device;
        /// <summary>INS_GetNodeProperties 返回的节点缓冲（SDK 持有）</summary>
        public IntPtr Node = Marshal.AllocHGlobal(Marshal.SizeOf<INS_Node>());
        public INS_ConnectEventCallback Callback;
        public IntPtr User;

        public void ConnectionLost()
        {
            var eventArg = new INS_ConnectEventArg { EventType = INS_ConnectEventType.LostConnected };
            Callback?.Invoke(ref eventArg, User);
        }
    }

    public static class DllModule
    {
        static readonly object sync = new object();
        static readonly Dictionary<IntPtr, InsSession> sessions = new Dictionary<IntPtr, InsSession>();
        static long lastHandle;
        /// <summary>INS_EnumDevices 给出的设备信息数组，保留到下一次枚举</summary>
        static IntPtr deviceInfos;

        /// <summary>句柄已打开的设备</summary>
        static SimulatedGigEDevice Opened(IntPtr handle)
        {
            lock (sync)
                return sessions.TryGetValue(handle, out var session) && session.Device.Owner == session ? session.Device : null;
        }

        /// <summary>句柄已打开且仍连接的设备</summary>
        static SimulatedGigEDevice Connected(IntPtr handle) => Opened(handle) is { Connected: true } device ? device : null;

        public static int INS_EnumDevices(ref INS_DeviceList deviceList, INS_DeviceType deviceType)
        {
            lock (sync)
            {
                var devices = SimulatedGigEDevice.Devices.Where(i => i.Connected).ToList();
                int size = Marshal.SizeOf<INS_DeviceInfo>();
                Marshal.FreeHGlobal(deviceInfos);
                deviceInfos = Marshal.AllocHGlobal(Math.Max(1, devices.Count) * size);
                for (int i = 0; i < devices.Count; i++)
                    Marshal.StructureToPtr(devices[i].Info, deviceInfos + i * size, false);
                deviceList.DeviceNum = (uint)devices.Count;
                deviceList.pDevInfo = deviceInfos;
                return 1;
            }
        }

        public static int INS_CreateHandle(ref IntPtr handle, string deviceName)
        {
            lock (sync)
            {
                var device = SimulatedGigEDevice.Devices.FirstOrDefault(i => i.Connected && i.DeviceName == deviceName);
                if (device == null) return 0;
                handle = new IntPtr(++lastHandle);
                sessions[handle] = new InsSession { Device = device };
                return 1;
            }
        }

        public static int INS_DestroyHandle(IntPtr handle)
        {
            InsSession session;
            lock (sync)
                if (!sessions.Remove(handle, out session)) return 0;
            if (session.Device.Owner == session) INS_CloseDevice(session);
            Marshal.FreeHGlobal(session.Node);
            return 1;
        }

        /// <summary>改设备的网络地址（下一次枚举给出新地址）；打开中的设备不能改</summary>
        public static int INS_Gige_SetIp(IntPtr handle, string ip, string mask, string gateway, bool persistent)
        {
            lock (sync)
            {
                if (!sessions.TryGetValue(handle, out var session) || !session.Device.Connected || session.Device.Owner != null
                    || !IPAddress.TryParse(ip, out _) || !IPAddress.TryParse(mask, out _) || !IPAddress.TryParse(gateway, out _)) return 0;
                session.Device.IpAddress = ip;
                session.Device.SubnetMask = mask;
                session.Device.Gateway = gateway;
                return 1;
            }
        }

        /// <summary>打开设备：须已连接、未被打开、与本机网卡同网段</summary>
        public static int INS_OpenDevice(IntPtr handle, INS_ConnectEventCallback callback, IntPtr pUser)
        {
            lock (sync)
            {
                if (!sessions.TryGetValue(handle, out var session) || !session.Device.Connected || session.Device.Owner != null || !session.Device.Reachable) return 0;
                session.Callback = callback;
                session.User = pUser;
                session.Device.Owner = session;
                return 1;
            }
        }

        public static int INS_CloseDevice(IntPtr handle)
        {
            lock (sync)
                return sessions.TryGetValue(handle, out var session) && session.Device.Owner == session ? INS_CloseDevice(session) : 0;
        }

        static int INS_CloseDevice(InsSession session)
        {
            session.Device.StopStreaming();
            session.Device.Owner = null;
            return 1;
        }

        public static int INS_RegisterStreamEvent(IntPtr handle, INS_StreamCallback callback, IntPtr pUser) => Opened(handle) != null ? 1 : 0;

        public static int INS_SetBufferCount(IntPtr handle, int count)
        {
            var device = Opened(handle);
            if (device == null || count < 1) return 0;
            device.Frames = new System.Collections.Concurrent.BlockingCollection<SimulatedGigEDevice.Frame>(count);
            return 1;
        }

        public static int INS_StartStreaming(IntPtr handle, INS_StreamCallback callback, IntPtr pUser) => Opened(handle)?.StartStreaming() == true ? 1 : 0;

        public static int INS_StopStreaming(IntPtr handle)
        {
            var device = Opened(handle);
            device?.StopStreaming();
            return device != null ? 1 : 0;
        }

        /// <summary>等待一帧，最多 timeout 毫秒；帧数据由 INS_FreeOneFrame 释放</summary>
        public static int INS_GetOneFrame(IntPtr handle, ref INS_FrameParams frameParams, int timeout)
        {
            var device = Opened(handle);
            if (device == null || !device.Frames.TryTake(out var frame, timeout)) return 0;
            frameParams.pFrameData = Marshal.AllocHGlobal(frame.Data.Length);
            Marshal.Copy(frame.Data, 0, frameParams.pFrameData, frame.Data.Length);
            frameParams.FrameSize = (uint)frame.Data.Length;
            frameParams.FrameWidth = frame.Width;
            frameParams.FrameHeight = frame.Height;
            frameParams.TimeStamp = frame.TimeStamp;
            frameParams.FrameId = frame.Id;
            return 1;
        }

        public static int INS_FreeOneFrame(IntPtr handle, ref INS_FrameParams frameParams)
        {
            Marshal.FreeHGlobal(frameParams.pFrameData);
            frameParams.pFrameData = IntPtr.Zero;
            return 1;
        }

        /// <summary>整型节点；浮点节点的值以 double 的位模式放在 long 中</summary>
        public static int INS_GetNodeValueInt(IntPtr handle, string nodeName, ref long value)
        {
            return Connected(handle)?.GetValue(nodeName, out value) == true ? 1 : 0;
        }

        public static int INS_SetNodeValueInt(IntPtr handle, string nodeName, long value) => Connected(handle)?.SetValue(nodeName, value) == true ? 1 : 0;

        public static int INS_GetNodeValueString(IntPtr handle, string nodeName, ref INS_String value)
        {
            return Connected(handle)?.GetString(nodeName, out value.str) == true ? 1 : 0;
        }

        public static int INS_SetNodeValueString(IntPtr handle, string nodeName, string value) => Connected(handle)?.SetString(nodeName, value) == true ? 1 : 0;

        public static int INS_GetNodeProperties(IntPtr handle, string nodeName, ref IntPtr pNode)
        {
            InsSession session;
            lock (sync) sessions.TryGetValue(handle, out session);
            if (Connected(handle) == null || !session.Device.GetProperties(nodeName, out var node)) return 0;
            Marshal.StructureToPtr(node, session.Node, false);
            pNode = session.Node;
            return 1;
        }
    }
}
