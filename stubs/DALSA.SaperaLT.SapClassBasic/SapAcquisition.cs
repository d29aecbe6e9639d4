// 替身（stand-in）：Sapera LT 的 SapAcquisition（采集卡上的一个采集资源）。
// Create 从 .ccf 相机文件（INI 格式：Crop Width / Crop Height / Pixel Depth / Taps）读出几何与位深；
// 之后的参数表按限制读写：裁剪不超过相机文件给出的大小，位深 8–16，Camera Link 配置要装得下 抽头数 × 位深。
// updateNow 为 false 的设置只记在对象里，等下一次 updateNow 为 true 的设置才一并送到采集卡；GetParameter 读采集卡上的值。
using System;
using System.Collections.Generic;
using System.IO;

namespace DALSA.SaperaLT.SapClassBasic
{
    public class SapAcquisition : IDisposable
    {
        public enum Prm { CROP_WIDTH, CROP_HEIGHT, PIXEL_DEPTH, TAPS, CAMERA_LINK_CONFIGURATION }

        public enum Val { CAMERA_LINK_CONFIGURATION_BASE, CAMERA_LINK_CONFIGURATION_MEDIUM, CAMERA_LINK_CONFIGURATION_FULL, CAMERA_LINK_CONFIGURATION_80BIT }

        static readonly string[] CcfKeys = { "Crop Width", "Crop Height", "Pixel Depth", "Taps" };
        static readonly int[] ConfigurationBits = { 24, 48, 64, 80 };

        readonly SapLocation location;
        readonly string ccfFile;
        readonly Dictionary<Prm, int> parameters = new Dictionary<Prm, int>();
        readonly Dictionary<Prm, int> pending = new Dictionary<Prm, int>();
        int sensorWidth, sensorHeight;

        public SapAcquisition(SapLocation location, string ccfFile)
        {
            this.location = location;
            this.ccfFile = ccfFile;
        }

        public bool Create()
        {
            // Create here only checks the stub's server table, the resource index and that the
            // file exists, then reads plain key=value lines; Sapera LT instead loads the camera
            // file through the board driver.
            if (!SapManager.Servers.TryGetValue(location.ServerName, out var names) || location.ResourceIndex >= names.Length || !File.Exists(ccfFile))
                return false;
            var keys = new Dictionary<string, int>();
            foreach (var line in File.ReadAllLines(ccfFile))
            {
                var pair = line.Split('=', 2);
                if (pair.Length == 2 && int.TryParse(pair[1].Trim(), out int value)) keys[pair[0].Trim()] = value;
            }
            for (int i = 0; i < CcfKeys.Length; i++)
            {
                if (!keys.TryGetValue(CcfKeys[i], out int value) || value <= 0) return false;
                parameters[(Prm)i] = value;
            }
            sensorWidth = parameters[Prm.CROP_WIDTH];
            sensorHeight = parameters[Prm.CROP_HEIGHT];
            parameters[Prm.CAMERA_LINK_CONFIGURATION] = (int)Val.CAMERA_LINK_CONFIGURATION_FULL;
            return true;
        }

        public bool Destroy()
        {
            parameters.Clear();
            pending.Clear();
            return true;
        }

        public void Dispose() => Destroy();

        public bool GetParameter(Prm prm, out int value) => parameters.TryGetValue(prm, out value);

        public bool SetParameter(Prm prm, int value, bool updateNow)
        {
            if (!parameters.ContainsKey(prm) || prm == Prm.CAMERA_LINK_CONFIGURATION || value <= 0) return false;
            if (prm == Prm.CROP_WIDTH && value > sensorWidth || prm == Prm.CROP_HEIGHT && value > sensorHeight) return false;
            if (prm == Prm.PIXEL_DEPTH && (value < 8 || value > 16)) return false;
            return Store(prm, value, updateNow);
        }

        public bool SetParameter(Prm prm, Val value, bool updateNow)
        {
            if (prm != Prm.CAMERA_LINK_CONFIGURATION || !parameters.ContainsKey(prm)) return false;
            if (parameters[Prm.TAPS] * parameters[Prm.PIXEL_DEPTH] > ConfigurationBits[(int)value]) return false;
            return Store(prm, (int)value, updateNow);
        }

        bool Store(Prm prm, int value, bool updateNow)
        {
            pending[prm] = value;
            if (!updateNow) return true;
            foreach (var pair in pending) parameters[pair.Key] = pair.Value;
            pending.Clear();
            return true;
        }
    }
}
