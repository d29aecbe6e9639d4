// 替身（stand-in）：Torrefen 红外相机原生 SDK 的 P/Invoke 类（TorrefenCamera SDK v5.0.5，TorrefenIr_* 函数）与 GigE 相机本身。
// SimulatedDevice 是接在网口上的模拟相机：帧频/积分时间/增益/像素位深/翻转/触发/窗口(ROI)寄存器带范围检查，
// 512 字节用户存储区，串口命令 0x0711（控制码，打开后为 1，为 0 才传帧）；回调线程按帧频（或每次软触发）出帧，
// 帧缓冲在 128 块的环里，回调返回后仍有效，关闭设备时才释放。像素值 = (列 + 行) × (增益 + 1) × 积分时间(ms)，14 位。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cameras.Torrefen.Expands
{
    public static class TorrefenCameraSdk
    {
        public struct DevHandle
        {
            public IntPtr Handle;
            public bool IsValid => Handle != IntPtr.Zero;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool CallbackFunc(IntPtr pData, IntPtr pImageInfo, IntPtr pUserData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DeviceInformation
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string transport;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string url;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string interfaceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string serial_num;
            public uint pid;
            public ushort width;
            public ushort height;
        }

        public enum EnumerationFlag : uint
        {
            EF_GigEVision = 0x08,
            EF_UseCached = 0x01000000,
        }

        public struct CallbackImageInfo { public uint Height; public uint Width; public uint Length; }
        public struct FrameInfo { public uint win_wid; public uint win_hei; }
        public struct FltReg { public float Value; public float Min; public float Max; }
        public struct IntReg { public int Value; public int Min; public int Max; }
        public struct Roi { public uint idx; public ushort x; public ushort y; public ushort w; public ushort h; }

        /// <summary>
        /// 模拟的 GigE 红外相机
        /// </summary>
        public class SimulatedDevice
        {
            public const int Width = 640, Height = 512, Gains = 7, MemorySize = 512;
            public readonly string SerialNumber;
            /// <summary>用户存储区（出厂数据：相机信息 0..199，波长 200..299）</summary>
            public readonly byte[] UserMemory = new byte[MemorySize];
            internal readonly object Sync = new object();
            internal float FrameFreq = 50;
            internal int ExposureTime = 1000, Gain, PixelFormat, FlipDir, TriggerMode, TriggerSource, WinMode, ControlCode = 1;
            internal Roi Window = new Roi { w = Width, h = Height };
            internal readonly SemaphoreSlim Triggers = new SemaphoreSlim(0);
            internal readonly IntPtr[] Ring = new IntPtr[128];
            internal readonly int[] RingSize = new int[128];
            internal int RingIndex;
            internal ushort[] Digit;
            internal int DigitWidth, DigitHeight;
            internal Thread Producer;
            internal volatile bool Stop;

            public SimulatedDevice(string serialNumber) => SerialNumber = serialNumber;

            public string Url => "gev://127.0.0.1/" + SerialNumber;

            /// <summary>帧频上限随积分时间变化</summary>
            internal FltReg Freq => new FltReg { Value = FrameFreq, Min = 1, Max = Math.Min(120f, 1e6f / ExposureTime) };

            /// <summary>按当前寄存器生成一帧（翻转后取窗口）</summary>
            internal ushort[] Render(out int w, out int h)
            {
                lock (Sync)
                {
                    int x0 = WinMode == 1 ? Window.x : 0, y0 = WinMode == 1 ? Window.y : 0;
                    w = WinMode == 1 ? Window.w : Width;
                    h = WinMode == 1 ? Window.h : Height;
                    var pixels = new ushort[w * h];
                    double level = (Gain + 1) * ExposureTime / 1000.0;
                    for (int j = 0; j < h; j++)
                        for (int i = 0; i < w; i++)
                        {
                            int row = (FlipDir & 1) != 0 ? Height - 1 - (y0 + j) : y0 + j;
                            int col = (FlipDir & 2) != 0 ? Width - 1 - (x0 + i) : x0 + i;
                            pixels[j * w + i] = (ushort)Math.Min(16383, (col + row) * level);
                        }
                    return pixels;
                }
            }

            /// <summary>出一帧到环中的下一块缓冲并回调</summary>
            internal void Deliver(CallbackFunc callback, IntPtr user)
            {
                var pixels = Render(out int w, out int h);
                bool mono8 = PixelFormat == 1;
                int length = w * h * (mono8 ? 1 : 2), slot = RingIndex;
                RingIndex = (RingIndex + 1) % Ring.Length;
                if (RingSize[slot] < length + 12)
                {
                    if (Ring[slot] != IntPtr.Zero) Marshal.FreeHGlobal(Ring[slot]);
                    Ring[slot] = Marshal.AllocHGlobal(RingSize[slot] = length + 12);
                }
                IntPtr data = Ring[slot] + 12;
                if (mono8)
                    Marshal.Copy(pixels.Select(p => (byte)(p >> 6)).ToArray(), 0, data, length);
                else
                    Marshal.Copy((short[])(object)pixels, 0, data, pixels.Length);
                Marshal.StructureToPtr(new CallbackImageInfo { Height = (uint)h, Width = (uint)w, Length = (uint)length }, Ring[slot], false);
                callback(data, Ring[slot], user);
            }

            void Run(CallbackFunc callback, IntPtr user)
            {
                while (!Stop)
                {
                    if (TriggerMode == 1)
                    {
                        if (!Triggers.Wait(20)) continue;
                    }
                    else
                    {
                        var freq = Freq;
                        Thread.Sleep((int)(1000 / Math.Min(Math.Max(freq.Min, freq.Value), freq.Max)));
                    }
                    if (ControlCode == 0 && !Stop) Deliver(callback, user);
                }
            }

            internal void SetCallback(CallbackFunc callback, IntPtr user)
            {
                Stop = true;
                Producer?.Join();
                Producer = null;
                if (callback == null) return;
                Stop = false;
                Producer = new Thread(() => Run(callback, user)) { IsBackground = true };
                Producer.Start();
            }

            internal void FreeRing()
            {
                for (int i = 0; i < Ring.Length; i++)
                {
                    if (Ring[i] != IntPtr.Zero) Marshal.FreeHGlobal(Ring[i]);
                    Ring[i] = IntPtr.Zero;
                    RingSize[i] = 0;
                }
            }
        }

        /// <summary>接在网口上的相机</summary>
        public static List<SimulatedDevice> Devices { get; } = new List<SimulatedDevice> { new SimulatedDevice("T0000001") };

        static readonly Dictionary<IntPtr, SimulatedDevice> opened = new Dictionary<IntPtr, SimulatedDevice>();
        static SimulatedDevice[] cached = new SimulatedDevice[0];
        static bool initialized;
        static long nextHandle;

        static bool Open(DevHandle handle, out SimulatedDevice device)
        {
            lock (opened) return opened.TryGetValue(handle.Handle, out device);
        }

        /// <summary>在寄存器锁内读写一台打开的设备</summary>
        static bool With(DevHandle handle, Func<SimulatedDevice, bool> action)
        {
            if (!Open(handle, out var device)) return false;
            lock (device.Sync) return action(device);
        }

        /// <summary>写一个寄存器：值在范围内且设备打开</summary>
        static bool Set(DevHandle handle, bool valid, Action<SimulatedDevice> set) => valid && With(handle, d => { set(d); return true; });

        /// <summary>int[] 读取：len 进为容量（字节），出为写入的字节数</summary>
        static bool Read(DevHandle handle, int[] buf, ref int len, Func<SimulatedDevice, int[]> values)
        {
            int[] v = null;
            if (buf == null || !With(handle, d => (v = values(d)) != null)) return false;
            int n = Math.Min(v.Length, Math.Min(buf.Length, len / 4));
            Array.Copy(v, buf, n);
            len = n * 4;
            return true;
        }

        public static void TorrefenIr_Init() => initialized = true;

        public static int TorrefenIr_EnumerateDevices(DeviceInformation[] devs, ref uint count, EnumerationFlag flag)
        {
            if (!initialized) return -1;
            if (!flag.HasFlag(EnumerationFlag.EF_UseCached))
                lock (Devices) cached = flag.HasFlag(EnumerationFlag.EF_GigEVision) ? Devices.ToArray() : new SimulatedDevice[0];
            if (devs == null)
            {
                count = (uint)cached.Length;
                return 0;
            }
            count = (uint)Math.Min(Math.Min(count, devs.Length), cached.Length);
            for (int i = 0; i < count; i++)
                devs[i] = new DeviceInformation
                {
                    name = "TorrefenIR640", transport = "GigEVision", url = cached[i].Url, address = "127.0.0.1", interfaceName = "lo",
                    serial_num = cached[i].SerialNumber, pid = 0x0640, width = SimulatedDevice.Width, height = SimulatedDevice.Height,
                };
            return 0;
        }

        public static DevHandle TorrefenIr_OpenDevice(DevHandle hwnd, string url)
        {
            SimulatedDevice device;
            lock (Devices) device = Devices.FirstOrDefault(i => i.Url == url);
            lock (opened)
            {
                if (!initialized || device == null || opened.ContainsValue(device)) return new DevHandle();
                var handle = new DevHandle { Handle = new IntPtr(++nextHandle) };
                device.ControlCode = 1;
                opened[handle.Handle] = device;
                return handle;
            }
        }

        public static bool TorrefenIr_IsOpen(DevHandle handle) => Open(handle, out _);

        public static bool TorrefenIr_Close(DevHandle handle)
        {
            if (!Open(handle, out var device)) return false;
            device.SetCallback(null, IntPtr.Zero);
            lock (opened) opened.Remove(handle.Handle);
            device.FreeRing();
            return true;
        }

        /// <summary>串口命令：0x55 0xAA、长度、寄存器、数据、校验（字节 3..13 之和，小端）</summary>
        public static bool TorrefenIr_SendSeriaPortCmd(DevHandle handle, byte[] buf, int len)
        {
            if (buf == null || len != 16 || buf.Length < 16 || buf[0] != 0x55 || buf[1] != 0xAA || buf[2] != len) return false;
            ushort sum = 0;
            for (int i = 3; i <= 13; i++) sum += buf[i];
            if (BitConverter.ToUInt16(buf, 14) != sum || BitConverter.ToUInt16(buf, 8) != 0x0711) return false;
            return With(handle, d =>
            {
                if (buf[5] == 1) d.ControlCode = BitConverter.ToInt32(buf, 10);
                return true;
            });
        }

        public static bool TorrefenIr_SetCallBackFun(DevHandle handle, CallbackFunc cb, IntPtr user)
        {
            if (!Open(handle, out var device)) return false;
            device.SetCallback(cb, user);
            return true;
        }

        public static bool TorrefenIr_GetNewArray(DevHandle handle)
        {
            if (!Open(handle, out var device) || device.ControlCode != 0) return false;
            if (device.TriggerMode == 1 && !device.Triggers.Wait(0)) return false;
            var pixels = device.Render(out int w, out int h);
            lock (device.Sync) (device.Digit, device.DigitWidth, device.DigitHeight) = (pixels, w, h);
            return true;
        }

        public static bool TorrefenIr_GetDigitArray(DevHandle handle, ushort[] dst, ref FrameInfo fi)
        {
            var info = fi;
            var ret = With(handle, d =>
            {
                if (d.Digit == null || dst == null || dst.Length < d.Digit.Length) return false;
                d.Digit.CopyTo(dst, 0);
                info = new FrameInfo { win_wid = (uint)d.DigitWidth, win_hei = (uint)d.DigitHeight };
                return true;
            });
            fi = info;
            return ret;
        }

        public static bool TorrefenIr_GetDigitArrayPara(DevHandle handle, ref int width, ref int height)
        {
            if (!Open(handle, out _)) return false;
            (width, height) = (SimulatedDevice.Width, SimulatedDevice.Height);
            return true;
        }

        public static bool TorrefenIr_GetFrameFreq(DevHandle handle, ref FltReg reg)
        {
            var value = reg;
            var ret = With(handle, d => { value = d.Freq; return true; });
            reg = value;
            return ret;
        }

        public static bool TorrefenIr_SetFrameFreq(DevHandle handle, float value) =>
            With(handle, d =>
            {
                if (value < d.Freq.Min || value > d.Freq.Max) return false;
                d.FrameFreq = value;
                return true;
            });

        public static bool TorrefenIr_GetExposureTime(DevHandle handle, ref IntReg reg)
        {
            var value = reg;
            var ret = With(handle, d => { value = new IntReg { Value = d.ExposureTime, Min = 10, Max = 100000 }; return true; });
            reg = value;
            return ret;
        }

        public static bool TorrefenIr_SetExposureTime(DevHandle handle, int value) =>
            Set(handle, value >= 10 && value <= 100000, d => d.ExposureTime = value);

        public static bool TorrefenIr_GetGain(DevHandle handle, int[] buf, ref int len) =>
            Read(handle, buf, ref len, d => new[] { d.Gain }.Concat(Enumerable.Range(0, SimulatedDevice.Gains)).ToArray());

        public static bool TorrefenIr_SetGain(DevHandle handle, int value) =>
            Set(handle, value >= 0 && value < SimulatedDevice.Gains, d => d.Gain = value);

        public static bool TorrefenIr_GetExposureMode(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { 0 });

        public static bool TorrefenIr_GetFlipDir(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { d.FlipDir });

        public static bool TorrefenIr_SetFlipDir(DevHandle handle, int value) => Set(handle, value is >= 0 and <= 3, d => d.FlipDir = value);

        public static bool TorrefenIr_GetPixelFormat(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { d.PixelFormat, 0, 1 });

        public static bool TorrefenIr_SetPixelFormat(DevHandle handle, int value) => Set(handle, value is 0 or 1, d => d.PixelFormat = value);

        public static bool TorrefenIr_GetTriggerMode(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { d.TriggerMode });

        public static bool TorrefenIr_SetTriggerMode(DevHandle handle, int value) => Set(handle, value is 0 or 1, d => d.TriggerMode = value);

        public static bool TorrefenIr_GetTriggerSource(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { d.TriggerSource });

        public static bool TorrefenIr_SetTriggerSource(DevHandle handle, int value) => Set(handle, value is 0 or 1, d => d.TriggerSource = value);

        /// <summary>软触发：仅在触发模式、软件触发源下出一帧</summary>
        public static bool TorrefenIr_SetSoftTrigger(DevHandle handle) =>
            With(handle, d =>
            {
                if (d.TriggerMode != 1 || d.TriggerSource != 1) return false;
                d.Triggers.Release();
                return true;
            });

        public static bool TorrefenIr_GetWinMode(DevHandle handle, int[] buf, ref int len) => Read(handle, buf, ref len, d => new[] { d.WinMode });

        public static bool TorrefenIr_SetWinMode(DevHandle handle, uint value) => Set(handle, value <= 1, d => d.WinMode = (int)value);

        public static bool TorrefenIr_GetRoi(DevHandle handle, Roi[] buf, ref int len)
        {
            int bytes = len;
            var ret = buf != null && With(handle, d =>
            {
                bytes = bytes >= 12 && buf.Length > 0 ? 12 : 0;
                if (bytes > 0) buf[0] = d.Window;
                return true;
            });
            len = bytes;
            return ret;
        }

        public static bool TorrefenIr_SetRoi(DevHandle handle, Roi roi) =>
            Set(handle, roi.idx == 0 && roi.w >= 1 && roi.h >= 2 && roi.x + roi.w <= SimulatedDevice.Width && roi.y + roi.h <= SimulatedDevice.Height,
                d => d.Window = roi);

        public static bool TorrefenIr_ReadUserMem(DevHandle handle, uint start, uint len, byte[] dst) =>
            dst != null && dst.Length >= len && (ulong)start + len <= SimulatedDevice.MemorySize && Set(handle, true, d => Array.Copy(d.UserMemory, start, dst, 0, len));

        public static bool TorrefenIr_WriteUserMem(DevHandle handle, uint start, uint len, byte[] src) =>
            src != null && src.Length >= len && (ulong)start + len <= SimulatedDevice.MemorySize && Set(handle, true, d => Array.Copy(src, 0, d.UserMemory, start, len));
    }
}
