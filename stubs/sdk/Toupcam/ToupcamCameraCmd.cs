// 替身（stand-in）：ToupTek Camera Link 相机的串口命令类 ToupcamCameraCmd（代替厂家的库与接在串口上的相机）。
// Devices 为接在各串口上的相机；Init(串口号, 波特率) 在该口有相机且波特率相符时连上它，否则为 null。
// 寄存器带限制（位深 8/10/12，曝光 10–1000000 µs，帧频 1–400 或 -1 = 最大，增益 100–1600 %，CG 0–2，窗口在传感器内，最多 8 个 ROI），
// 超出范围的值由属性抛出异常、由方法返回 false；相机内可存一组参数（Save/Load），FactorySettingParameter 恢复出厂值。
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.ToupcamCameraLink
{
    public class ToupcamCameraCmd : IDisposable
    {
        /// <summary>一组相机参数</summary>
        internal class Settings
        {
            public int Bitdepth = 12, ExpoReadMode, FrameRate = -1, InputActivation, CG, BinMode, Shutter = 1;
            public uint ExpoTime = 10000, ExpoGain = 100;
            public bool TriggerEnabled, AutoExposure;
            // 目标亮度, 最长曝光, 环路步长, 偏移步长, 工频, 容差, 最短曝光, 最大增益, 最小增益
            public uint[] AutoExposureParams = { 120, 100000, 1, 1, 50, 10, 10, 1600, 100 };
            public int[] Roi;
            public List<uint[]> RoiN = new List<uint[]>();

            public Settings Clone()
            {
                var copy = (Settings)MemberwiseClone();
                copy.AutoExposureParams = (uint[])AutoExposureParams.Clone();
                copy.Roi = (int[])Roi.Clone();
                copy.RoiN = RoiN.ToList();
                return copy;
            }
        }

        /// <summary>一台接在串口上的模拟相机</summary>
        public class SimulatedCamera
        {
            public SimulatedCamera(int portNum, string serialNumber, string pn, int width, int height)
            {
                (PortNum, SerialNumber, PN, Width, Height) = (portNum, serialNumber, pn, width, height);
                Current = Factory();
            }

            public int PortNum { get; }
            public int Baud { get; } = 115200;
            public string SerialNumber { get; }
            public string PN { get; }
            public int Width { get; }
            public int Height { get; }
            internal Settings Current, Saved;

            internal Settings Factory() => new Settings { Roi = new[] { 0, 0, Width, Height } };
        }

        /// <summary>接在本机串口上的相机（默认 COM1 上一台 IUC1700KMACL，1024 × 256，12 位）</summary>
        public static List<SimulatedCamera> Devices { get; } = new List<SimulatedCamera> { new SimulatedCamera(1, "TCL1700A00001", "IUC1700KMACL", 1024, 256) };

        SimulatedCamera device;

        SimulatedCamera Device => device ?? throw new ObjectDisposedException(nameof(ToupcamCameraCmd));

        Settings S => Device.Current;

        static T Check<T>(T value, T min, T max, string name) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0 ? value : throw new ArgumentOutOfRangeException(name, value, null);
        }

        public static ToupcamCameraCmd Init(int portNum, int baud)
        {
            var device = Devices.FirstOrDefault(i => i.PortNum == portNum && i.Baud == baud);
            return device == null ? null : new ToupcamCameraCmd { device = device };
        }

        public void Dispose() => device = null;

        public bool GetSN(out string sn) => (sn = Device.SerialNumber) != null;
        public bool GetModel(out string model) => (model = "Toupcam " + Device.PN) != null;
        public bool GetPN(out string pn) => (pn = Device.PN) != null;

        public bool GetSize(out int widthMax, out int heightMax)
        {
            (widthMax, heightMax) = (Device.Width, Device.Height);
            return true;
        }

        bool InSensor(long x, long y, long w, long h) => x >= 0 && y >= 0 && w > 0 && h > 0 && x + w <= Device.Width && y + h <= Device.Height;

        public bool GetRoi(out int x, out int y, out int w, out int h)
        {
            (x, y, w, h) = (S.Roi[0], S.Roi[1], S.Roi[2], S.Roi[3]);
            return true;
        }

        public bool SetRoi(int x, int y, int w, int h)
        {
            if (!InSensor(x, y, w, h)) return false;
            S.Roi = new[] { x, y, w, h };
            return true;
        }

        /// <summary>读出各 ROI（至多 8 个，未用的高度为 0）</summary>
        public bool GetRoiN(uint[] x, uint[] y, uint[] w, uint[] h, out uint nx, out uint ny)
        {
            nx = ny = (uint)S.RoiN.Count;
            for (int i = 0; i < x.Length; i++)
            {
                var roi = i < S.RoiN.Count ? S.RoiN[i] : new uint[4];
                (x[i], y[i], w[i], h[i]) = (roi[0], roi[1], roi[2], roi[3]);
            }
            return true;
        }

        /// <summary>设置各 ROI，个数为 0 时为整帧</summary>
        public bool SetRoiN(uint[] x, uint[] y, uint[] w, uint[] h, uint nx, uint ny)
        {
            if (nx != ny || nx > 8 || Enumerable.Range(0, (int)nx).Any(i => !InSensor(x[i], y[i], w[i], h[i]))) return false;
            S.RoiN = Enumerable.Range(0, (int)nx).Select(i => new[] { x[i], y[i], w[i], h[i] }).ToList();
            return true;
        }

        public bool IsSupportBitdepth(int bitdepth) => bitdepth is 8 or 10 or 12;

        public int Bitdepth
        {
            get => S.Bitdepth;
            set => S.Bitdepth = IsSupportBitdepth(value) ? value : throw new ArgumentOutOfRangeException(nameof(Bitdepth), value, null);
        }

        public bool IsSupportExpoReadMode => true;

        public int ExpoReadMode { set => S.ExpoReadMode = Check(value, 0, 1, nameof(ExpoReadMode)); }

        public bool GetExpoTimeRange(out uint min, out uint max, out uint def)
        {
            (min, max, def) = (10u, 1000000u, 10000u);
            return true;
        }

        public uint ExpoTime
        {
            get => S.ExpoTime;
            set => S.ExpoTime = Check(value, 10u, 1000000u, nameof(ExpoTime));
        }

        public float MaxFrameRate => 400f;

        /// <summary>帧频，-1 为最大帧频</summary>
        public int FrameRate
        {
            get => S.FrameRate;
            set => S.FrameRate = value == -1 ? -1 : Check(value, 1, (int)MaxFrameRate, nameof(FrameRate));
        }

        public bool TriggerEnabled
        {
            get => S.TriggerEnabled;
            set => S.TriggerEnabled = value;
        }

        /// <summary>触发输入极性：0 上升沿，1 下降沿，2 高电平，3 低电平</summary>
        public int InputActivation
        {
            get => S.InputActivation;
            set => S.InputActivation = Check(value, 0, 3, nameof(InputActivation));
        }

        /// <summary>软件触发，只在触发模式下有效</summary>
        public bool Trigger(bool start) => S.TriggerEnabled;

        public bool GetExpoGainRange(out uint min, out uint max, out uint def)
        {
            (min, max, def) = (100u, 1600u, 100u);
            return true;
        }

        public uint ExpoGain
        {
            get => S.ExpoGain;
            set => S.ExpoGain = Check(value, 100u, 1600u, nameof(ExpoGain));
        }

        public bool GetCGRange(out int min, out int max, out int def)
        {
            (min, max, def) = (0, 2, 0);
            return true;
        }

        public int CG
        {
            get => S.CG;
            set => S.CG = Check(value, 0, 2, nameof(CG));
        }

        public bool AutoExposure
        {
            get => S.AutoExposure;
            set => S.AutoExposure = value;
        }

        public bool GetAutoExposure(out uint target, out uint maxExpoTime, out uint loopStep, out uint offsetStep, out uint powerlineFreq, out uint tolerance,
            out uint minExpoTime, out uint maxExpoGain, out uint minExpoGain)
        {
            var p = S.AutoExposureParams;
            (target, maxExpoTime, loopStep, offsetStep, powerlineFreq, tolerance, minExpoTime, maxExpoGain, minExpoGain) = (p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7], p[8]);
            return true;
        }

        /// <summary>曝光与增益的上下限须在各自范围内且下限不大于上限</summary>
        public bool SetAutoExposure(uint target, uint maxExpoTime, uint loopStep, uint offsetStep, uint powerlineFreq, uint tolerance,
            uint minExpoTime, uint maxExpoGain, uint minExpoGain)
        {
            if (minExpoTime < 10 || maxExpoTime > 1000000 || minExpoTime > maxExpoTime || minExpoGain < 100 || maxExpoGain > 1600 || minExpoGain > maxExpoGain) return false;
            S.AutoExposureParams = new[] { target, maxExpoTime, loopStep, offsetStep, powerlineFreq, tolerance, minExpoTime, maxExpoGain, minExpoGain };
            return true;
        }

        /// <summary>合并模式：1 水平，0 垂直</summary>
        public int BinMode
        {
            get => S.BinMode;
            set => S.BinMode = Check(value, 0, 1, nameof(BinMode));
        }

        public bool IsSupportShutter => true;

        /// <summary>快门：1 打开，0 关闭</summary>
        public int Shutter
        {
            get => S.Shutter;
            set => S.Shutter = Check(value, 0, 1, nameof(Shutter));
        }

        public bool SaveParameterToCamera()
        {
            Device.Saved = S.Clone();
            return true;
        }

        public bool LoadParameterFromCamera()
        {
            if (Device.Saved == null) return false;
            Device.Current = Device.Saved.Clone();
            return true;
        }

        public bool FactorySettingParameter()
        {
            Device.Current = Device.Factory();
            return true;
        }
    }
}
