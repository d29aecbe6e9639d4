using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cameras;
using Cameras.Parms;
using Cameras.Zenlano;
using Cameras.Zenlano.Entitys;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// ZenlanoCamera（泰禾光电相机），经原生替身 CamTH.dll 的模拟设备（每次打开时设备恢复默认参数）
    /// </summary>
    public class CamerasZenlanoTests : IDisposable
    {
        readonly List<ZenlanoCamera> cameras = new List<ZenlanoCamera>();

        public void Dispose() => cameras.ForEach(i => i.CloseCamera());

        ZenlanoCamera Open(Action<ZenlanoCameraInfo> calibrate = null)
        {
            // Every test opens the same simulated device. The calibration is edited before the
            // camera is built from the info.
            var info = (ZenlanoCameraInfo)new ZenlanoEnumerate().GetCameras().Single(i => i.SensorSN == "5A100001");
            calibrate?.Invoke(info);
            var camera = new ZenlanoCamera(info);
            cameras.Add(camera);
            camera.OpenCamera();
            return camera;
        }

        static List<GrabData> Grab(Camera camera, int count)
        {
            var frames = new List<GrabData>();
            camera.GrabedData += d => { lock (frames) frames.Add(d); };
            camera.StartGrab();
            // The wait polls the count without the lock. The copy below is taken under it.
            SpinWait.SpinUntil(() => frames.Count >= count, 5000);
            camera.StopGrab();
            lock (frames) return frames.ToList();
        }

        /// <summary>第 j 行第 0 列的像素值（640 列，16 位）</summary>
        static int Pixel(GrabData frame, int j) => frame.Values[j * 1280] | frame.Values[j * 1280 + 1] << 8;

        [Fact]
        public void FixedWavelengths_SkipBandBinning_AndKeepTheirSensorRows()
        {
            var camera = Open(i => { i.Coefficients = new[] { 400f, 1f }; i.Bands = 256; i.Binning = 1; i.FixedWavelengths = new[] { 450f, 550f, 650f }; });
            // The result is not checked, because binning is skipped rather than refused.
            camera.SetParams(new BandBinning { Value = EnumBinning.Binning2 });
            Assert.Equal(EnumBinning.Binning1, camera.GetBandBinning().Value);
            // 相机打开整个传感器，帧只保留第 50、150、250 行；像素值 = 列 + 行
            Assert.Equal(new[] { 450f, 550f, 650f }, camera.GetWavelength().Value);
            var frame = Grab(camera, 1)[0];
            Assert.Equal(3, frame.Bands);
            // With wavelength = 400 + row, 450 nm is row 50. The pixel at column 0 equals its row.
            Assert.Equal(new[] { 50, 150, 250 }, Enumerable.Range(0, 3).Select(j => Pixel(frame, j)));
            camera.CloseCamera();

            var plain = Open();
            plain.SetParams(new BandBinning { Value = EnumBinning.Binning2 });
            Assert.Equal(EnumBinning.Binning2, plain.GetBandBinning().Value);
        }

        [Fact]
        public void Enumerate_Open_SetParams_Grab_Stop_Close()
        {
            var infos = new ZenlanoEnumerate().GetCameras();
            Assert.Equal(new[] { ("5A100001", EnumConnectionMethod.USB3), ("5A100002", EnumConnectionMethod.GigE) },
                infos.Select(i => (i.SensorSN, i.ConnectionMethod)));
            var camera = new ZenlanoCamera(infos[0]);
            cameras.Add(camera);
            camera.OpenCamera();
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new Gain { Value = 2 }, new SampleBinning { Value = EnumBinning.Binning2 }));
            Assert.Equal((2000f, 2f, EnumPixelFormat.Mono12), (camera.GetExposureTime().Value, camera.GetGain().Value, camera.GetPixelFormat().Value));

            // 640 columns under 2× binning give 320. The 256 bands are the full calibration.
            Assert.Equal((320u, 256u), (camera.GetSamples().Value, camera.GetBands().Value));
            var frames = Grab(camera, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            Assert.All(frames, f => Assert.Equal((320, 256, 320 * 256 * 2), (f.Samples, f.Bands, f.Values.Length)));
            // 像素值 = (列 + 行) × 曝光（毫秒）× 增益，列 2 合并求和：第 0 行第 1 列 = (2 + 3) × 2 × 2
            Assert.Equal(20, frames[0].Values[2] | frames[0].Values[3] << 8);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void BandROI_IsSetAndReadBack_WithTheFramesRowsAndWavelengths()
        {
            var camera = Open(i => { i.Coefficients = new[] { 400f, 1f }; i.Bands = 256; i.Binning = 1; });
            Assert.True(camera.SetBandROI(new BandZone(0, true, new Integer { Value = 10 }, new Integer { Value = 20 })));
            Assert.True(camera.SetBandROI(new BandZone(2, true, new Integer { Value = 100 }, new Integer { Value = 30 })));

            var zones = camera.GetBandROI().BandZones;
            // All 8 zones are always returned, and only the two set here are enabled.
            Assert.Equal(8, zones.Count);
            Assert.Equal(new[] { (0, 10, 20), (2, 100, 30) }, zones.Where(z => z.Enable).Select(z => (z.Index, z.Offset.Value, z.Size.Value)));
            // 20 + 30 rows = 50 bands.
            Assert.Equal(50u, camera.GetBands().Value);
            // Index 0 is row 10 (410 nm). Index 20 is the first row of zone 2, row 100 (500 nm).
            Assert.Equal((50, 410f, 500f), (camera.GetWavelength().Value.Length, camera.GetWavelength().Value[0], camera.GetWavelength().Value[20]));
            Assert.Equal(50, Grab(camera, 1)[0].Bands);

            // 波段合并后重新读取窗口
            Assert.True(camera.SetBandBinning(EnumBinning.Binning2));
            // Offset 10 and size 20 are halved by 2× band binning.
            Assert.Equal((5, 10), (camera.GetBandROI().BandZones[0].Offset.Value, camera.GetBandROI().BandZones[0].Size.Value));

            // 关闭时停止采集线程
            int stopped = 0;
            camera.GrabStopped += () => stopped++;
            camera.StartGrab();
            camera.CloseCamera();
            // CloseCamera on a grabbing camera must raise GrabStopped once.
            Assert.Equal(1, stopped);

            // 标定窗口（第 40 行起 160 行）下区域偏移从窗口第一行计：区域 (20, 40) 是传感器第 60–99 行
            var windowed = Open(i => { i.Coefficients = new[] { 400f, 1f }; i.Bands = 256; i.Binning = 1; i.BandStart = 40; i.BandNumber = 160; });
            Assert.True(windowed.SetBandROI(new BandZone(0, true, new Integer { Value = 20 }, new Integer { Value = 40 })));
            var zone = windowed.GetBandROI().BandZones[0];
            Assert.Equal((true, 20, 40), (zone.Enable, zone.Offset.Value, zone.Size.Value));
            var rows = Grab(windowed, 1)[0];
            // Column 0 holds the sensor row, so 400 + pixel is that row's wavelength. This ties
            // each returned wavelength to the row actually grabbed.
            Assert.Equal(Enumerable.Range(0, 40).Select(j => 400f + Pixel(rows, j)), windowed.GetWavelength().Value);
            // Window start 40 + zone offset 20 = row 60, so 460 nm.
            Assert.Equal(460f, windowed.GetWavelength().Value[0]);
        }

        [Fact]
        public void ExposureTime_OutsideTheDevicesRange_IsRefused()
        {
            var camera = Open();
            Assert.False(camera.SetExposureTime(200000));
            var exposure = camera.GetExposureTime();
            // The refused value leaves the default 1000 µs, within 10..100000.
            Assert.Equal((1000f, 10f, 100000f), (exposure.Value, exposure.Min, exposure.Max));
        }
    }
}
