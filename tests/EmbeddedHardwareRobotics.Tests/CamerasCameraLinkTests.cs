using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cameras;
using Cameras.Parms;
using Cameras.ZenlanoCameraLink;
using Cameras.ZenlanoCameraLink.Entitys;
using Cameras.ZenlanoCameraLink.Expands;
using Xunit;
using static EmbeddedHardwareRobotics.Tests.CamerasBaslerTests;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// 007 Zenlano Camera Link 相机，经 Sapera LT 采集卡替身与串口控制库替身（每个测试接上一台自己的相机）
    /// </summary>
    public class CamerasCameraLinkTests : IDisposable
    {
        readonly List<Camera> cameras = new List<Camera>();

        public void Dispose() => cameras.ForEach(i => i.CloseCamera());

        /// <summary>在串口上接一台新的 Zenlano 相机，经枚举找到它并打开</summary>
        ZenlanoCameraLinkCamera OpenZenlano(int bandStart = 0, int bandNumber = 0)
        {
            uint sn = (uint)Random.Shared.Next(0x100000, int.MaxValue);
            ZenlanoComSdk.Devices.Add(new ZenlanoComSdk.SimulatedCamera("COM" + (ZenlanoComSdk.Devices.Count + 10), sn));
            var info = (ZenlanoCameraLinkInfo)new ZenlanoCameraLinkEnumerate().GetCameras().Single(i => i.SensorSN == sn.ToString("X"));
            (info.Coefficients, info.Bands, info.Binning, info.BandStart, info.BandNumber) = (new[] { 400f, 1.5f }, 512, 1, bandStart, bandNumber);
            var camera = new ZenlanoCameraLinkCamera(info);
            cameras.Add(camera);
            camera.OpenCamera();
            return camera;
        }

        [Fact]
        public void Zenlano_Enumerate_Open_SetParams_Grab_Stop_Close()
        {
            var camera = OpenZenlano(100, 200);
            Assert.Equal(EnumConnectionMethod.CameraLink, camera.Info.ConnectionMethod);
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new Gain { Value = 4 },
                new BandROI(new List<BandZone> { new BandZone(0, true, new Integer { Value = 20 }, new Integer { Value = 64 }) })));
            Assert.Equal((2000f, 4f), (camera.GetExposureTime().Value, camera.GetGain().Value));
            var zone = camera.GetBandROI().BandZones.Single();
            Assert.Equal((true, 20, 64), (zone.Enable, zone.Offset.Value, zone.Size.Value));
            var wavelength = camera.GetWavelength();
            Assert.Equal((64, 580f), (wavelength.Value.Length, wavelength.Value[0]));

            var frames = Grab(camera, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            Assert.All(frames, f => Assert.Equal((640, 64, 640 * 64 * 2, EnumPixelFormat.Mono14), (f.Samples, f.Bands, f.Values.Length, f.PixelFormat)));
            Assert.True(frames[1].FrameId > frames[0].FrameId);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void Zenlano_AValueOutOfTheCamerasRange_IsRefused()
        {
            var camera = OpenZenlano();
            Assert.True(camera.SetAcquisitionFrameRate(100));
            // 100 帧/秒时曝光最长 10000 µs
            Assert.False(camera.SetExposureTime(20000));
            Assert.False(camera.SetGain(17));
            Assert.False(camera.SetBandROI(new BandZone(0, true, new Integer { Value = 500 }, new Integer { Value = 64 })));
            Assert.Equal((1000f, 10000f, 1f, 512u), (camera.GetExposureTime().Value, camera.GetExposureTime().Max, camera.GetGain().Value, camera.GetBands().Value));
        }

        [Fact]
        public void ZenlanoCameraLinkExtern_OnItsOwn_GrabsFramesOfTheSetSizeAndDepth()
        {
            var resource = ZenlanoCameraLinkExtern.GetAvailableAcquisitionResources().First(i => i.ResourceName.Contains("CameraLink Full Mono"));
            using var grabber = new ZenlanoCameraLinkExtern(resource, Path.Combine(AppContext.BaseDirectory, "640x512_14bit.ccf"));
            grabber.SetWidth(320);
            grabber.SetHeight(100);
            grabber.SetBitDepth(8);
            var frames = new List<FrameReceivedEventArgs>();
            grabber.FrameReceived += (s, e) => { lock (frames) frames.Add(e); };
            grabber.StartGrab();
            System.Threading.SpinWait.SpinUntil(() => frames.Count >= 2, 5000);
            grabber.StopGrab();

            Assert.True(frames.Count >= 2);
            Assert.All(frames, f => Assert.Equal((320, 100, 8, 320 * 100), (f.Width, f.Height, f.BitDepth, f.Data.Length)));
            Assert.Throws<InvalidOperationException>(() => grabber.SetHeight(513));
        }
    }
}
