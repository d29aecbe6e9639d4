// 替身（stand-in）：一台模拟的 Basler 面阵相机（代替真实设备与 pylon 驱动）。
// GenICam 节点带最小/最大/增量，宽高与偏移受合并和彼此约束，4 个 ROI 区域按选择器读写；
// 出帧宽 Width、高 Height（ROI 区域打开时为各区域大小之和），像素值随曝光、增益、合并与数字位移变化。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Basler.Pylon
{
    public class SimulatedDevice : ICameraInfo
    {
        internal static readonly Dictionary<string, string[]> EnumValues = new Dictionary<string, string[]>
        {
            ["ExposureAuto"] = new[] { "Off", "Once", "Continuous" },
            ["GainAuto"] = new[] { "Off", "Once", "Continuous" },
            ["AcquisitionMode"] = new[] { "SingleFrame", "MultiFrame", "Continuous" },
            ["PixelFormat"] = new[] { "Mono8", "Mono12" },
            ["TriggerMode"] = new[] { "Off", "On" },
            ["TriggerSource"] = new[] { "Software", "Line1", "Line3" },
            ["TriggerActivation"] = new[] { "RisingEdge", "FallingEdge" },
            ["BinningHorizontalMode"] = new[] { "Sum", "Average" },
            ["BinningVerticalMode"] = new[] { "Sum", "Average" },
            ["ROIZoneSelector"] = new[] { "Zone0", "Zone1", "Zone2", "Zone3" },
            ["ROIZoneMode"] = new[] { "Off", "On" },
        };

        /// <summary>接在本机上的设备</summary>
        public static List<SimulatedDevice> Devices { get; } = new List<SimulatedDevice> { new SimulatedDevice("40000001", "0x0320", 640, 480) };

        readonly Dictionary<string, string> info;
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, long> Integers = new Dictionary<string, long>();
        internal readonly Dictionary<string, double> Floats = new Dictionary<string, double>
        {
            ["ExposureTime"] = 1000, ["Gain"] = 0, ["AcquisitionFrameRate"] = 100, ["AutoExposureTimeUpperLimit"] = 10000,
        };
        internal readonly Dictionary<string, bool> Booleans = new Dictionary<string, bool>
        {
            ["AcquisitionFrameRateEnable"] = false, ["ReverseX"] = false, ["ReverseY"] = false,
        };
        internal readonly Dictionary<string, string> Enums;
        internal Camera Owner;

        public SimulatedDevice(string serialNumber, string usbPortVersionBcd, int sensorWidth, int sensorHeight)
        {
            info = new Dictionary<string, string>
            {
                [CameraInfoKey.VendorName] = "Basler",
                [CameraInfoKey.SerialNumber] = serialNumber,
            };
            // GigE 设备（usbPortVersionBcd 为 null）的信息里没有 USB 端口版本
            if (usbPortVersionBcd != null) info[CameraInfoKey.UsbPortVersionBcd] = usbPortVersionBcd;
            Enums = EnumValues.ToDictionary(i => i.Key, i => i.Value[0]);
            Enums["PixelFormat"] = "Mono12";
            foreach (var (name, value) in new (string, long)[] { ("SensorWidth", sensorWidth), ("SensorHeight", sensorHeight),
                ("BinningHorizontal", 1), ("BinningVertical", 1), ("Width", sensorWidth), ("Height", sensorHeight),
                ("OffsetX", 0), ("OffsetY", 0), ("DigitalShift", 0) })
                Integers[name] = value;
            for (int i = 0; i < 4; i++)
            {
                Integers["ROIZoneOffset" + i] = 0;
                Integers["ROIZoneSize" + i] = 16;
                Enums["ROIZoneMode" + i] = "Off";
            }
        }

        public string this[string key] => info[key];

        public bool ContainsKey(string key) => info.ContainsKey(key);

        /// <summary>设备是否连接</summary>
        public bool Connected { get; private set; } = true;

        /// <summary>拔出设备：打开它的相机收到 ConnectionLost</summary>
        public void Disconnect()
        {
            Connected = false;
            Owner?.OnConnectionLost();
        }

        /// <summary>ROI 区域节点按当前选择的区域存放</summary>
        internal string Key(string name)
        {
            return name is "ROIZoneOffset" or "ROIZoneSize" or "ROIZoneMode" ? name + Enums["ROIZoneSelector"].Substring(4) : name;
        }

        internal bool HasInteger(string name) => Integers.ContainsKey(Key(name)) || name is "WidthMax" or "HeightMax";

        internal long WidthMax => Integers["SensorWidth"] / Integers["BinningHorizontal"];
        internal long HeightMax => Integers["SensorHeight"] / Integers["BinningVertical"];

        internal double ResultingFrameRate
        {
            get
            {
                // The frame rate here is bound only by exposure and capped at 1000 fps, with none
                // of the readout or bandwidth limits of a real Basler camera: a 2000 µs exposure
                // gives 500 fps, or 100 fps with AcquisitionFrameRateEnable on and a rate of 100.
                double rate = Math.Min(1000, 1e6 / Floats["ExposureTime"]);
                return Booleans["AcquisitionFrameRateEnable"] ? Math.Min(rate, Floats["AcquisitionFrameRate"]) : rate;
            }
        }

        /// <summary>整型节点的范围；只读节点返回 false</summary>
        internal bool IntegerRange(string name, out long min, out long max, out long inc)
        {
            inc = 1;
            min = 0;
            switch (name)
            {
                case "WidthMax": min = max = WidthMax; return false;
                case "HeightMax": min = max = HeightMax; return false;
                case "SensorWidth":
                case "SensorHeight": min = max = Integers[name]; return false;
                case "Width": min = 16; max = WidthMax - Integers["OffsetX"]; return true;
                case "OffsetX": max = WidthMax - Integers["Width"]; return true;
                case "Height": min = inc = 2; max = HeightMax - Integers["OffsetY"]; return true;
                case "OffsetY": inc = 2; max = HeightMax - Integers["Height"]; return true;
                case "BinningHorizontal":
                case "BinningVertical": min = 1; max = 4; return true;
                case "DigitalShift": max = 4; return true;
                case "ROIZoneOffset": inc = 2; max = HeightMax - Integers[Key("ROIZoneSize")]; return true;
                case "ROIZoneSize": min = inc = 2; max = HeightMax - Integers[Key("ROIZoneOffset")]; return true;
                default: max = 0; return false;
            }
        }

        internal bool TrySetInteger(string name, long value)
        {
            lock (Sync)
            {
                if (!IntegerRange(name, out long min, out long max, out long inc) || value < min || value > max || (value - min) % inc != 0) return false;
                if (name.StartsWith("Binning"))
                {
                    if (value == 3) return false;
                    // 合并改变时宽高与偏移按比例缩放（高度方向按增量 2 对齐）
                    long old = Integers[name];
                    if (name == "BinningHorizontal")
                    {
                        Integers["Width"] = Integers["Width"] * old / value;
                        Integers["OffsetX"] = Integers["OffsetX"] * old / value;
                    }
                    else
                    {
                        Integers["Height"] = Integers["Height"] * old / value / 2 * 2;
                        Integers["OffsetY"] = Integers["OffsetY"] * old / value / 2 * 2;
                    }
                }
                Integers[Key(name)] = value;
                return true;
            }
        }

        internal bool FloatRange(string name, out double min, out double max)
        {
            switch (name)
            {
                case "ExposureTime": min = 20; max = 1e6; return true;
                case "Gain": min = 0; max = 24; return true;
                case "AcquisitionFrameRate": min = 0.1; max = 1000; return true;
                case "AutoExposureTimeUpperLimit": min = 100; max = 1e6; return true;
                default: min = max = ResultingFrameRate; return false;
            }
        }

        /// <summary>按当前节点生成一帧</summary>
        internal GrabResult Grab(long id)
        {
            lock (Sync)
            {
                var rows = new List<long>();
                for (int z = 0; z < 4; z++)
                    if (Enums["ROIZoneMode" + z] == "On")
                        for (long r = 0; r < Integers["ROIZoneSize" + z]; r++) rows.Add(Integers["ROIZoneOffset" + z] + r);
                if (rows.Count == 0)
                    for (long r = 0; r < Integers["Height"]; r++) rows.Add(Integers["OffsetY"] + r);
                if (Booleans["ReverseY"]) rows.Reverse();

                int width = (int)Integers["Width"];
                bool mono8 = Enums["PixelFormat"] == "Mono8";
                int bytes = mono8 ? 1 : 2, maxValue = mono8 ? 255 : 4095;
                // 曝光（毫秒）× 增益倍数，求和合并时乘以合并的像素数
                double level = Floats["ExposureTime"] / 1000 * Math.Pow(10, Floats["Gain"] / 20);
                if (Enums["BinningHorizontalMode"] == "Sum") level *= Integers["BinningHorizontal"] * Integers["BinningVertical"];
                byte[] data = new byte[rows.Count * width * bytes];
                for (int j = 0; j < rows.Count; j++)
                    for (int x = 0; x < width; x++)
                    {
                        long col = Integers["OffsetX"] + (Booleans["ReverseX"] ? width - 1 - x : x);
                        // Pixels form a synthetic ramp rather than a sensor image: (column + row)
                        // × level, shifted left by DigitalShift and capped at 4095 (255 in Mono8).
                        // At 2000 µs, gain 0 and no binning, level is 2, so column 10 of row 5
                        // reads 30.
                        int v = (int)Math.Min(maxValue, ((long)((col + rows[j]) * level)) << (int)Integers["DigitalShift"]);
                        int at = (j * width + x) * bytes;
                        data[at] = (byte)v;
                        if (!mono8) data[at + 1] = (byte)(v >> 8);
                    }
                // Timestamp comes from the host Stopwatch, whereas pylon reports the camera's own
                // tick counter.
                return new GrabResult
                {
                    GrabSucceeded = true,
                    PixelTypeValue = mono8 ? PixelType.Mono8 : PixelType.Mono12,
                    Width = width,
                    Height = rows.Count,
                    Timestamp = Stopwatch.GetTimestamp(),
                    PixelData = data,
                    ID = id,
                };
            }
        }
    }
}
