// 替身（stand-in）：一台模拟的 Garlalin 网口线扫相机（代替真实设备，由 DllModule 的 INS_* 调用驱动）。
// 设备有自己的网络地址和看到它的本机网卡地址（都是替身自备的 127.0.0.x 测试地址）；节点带最小/最大/步长；
// PFNC 像元格式、binning_type 的 8 种（高, 宽）合并、16 个多线阵 ROI；出帧宽 Width、高 512/高合并
// （多线阵 ROI 打开时为 ROINumber × LineAmountOfSingleROI / 高合并），像素值随曝光、数字增益、合并与 ReverseX 变化；
// Disconnect() 断开设备（打开它的句柄收到 LostConnected）。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

namespace Cameras.Garlalin
{
    public class SimulatedGigEDevice
    {
        const int SensorWidth = 640, SensorHeight = 512;
        /// <summary>PFNC 像元格式 → 位深</summary>
        static readonly Dictionary<long, int> PixelBits = new Dictionary<long, int> { [0x1080001] = 8, [0x1100003] = 10, [0x1100005] = 12, [0x1100025] = 14 };
        /// <summary>binning_type 0..7 → (高合并, 宽合并)</summary>
        static readonly (int Height, int Width)[] BinningTable = { (1, 2), (1, 4), (2, 1), (2, 2), (2, 4), (4, 1), (4, 2), (4, 4) };

        /// <summary>接在本机网卡上的设备</summary>
        public static List<SimulatedGigEDevice> Devices { get; } = new List<SimulatedGigEDevice> { new SimulatedGigEDevice("R0000001", "127.0.0.10") };

        class Node
        {
            public long Value, Min, Max, Inc = 1;
            public long[] Allowed;
            public bool Float;
        }

        readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string> { ["AcquisitionMode"] = "Continuous" };
        readonly object sync = new object();
        readonly SemaphoreSlim triggers = new SemaphoreSlim(0);
        volatile bool streaming;
        Thread producer;
        internal BlockingCollection<Frame> Frames = new BlockingCollection<Frame>(16);
        internal InsSession Owner;

        public SimulatedGigEDevice(string serialNumber, string ipAddress)
        {
            SerialNumber = serialNumber;
            IpAddress = ipAddress;
            foreach (var (name, value, min, max, inc) in new (string, long, long, long, long)[] {
                ("Width", SensorWidth, 16, SensorWidth, 16), ("binning_en", 0, 0, 1, 1), ("binning_type", 0, 0, 7, 1),
                ("MulLineROIEnable", 0, 0, 1, 1), ("ROINumber", 1, 1, 16, 1), ("LineAmountOfSingleROI", 4, 4, 64, 4),
                ("AcquisitionFrameRate", 50, 1, 0, 1), ("AcquisitionFrameRateControlEnable", 0, 0, 1, 1), ("ExposureTime", 1000, 10, 1000000, 1),
                ("Gain", 0, 0, 7, 1), ("ReverseX", 0, 0, 1, 1), ("TriggerMode", 0, 0, 1, 1), ("TriggerActivation", 0, 0, 1, 1),
                ("SensorTemperatureControlMode", 0, 0, 2, 1), ("Semi_AutoTemperature", 0, 0, 1, 1) })
                nodes[name] = new Node { Value = value, Min = min, Max = max, Inc = inc };
            for (int i = 1; i <= 16; i++)
                nodes[$"Region{i}StartLine"] = new Node { Min = 0, Max = SensorHeight - 4 };
            foreach (var (name, value, allowed) in new (string, long, long[])[] {
                ("PixelFormat", 0x1100005, PixelBits.Keys.ToArray()), ("binning_mode", 2, new long[] { 2, 3 }), ("TriggerSource", 6, new long[] { 1, 2, 6 }) })
                nodes[name] = new Node { Value = value, Min = allowed.Min(), Max = allowed.Max(), Allowed = allowed };
            nodes["DigitalGain"] = new Node { Value = BitConverter.DoubleToInt64Bits(1), Min = 1, Max = 64, Float = true };
        }

        public string SerialNumber { get; }
        public string DeviceName => "INS-GigE-" + SerialNumber;
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; } = "255.255.255.0";
        public string Gateway { get; set; } = "0.0.0.0";
        /// <summary>看到该设备的本机网卡</summary>
        public string HostIp { get; set; } = "127.0.0.1";
        public string HostMask { get; set; } = "255.255.255.0";
        public string HostGateway { get; set; } = "0.0.0.0";

        /// <summary>设备是否连接</summary>
        public bool Connected { get; private set; } = true;

        /// <summary>拔出设备：停止出帧，打开它的句柄收到 LostConnected</summary>
        public void Disconnect()
        {
            Connected = false;
            StopStreaming();
            Owner?.ConnectionLost();
        }

        /// <summary>相机与本机网卡在同一网段时才能打开</summary>
        internal bool Reachable => Network(IpAddress) == Network(HostIp);

        uint Network(string ip) => BitConverter.ToUInt32(IPAddress.Parse(ip).GetAddressBytes()) & BitConverter.ToUInt32(IPAddress.Parse(HostMask).GetAddressBytes());

        internal INS_DeviceInfo Info => new INS_DeviceInfo
        {
            DeviceName = DeviceName, SerialNumber = SerialNumber, IpAddress = IpAddress, SubnetMask = SubnetMask, Gateway = Gateway,
            HostIp = HostIp, HostMask = HostMask, HostGateway = HostGateway,
        };

        (int Height, int Width) Binning => nodes["binning_en"].Value == 1 ? BinningTable[nodes["binning_type"].Value] : (1, 1);

        /// <summary>Width 节点按合并后的像素读写，内部存传感器像素</summary>
        long Scale(string name) => name == "Width" ? Binning.Width : 1;

        long MaxFrameRate => Math.Min(200, 1000000 / nodes["ExposureTime"].Value);

        internal bool GetProperties(string name, out INS_Node properties)
        {
            lock (sync)
            {
                properties = default;
                if (!nodes.TryGetValue(name, out var node)) return false;
                long scale = Scale(name);
                properties.NumicValue.IntValue = node.Value / scale;
                properties.MinValue = node.Min / scale;
                properties.MaxValue = name == "AcquisitionFrameRate" ? MaxFrameRate : node.Max / scale;
                properties.IncValue = Math.Max(1, node.Inc / scale);
                return true;
            }
        }

        internal bool GetValue(string name, out long value)
        {
            value = GetProperties(name, out var properties) ? properties.NumicValue.IntValue : 0;
            return nodes.ContainsKey(name);
        }

        internal bool SetValue(string name, long value)
        {
            lock (sync)
            {
                if (name == "TriggerSoftware")
                {
                    if (nodes["TriggerMode"].Value != 1 || nodes["TriggerSource"].Value != 6) return false;
                    if (streaming) triggers.Release();
                    return true;
                }
                if (!GetProperties(name, out var p)) return false;
                var node = nodes[name];
                double d = BitConverter.Int64BitsToDouble(value);
                if (node.Float ? d < p.MinValue || d > p.MaxValue
                    : value < p.MinValue || value > p.MaxValue || (value - p.MinValue) % p.IncValue != 0 || node.Allowed?.Contains(value) == false)
                    return false;
                node.Value = value * Scale(name);
                return true;
            }
        }

        internal bool GetString(string name, out string value) => strings.TryGetValue(name, out value);

        internal bool SetString(string name, string value)
        {
            if (!strings.ContainsKey(name)) return false;
            strings[name] = value;
            return true;
        }

        internal bool StartStreaming()
        {
            if (!Connected || producer != null) return false;
            streaming = true;
            producer = new Thread(Produce) { IsBackground = true };
            producer.Start();
            return true;
        }

        internal void StopStreaming()
        {
            streaming = false;
            producer?.Join();
            producer = null;
            while (Frames.TryTake(out _)) { }
        }

        /// <summary>自由运行按帧率出帧；触发模式下每次软触发出一帧；缓存满时丢帧</summary>
        void Produce()
        {
            ulong id = 0;
            while (streaming)
            {
                if (nodes["TriggerMode"].Value == 1)
                {
                    if (!triggers.Wait(100)) continue;
                }
                else
                {
                    long rate = nodes["AcquisitionFrameRateControlEnable"].Value == 1 ? Math.Min(nodes["AcquisitionFrameRate"].Value, MaxFrameRate) : MaxFrameRate;
                    Thread.Sleep((int)(1000 / rate));
                }
                if (streaming) Frames.TryAdd(MakeFrame(++id));
            }
        }

        Frame MakeFrame(ulong id)
        {
            lock (sync)
            {
                var (hb, wb) = Binning;
                var rows = new List<long>();
                if (nodes["MulLineROIEnable"].Value == 1)
                    for (int i = 1; i <= nodes["ROINumber"].Value; i++)
                        for (long l = 0; l < nodes["LineAmountOfSingleROI"].Value; l += hb) rows.Add(nodes[$"Region{i}StartLine"].Value + l);
                else
                    for (long r = 0; r < SensorHeight; r += hb) rows.Add(r);

                int width = (int)(nodes["Width"].Value / wb);
                int bits = PixelBits[nodes["PixelFormat"].Value], bytes = bits > 8 ? 2 : 1;
                // 像素值 = (传感器列 + 传感器行) × 曝光（毫秒）× 数字增益
                double level = nodes["ExposureTime"].Value / 1000.0 * BitConverter.Int64BitsToDouble(nodes["DigitalGain"].Value);
                bool reverse = nodes["ReverseX"].Value == 1;
                byte[] data = new byte[rows.Count * width * bytes];
                for (int j = 0; j < rows.Count; j++)
                    for (int x = 0; x < width; x++)
                    {
                        long col = (reverse ? width - 1 - x : x) * wb;
                        long v = Math.Min((1L << bits) - 1, (long)((col + rows[j]) * level));
                        int at = (j * width + x) * bytes;
                        data[at] = (byte)v;
                        if (bytes == 2) data[at + 1] = (byte)(v >> 8);
                    }
                return new Frame { Data = data, Width = (uint)width, Height = (uint)rows.Count, TimeStamp = (ulong)Stopwatch.GetTimestamp(), Id = id };
            }
        }

        internal class Frame
        {
            public byte[] Data;
            public uint Width, Height;
            public ulong TimeStamp, Id;
        }
    }
}
