// 替身（stand-in）：Zenlano Camera Link 相机的串口控制库（ZenlanoCom_* 的原生 DLL，代替真实的库与相机）。
// 一条全局控制链路：DriverInit 后 EnumCOM 列出 Devices 中的相机，OpenCOM 按设备 ID 连接，COMStart 后才能读写寄存器。
// 每台相机的寄存器带限制：帧频 1–400 且不超过 1e6/曝光，曝光 10 µs 至 1e6/帧频，增益 1–16，窗口在 640 × 512 内。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Cameras.ZenlanoCameraLink.Expands
{
    public static class ZenlanoComSdk
    {
        /// <summary>一台模拟的相机及其寄存器</summary>
        public class SimulatedCamera
        {
            public SimulatedCamera(string driverId, uint serialNumber)
            {
                DriverId = driverId;
                SerialNumber = serialNumber;
            }

            public string DriverId { get; }
            public uint SerialNumber { get; }
            public float Fps { get; internal set; } = 50;
            public float Exposure { get; internal set; } = 1000;
            public uint Gain { get; internal set; } = 1;
            public uint[] Roi { get; } = { 0, 0, SensorWidth, SensorHeight };
            public bool InternalTrigger { get; internal set; } = true;
            public bool HFlip { get; internal set; }
            public bool VFlip { get; internal set; }
            internal float MaxFps => Math.Min(400, 1e6f / Exposure);
            internal float MaxExposure => 1e6f / Fps;
        }

        public const uint SensorWidth = 640, SensorHeight = 512;
        const int RecordSize = 128;

        /// <summary>接在串口上的相机</summary>
        public static List<SimulatedCamera> Devices { get; } = new List<SimulatedCamera> { new SimulatedCamera("COM3", 0x00C0FFEE) };

        static bool initialized, started;
        static SimulatedCamera opened;

        public static bool ZenlanoCom_DriverInit(uint flags) => initialized = true;

        public static bool ZenlanoCom_DriverUninit()
        {
            ZenlanoCom_CloseCOM();
            initialized = false;
            return true;
        }

        /// <summary>设备记录写入调用方的内存：每台 128 字节，设备名与设备 ID 各 64 字节（以 0 结尾）</summary>
        public static int ZenlanoCom_EnumCOM(IntPtr buffer)
        {
            if (!initialized) return 0;
            for (int i = 0; i < Devices.Count; i++)
            {
                var name = Encoding.ASCII.GetBytes("Zenlano CameraLink " + Devices[i].DriverId + "\0");
                var id = Encoding.ASCII.GetBytes(Devices[i].DriverId + "\0");
                Marshal.Copy(name, 0, buffer + i * RecordSize, name.Length);
                Marshal.Copy(id, 0, buffer + i * RecordSize + RecordSize / 2, id.Length);
            }
            return Devices.Count;
        }

        public static ZenlanoCom_Device[] Ptr2Device(IntPtr buffer, uint count)
        {
            return Enumerable.Range(0, (int)count).Select(i => new ZenlanoCom_Device
            {
                driverName = Marshal.PtrToStringAnsi(buffer + i * RecordSize),
                driverId = Marshal.PtrToStringAnsi(buffer + i * RecordSize + RecordSize / 2),
            }).ToArray();
        }

        public static void ZenlanoCom_OpenCOM(string driverId)
        {
            if (!initialized) throw new InvalidOperationException("driver not initialized");
            opened = Devices.FirstOrDefault(i => i.DriverId == driverId) ?? throw new ArgumentException("no camera on " + driverId);
            started = false;
        }

        public static int ZenlanoCom_CloseCOM()
        {
            started = false;
            opened = null;
            return 0;
        }

        public static int ZenlanoCom_COMStart()
        {
            started = opened != null;
            return started ? 0 : -1;
        }

        public static int ZenlanoCom_COMStop()
        {
            if (!started) return -1;
            started = false;
            return 0;
        }

        /// <summary>链路已启动时读取相机的寄存器</summary>
        static bool Read<T>(ref T value, Func<SimulatedCamera, T> read)
        {
            if (!started) return false;
            value = read(opened);
            return true;
        }

        /// <summary>链路已启动且值在范围内时写入寄存器</summary>
        static bool Write(Func<SimulatedCamera, bool> inRange, Action<SimulatedCamera> write)
        {
            if (!started || !inRange(opened)) return false;
            write(opened);
            return true;
        }

        public static bool ZenlanoCom_ReturnWinWidthInf(ref uint width) => Read(ref width, c => c.Roi[2]);
        public static bool ZenlanoCom_ReturnWinHeightInf(ref uint height) => Read(ref height, c => c.Roi[3]);
        public static bool ZenlanoCom_ReturnCamSN(ref uint sn) => Read(ref sn, c => c.SerialNumber);

        public static bool ZenlanoCom_ReturnFpsInf(ref float fps) => Read(ref fps, c => c.Fps);
        public static bool ZenlanoCom_ReturnMinFpsInf(ref float fps) => Read(ref fps, c => 1f);
        public static bool ZenlanoCom_ReturnMaxFpsInf(ref float fps) => Read(ref fps, c => c.MaxFps);
        public static bool ZenlanoCom_SendFps(float fps) => Write(c => fps >= 1 && fps <= c.MaxFps, c => c.Fps = fps);

        public static bool ZenlanoCom_ReturnExposureInf(ref float exposure) => Read(ref exposure, c => c.Exposure);
        public static bool ZenlanoCom_ReturnMinExposureInf(ref float exposure) => Read(ref exposure, c => 10f);
        public static bool ZenlanoCom_ReturnMaxExposureInf(ref float exposure) => Read(ref exposure, c => c.MaxExposure);
        public static bool ZenlanoCom_SendExposure(float exposure) => Write(c => exposure >= 10 && exposure <= c.MaxExposure, c => c.Exposure = exposure);

        public static bool ZenlanoCom_ReturnGainInf(ref uint gain) => Read(ref gain, c => c.Gain);
        public static bool ZenlanoCom_ReturnMinGainInf(ref uint gain) => Read(ref gain, c => 1u);
        public static bool ZenlanoCom_ReturnMaxGainInf(ref uint gain) => Read(ref gain, c => 16u);
        public static bool ZenlanoCom_SendGain(uint gain) => Write(c => gain >= 1 && gain <= 16, c => c.Gain = gain);

        public static bool ZenlanoCom_ReturnRoiInf(ref uint left, ref uint top, ref uint width, ref uint height)
        {
            if (!started) return false;
            (left, top, width, height) = (opened.Roi[0], opened.Roi[1], opened.Roi[2], opened.Roi[3]);
            return true;
        }

        public static bool ZenlanoCom_SendRoi(uint left, uint top, uint width, uint height)
        {
            return Write(c => width >= 8 && height >= 4 && left + width <= SensorWidth && top + height <= SensorHeight, c => (c.Roi[0], c.Roi[1], c.Roi[2], c.Roi[3]) = (left, top, width, height));
        }

        public static bool ZenlanoCom_ReturnTriggerInf(ref bool enable) => Read(ref enable, c => c.InternalTrigger);
        public static bool ZenlanoCom_SendTrigger(bool enable) => Write(c => true, c => c.InternalTrigger = enable);
        public static bool ZenlanoCom_ReturnHFlipInf(ref bool flip) => Read(ref flip, c => c.HFlip);
        public static bool ZenlanoCom_SendHFlip(bool flip) => Write(c => true, c => c.HFlip = flip);
        public static bool ZenlanoCom_ReturnVFlipInf(ref bool flip) => Read(ref flip, c => c.VFlip);
        public static bool ZenlanoCom_SendVFlip(bool flip) => Write(c => true, c => c.VFlip = flip);
    }
}
