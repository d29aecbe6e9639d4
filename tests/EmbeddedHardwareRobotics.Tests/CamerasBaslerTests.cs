/*
 * Exercises BaslerCamera against simulated pylon devices. Open attaches a new SimulatedDevice with
 * a random serial to the shared static device list, finds it through BaslerEnumerate, and fills in
 * calibration defaults that a test may override. It then builds the camera and, unless told not
 * to, opens it. Every camera goes into a list that Dispose closes after each test, so a failed
 * assertion still leaves nothing open. Grab collects frames from GrabedData between StartGrab and
 * StopGrab. Some tests expect a device with serial 40000001, which none of them adds, to be in the
 * list already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Basler.Pylon;
using Cameras;
using Cameras.Basler;
using Cameras.Parms;
using Cameras.Tools;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// 相机基类 Camera + Basler 相机 BaslerCamera，经 pylon 替身的模拟设备（每个测试接上一台自己的设备）
    /// </summary>
    public class CamerasBaslerTests : IDisposable
    {
        readonly List<BaslerCamera> cameras = new List<BaslerCamera>();
        /// <summary>
        /// The device most recently attached by Open; each call replaces it, and the
        /// lost-connection test disconnects it.
        /// </summary>
        SimulatedDevice device;

        public void Dispose() => cameras.ForEach(i => i.CloseCamera());

        /// <summary>接上一台新设备，经枚举找到它并打开</summary>
        BaslerCamera Open(Action<BaslerCameraInfo> calibrate = null, bool open = true)
        {
            // Eight characters like 40000001, seven of them hex digits from a new GUID, so the
            // Single lookup below matches only this device even though devices from earlier Open
            // calls stay in the static list.
            string sn = "4" + Guid.NewGuid().ToString("N").Substring(0, 7);
            SimulatedDevice.Devices.Add(device = new SimulatedDevice(sn, "0x0320", 640, 480));
            var info = (BaslerCameraInfo)new BaslerEnumerate().GetCameras().Single(i => i.SensorSN == sn);
            // With these coefficients band i has wavelength 400 + 1.5 × i: band 1 gives 401.5 and
            // band 479 gives 1118.5. 480 bands equals the device height.
            info.Coefficients = new[] { 400f, 1.5f };
            info.Bands = 480;
            info.Binning = 1;
            // Runs after the defaults and before the camera is built from info, so a test's
            // settings override them.
            calibrate?.Invoke(info);
            var camera = new BaslerCamera(info);
            cameras.Add(camera);
            // open: false lets a test call OpenCamera itself and catch what it throws.
            if (open) camera.OpenCamera();
            return camera;
        }

        /// <summary>
        /// Subscribes before StartGrab so no early frame is missed, and waits at most 5 seconds. On
        /// timeout it still stops and returns what arrived, so the caller's count assertion reports
        /// the failure. Frames can keep arriving until StopGrab, so the result may hold more than
        /// count.
        /// </summary>
        internal static List<GrabData> Grab(Cameras.Camera camera, int count, Action whileGrabbing = null)
        {
            var frames = new List<GrabData>();
            camera.GrabedData += d => { lock (frames) frames.Add(d); };
            camera.StartGrab();
            // Runs after StartGrab and before the wait, so the trigger test can fire while
            // grabbing is on.
            whileGrabbing?.Invoke();
            SpinWait.SpinUntil(() => frames.Count >= count, 5000);
            camera.StopGrab();
            // Copies under the lock because the handler stays subscribed and could still add
            // frames.
            lock (frames) return frames.ToList();
        }

        [Fact]
        public void Enumerate_Open_SetParams_Grab_Stop_Close()
        {
            var info = new BaslerEnumerate().GetCameras().OfType<BaslerCameraInfo>().First(i => i.SensorSN == "40000001");
            Assert.Equal(EnumConnectionMethod.USB3, info.ConnectionMethod);
            var camera = new BaslerCamera(info);
            cameras.Add(camera);
            var events = new List<string>();
            camera.CameraOpened += () => events.Add("opened");
            camera.GrabStarted += () => events.Add("started");
            camera.GrabStopped += () => events.Add("stopped");
            camera.CameraClosed += () => events.Add("closed");

            camera.OpenCamera();
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new TriggerMode { Value = EnumTriggerMode.Off }, new PixelFormat { Value = EnumPixelFormat.Mono12 }));
            var frames = Grab(camera, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            // Samples is the width (640 columns) and Bands the height (480 rows). Mono12 takes two
            // bytes per pixel, so each frame holds 640 × 480 × 2 = 614400 bytes.
            Assert.All(frames, f => Assert.Equal((640, 480, 640 * 480 * 2), (f.Samples, f.Bands, f.Values.Length)));
            Assert.True(frames[1].FrameId > frames[0].FrameId);
            Assert.Equal(new[] { "opened", "started", "stopped", "closed" }, events);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void Parameters_AreWrittenToTheCamera_AndReadBack()
        {
            var camera = Open();
            Assert.True(camera.SetExposureTime(3000) && camera.SetGain(6) && camera.SetAcquisitionFrameRate(50));
            Assert.True(camera.SetExposureMode(EnumExposureMode.Continuous) && camera.SetPixelFormat(EnumPixelFormat.Mono8));
            Assert.True(camera.SetTriggerActivation(EnumTriggerActivation.FallingEdge) && camera.SetDigitalShift(2) && camera.SetBinningMode(EnumBinningMode.Average));
            // Binning 2 on both axes halves the frame to 320 × 240, which the Samples and Bands
            // reads below confirm.
            Assert.True(camera.SetSampleBinning(EnumBinning.Binning2) && camera.SetBandBinning(EnumBinning.Binning2));
            Assert.True(camera.SetBandROI(new BandZone(1, true, new Integer { Value = 10 }, new Integer { Value = 20 })));

            Assert.Equal((3000f, 6f, 50f), (camera.GetExposureTime().Value, camera.GetGain().Value, camera.GetAcquisitionFrameRate().Value));
            Assert.Equal(EnumExposureMode.Continuous, camera.GetExposureMode().Value);
            Assert.Equal(EnumPixelFormat.Mono8, camera.GetPixelFormat().Value);
            Assert.Equal(EnumTriggerActivation.FallingEdge, camera.GetTriggerActivation().Value);
            Assert.Equal(2f, camera.GetDigitalShift().Value);
            Assert.Equal(EnumBinningMode.Average, camera.GetBinningMode().Value);
            Assert.Equal((EnumBinning.Binning2, 320u), (camera.GetSampleBinning().Value, camera.GetSamples().Value));
            Assert.Equal((EnumBinning.Binning2, 240u), (camera.GetBandBinning().Value, camera.GetBands().Value));
            var zone = camera.GetBandROI().BandZones[1];
            Assert.Equal((true, 10, 20, 2), (zone.Enable, zone.Offset.Value, zone.Size.Value, zone.Size.Inc));
            Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono14));

            // 打开的 ROI 区域决定帧的行数
            var frame = Grab(camera, 1)[0];
            // 320 binned columns by the 20 rows of band zone 1, at one byte per Mono8 pixel, gives
            // 6400 bytes.
            Assert.Equal((320, 20, 320 * 20), (frame.Samples, frame.Bands, frame.Values.Length));
        }

        [Fact]
        public void GetWavelength_FromCoefficients_BandWindow_FixedWavelengths_AndReversedBands()
        {
            var plain = Open().GetWavelength();
            Assert.Equal(480, plain.Value.Length);
            Assert.Equal((400f, 401.5f), (plain.Value[0], plain.Value[1]));

            var window = Open(i => { i.BandStart = 100; i.BandNumber = 200; });
            var w = window.GetWavelength();
            // BandStart 100 and BandNumber 200 give 200 wavelengths starting at 400 + 1.5 × 100 =
            // 550 nm, and frames carry the same 200 rows.
            Assert.Equal((200, 550f), (w.Value.Length, w.Value[0]));
            Assert.Equal(200, Grab(window, 1)[0].Bands);

            // 5030：30 个固定波长，400 nm 起每 20 nm 取最近的波长，帧只保留这 30 行
            var fixedCamera = Open(i => i.DeviceCode = 5030);
            var f = fixedCamera.GetWavelength();
            Assert.Equal(30, f.Value.Length);
            // After 4× binning each row spans 4 × 1.5 = 6 nm, so 412 nm is binned row 2 and 430 nm
            // is binned row 5.
            Assert.Equal((412f, 430f), (f.Value[0], f.Value[1]));
            var frame = Grab(fixedCamera, 1)[0];
            Assert.Equal(30, frame.Bands);
            // 第 0 行 = 4 合并后的第 2 行（412 nm）；替身的像素值 = (列 + 行) × 曝光（毫秒）× 合并像素数
            Assert.Equal((3 + 2) * 4, frame.Values[3 * 2] | frame.Values[3 * 2 + 1] << 8);

            // 5030 加视频带窗口（4 合并后第 24–73 行，544–838 nm）：固定波长从窗口的行中选，帧的每行与其波长同为一个传感器行
            var fixedWindow = Open(i => { i.DeviceCode = 5030; i.BandStart = 96; i.BandNumber = 200; });
            var fw = fixedWindow.GetWavelength();
            // 96 / 4 = 24 is the first binned row, and 200 / 4 = 50 rows end at 73. That gives 400
            // + 6 × 24 = 544 and 400 + 6 × 73 = 838.
            Assert.Equal((30, 544f, 838f), (fw.Value.Length, fw.Value[0], fw.Value[29]));
            var windowFrame = Grab(fixedWindow, 1)[0];
            Assert.Equal(30, windowFrame.Bands);
            // 第 0 列的像素值 / 4 = 合并后的传感器行，其波长为 400 + 6 × 行
            Assert.Equal(fw.Value, Enumerable.Range(0, 30).Select(j => 400f + 6 * ((windowFrame.Values[j * 1280] | windowFrame.Values[j * 1280 + 1] << 8) / 4)));

            var reversed = Open(i => i.RevereseBands = true);
            // SetParams with no arguments still applies the calibration's band direction, which
            // the next line reads back.
            reversed.SetParams();
            Assert.Equal(EnumDirection.Reverse, reversed.GetBandDirection().Value);
            var r = reversed.GetWavelength();
            // Reversed, band 0 takes the last wavelength, 400 + 1.5 × 479 = 1118.5, and band 479
            // takes 400.
            Assert.Equal((1118.5f, 400f), (r.Value[0], r.Value[479]));
        }

        [Fact]
        public void SetParams_AddsTheCalibrationsDirections_AndRaisesOneParamChanged()
        {
            var camera = Open(i => i.RevereseSamples = true);
            var changed = new List<EnumParamType[]>();
            camera.ParamChanged += p => changed.Add(p);

            // Only two parameters are passed, but the single ParamChanged event also lists band
            // ROI, frame rate and both directions, in the order asserted below.
            camera.SetParams(new ExposureTime { Value = 2000 }, new Gain { Value = 3 });

            Assert.Equal(EnumDirection.Reverse, camera.GetSampleDirection().Value);
            Assert.Equal(EnumDirection.Original, camera.GetBandDirection().Value);
            var single = Assert.Single(changed);
            Assert.Equal(new[] { EnumParamType.BandROI, EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate, EnumParamType.Gain,
                EnumParamType.SampleDirection, EnumParamType.BandDirection }, single);

            camera.SetGain(4);
            Assert.Equal(new[] { EnumParamType.Gain }, changed[1]);
        }

        [Fact]
        public void CheckCameraInfo_OnASerialNumberMismatch_ThrowsTheCodesMessage()
        {
            // With this flag OpenCamera throws a plain Exception carrying this message and the
            // camera stays closed. Assert.Throws demands that exact type, not a subclass.
            var camera = Open(i => i.SensorSnUnmatched = true, open: false);
            Assert.Equal("未找到匹配的相机", Assert.Throws<Exception>(camera.OpenCamera).Message);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void KeepBands_KeepsTheChosenRows()
        {
            // 4 行 × 2 列，16 位：每个像素的值是它的行号
            GrabData New() => new GrabData { Samples = 2, Bands = 4, Values = new byte[] { 0, 0, 0, 0, 1, 0, 1, 0, 2, 0, 2, 0, 3, 0, 3, 0 } };
            var picked = New();
            // Rows come out in the order given, row 3 then row 1, not sorted.
            picked.KeepBands(new[] { 3, 1 });
            Assert.Equal(2, picked.Bands);
            Assert.Equal(new byte[] { 3, 0, 3, 0, 1, 0, 1, 0 }, picked.Values);

            var window = New();
            // Keeps 2 rows starting at row 1, that is, rows 1 and 2.
            GrabDataHandler.KeepBands(window, 1, 2);
            Assert.Equal(2, window.Bands);
            Assert.Equal(new byte[] { 1, 0, 1, 0, 2, 0, 2, 0 }, window.Values);
        }

        [Fact]
        public void SoftwareTrigger_InTriggerMode_GivesOneFrame()
        {
            var camera = Open();
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Software));
            Assert.Equal(EnumTriggerMode.Software, camera.GetTriggerMode().Value);
            // The sleeps leave time for any untriggered frame to appear, so Single shows that the
            // one trigger gave exactly one frame.
            var frames = Grab(camera, 1, () =>
            {
                Thread.Sleep(300);
                Assert.True(camera.SoftwareTrigger());
                Thread.Sleep(300);
            });
            Assert.Single(frames);
        }

        [Fact]
        public void ALostConnection_RaisesConnectionLost()
        {
            var camera = Open();
            int lost = 0;
            camera.ConnectionLost += () => lost++;
            camera.StartGrab();
            device.Disconnect();
            // Checked right after Disconnect with no wait, so the event has to be raised during
            // that call, and only once.
            Assert.Equal(1, lost);
            Assert.DoesNotContain(new BaslerEnumerate().GetCameras(), i => i.SensorSN == device[CameraInfoKey.SerialNumber]);
        }

        [Fact]
        public void Enumerate_AGigECameraNextToAUsbOne_IsFoundAsGigE()
        {
            // GigE 设备的信息里没有 USB 端口版本
            var gige = new SimulatedDevice("4" + Guid.NewGuid().ToString("N").Substring(0, 7), null, 640, 480);
            // Added directly rather than through Open, so the finally block removes it and later
            // enumerations do not see it.
            SimulatedDevice.Devices.Add(gige);
            try
            {
                var found = new BaslerEnumerate().GetCameras();
                Assert.Equal(EnumConnectionMethod.GigE, found.Single(i => i.SensorSN == gige[CameraInfoKey.SerialNumber]).ConnectionMethod);
                Assert.Equal(EnumConnectionMethod.USB3, found.Single(i => i.SensorSN == "40000001").ConnectionMethod);
            }
            finally { SimulatedDevice.Devices.Remove(gige); }
        }
    }
}
