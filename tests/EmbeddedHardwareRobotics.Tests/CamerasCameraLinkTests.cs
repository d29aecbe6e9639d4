/*
 * Tests the Toupcam and Zenlano Camera Link cameras against simulated control devices and a
 * simulated Sapera LT grabber. OpenToupcam and OpenZenlano each attach a new simulated device,
 * find it by serial number through enumeration and hand it to Open. Open writes a wavelength
 * calibration onto the camera info, creates and opens the camera, and records it so Dispose can
 * close it. SetParams_Grab_Close is the shared path: set and read back exposure, gain and a band
 * ROI, grab two frames, then close. The last test drives ZenlanoCameraLinkExtern directly, with no
 * camera object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cameras;
using Cameras.Parms;
using Cameras.Tools;
using Cameras.ToupcamCameraLink;
using Cameras.ZenlanoCameraLink;
using Cameras.ZenlanoCameraLink.Expands;
using DALSA.SaperaLT.SapClassBasic;
using Xunit;
using static EmbeddedHardwareRobotics.Tests.CamerasBaslerTests;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// Toupcam 与 Zenlano Camera Link 相机，经 Sapera LT 采集卡替身与串口控制库替身（每个测试接上一台自己的相机）
    /// </summary>
    public class CamerasCameraLinkTests : IDisposable
    {
        /// <summary>
        /// Holds every camera created by Open. xUnit builds a new instance for each test, so
        /// Dispose closes only that test's cameras.
        /// </summary>
        readonly List<Camera> cameras = new List<Camera>();

        public void Dispose() => cameras.ForEach(i => i.CloseCamera());

        /// <summary>给枚举到的相机写上标定（400 nm 起每波段 1.5 nm）并打开</summary>
        T Open<T>(ICameraInfo info, int bands, int bandStart, int bandNumber, Func<ICameraInfo, T> create) where T : Camera
        {
            // The calibration is set on the info before create runs. Band row i sits at 400 + 1.5
            // × i nm.
            var wave = (ICameraWaveLength)info;
            (wave.Coefficients, wave.Bands, wave.Binning, wave.BandStart, wave.BandNumber) = (new[] { 400f, 1.5f }, bands, 1, bandStart, bandNumber);
            var camera = create(info);
            cameras.Add(camera);
            camera.OpenCamera();
            return camera;
        }

        /// <summary>在控制链路上接一台新的 Zenlano 相机，经枚举找到它并打开</summary>
        ZenlanoCameraLinkCamera OpenZenlano(int bandStart = 0, int bandNumber = 0)
        {
            // The serial is random, so a device left by an earlier test is never matched. Single
            // throws unless exactly one enumerated camera has this serial in hexadecimal form.
            uint sn = (uint)Random.Shared.Next(0x100000, int.MaxValue);
            // The port name is COM plus the current device count plus 10, so each added device
            // gets a name not used before.
            ZenlanoComSdk.Devices.Add(new ZenlanoComSdk.SimulatedCamera("COM" + (ZenlanoComSdk.Devices.Count + 10), sn));
            var info = new ZenlanoCameraLinkEnumerate().GetCameras().Single(i => i.SensorSN == sn.ToString("X"));
            return Open(info, 512, bandStart, bandNumber, i => new ZenlanoCameraLinkCamera(i));
        }

        /// <summary>在本机第一个串口上换接一台新的 Toupcam 相机，经枚举找到它并打开</summary>
        ToupcamCameraLinkCamera OpenToupcam(int bandStart = 0, int bandNumber = 0)
        {
            // Substring(3) drops the three-character prefix of the first port name, such as COM,
            // before parsing its number.
            int port = int.Parse(MultiPlatformSerialPort.GetPortNames().First().Substring(3));
            string sn = "TCL" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Any device already on that port is removed, so enumeration finds only the new one
            // there.
            ToupcamCameraCmd.Devices.RemoveAll(i => i.PortNum == port);
            ToupcamCameraCmd.Devices.Add(new ToupcamCameraCmd.SimulatedCamera(port, sn, "IUC1700KMACL", 1024, 256));
            var info = new ToupcamCameraLinkEnumerate().GetCameras().Single(i => i.SensorSN == sn);
            return Open(info, 256, bandStart, bandNumber, i => new ToupcamCameraLinkCamera(i));
        }

        /// <summary>设曝光、增益与波段区域（偏移 16，64 个波段）并读回，采两帧，关闭</summary>
        static void SetParams_Grab_Close(Camera camera, int samples, EnumPixelFormat format, float firstWavelength)
        {
            Assert.Equal(EnumConnectionMethod.CameraLink, camera.Info.ConnectionMethod);
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new Gain { Value = 4 },
                new BandROI(new List<BandZone> { new BandZone(0, true, new Integer { Value = 16 }, new Integer { Value = 64 }) })));
            // Bands read back as the zone size of 64.
            Assert.Equal((2000f, 4f, 64u), (camera.GetExposureTime().Value, camera.GetGain().Value, camera.GetBands().Value));
            var zone = camera.GetBandROI().BandZones[0];
            Assert.Equal((true, 16, 64), (zone.Enable, zone.Offset.Value, zone.Size.Value));
            var wavelength = camera.GetWavelength();
            // The first wavelength comes from calibration row bandStart + 16. For example, Zenlano
            // with bandStart 100 gives 400 + 1.5 × 116 = 574.
            Assert.Equal((64, firstWavelength), (wavelength.Value.Length, wavelength.Value[0]));

            var frames = Grab(camera, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            // Each value takes two bytes, so Toupcam frames are 1024 × 64 × 2 = 131072 bytes.
            Assert.All(frames, f => Assert.Equal((samples, 64, samples * 64 * 2, format), (f.Samples, f.Bands, f.Values.Length, f.PixelFormat)));
            Assert.True(frames[1].FrameId > frames[0].FrameId);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void Toupcam_Enumerate_Open_SetParams_Grab_Stop_Close() => SetParams_Grab_Close(OpenToupcam(64, 128), 1024, EnumPixelFormat.Mono12, 400 + 1.5f * 80);

        [Fact]
        public void Toupcam_AValueOutOfTheCamerasRange_IsRefused()
        {
            var camera = OpenToupcam();
            // Refused values leave the settings as they were after opening: 10000 and Mono12.
            Assert.False(camera.SetExposureTime(2000000));
            Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono14));
            Assert.Equal((10000f, EnumPixelFormat.Mono12), (camera.GetExposureTime().Value, camera.GetPixelFormat().Value));
        }

        [Fact]
        public void Zenlano_Enumerate_Open_SetParams_Grab_Stop_Close() => SetParams_Grab_Close(OpenZenlano(100, 200), 640, EnumPixelFormat.Mono14, 400 + 1.5f * 116);

        [Fact]
        public void Zenlano_AValueOutOfTheCamerasRange_IsRefused()
        {
            // 从第 0 行起的标定窗口（200 行）也打开，与波长数一致
            var camera = OpenZenlano(0, 200);
            Assert.Equal((200u, 200), (camera.GetBands().Value, camera.GetWavelength().Value.Length));
            // The frame rate is set first because the exposure limit follows from it. At 100
            // frames per second, one frame lasts 1,000,000 / 100 = 10000 µs.
            Assert.True(camera.SetAcquisitionFrameRate(100));
            // 100 帧/秒时曝光最长 10000 µs
            Assert.False(camera.SetExposureTime(20000));
            Assert.False(camera.SetGain(17));
            Assert.False(camera.SetBandROI(new BandZone(0, true, new Integer { Value = 500 }, new Integer { Value = 64 })));
            // Exposure and gain still hold 1000 and 1 after the refused calls, and Max reports the
            // 10000 µs limit.
            Assert.Equal((1000f, 10000f, 1f, 200u), (camera.GetExposureTime().Value, camera.GetExposureTime().Max, camera.GetGain().Value, camera.GetBands().Value));
        }

        [Fact]
        public void ZenlanoCameraLinkExtern_OnItsOwn_GrabsFramesOfTheSetSizeAndDepth()
        {
            // The grabber loads the .ccf file from the test output directory; using var disposes
            // it at the end.
            var resource = ZenlanoCameraLinkExtern.GetAvailableAcquisitionResources().First(i => i.ResourceName.Contains("CameraLink Full Mono"));
            using var grabber = new ZenlanoCameraLinkExtern(resource, Path.Combine(AppContext.BaseDirectory, "640x512_14bit.ccf"));
            grabber.SetWidth(320);
            grabber.SetHeight(100);
            grabber.SetBitDepth(8);
            // 8 位 × 2 抽头：采集卡上的 Camera Link 配置已换成 Base
            var acquisition = (SapAcquisition)typeof(ZenlanoCameraLinkExtern)
                .GetField("acquisition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(grabber);
            // The acquisition object is taken from the private field named acquisition by
            // reflection, so renaming that field breaks this test.
            Assert.True(acquisition.GetParameter(SapAcquisition.Prm.CAMERA_LINK_CONFIGURATION, out int configuration));
            Assert.Equal(SapAcquisition.Val.CAMERA_LINK_CONFIGURATION_BASE, (SapAcquisition.Val)configuration);
            var frames = new List<FrameReceivedEventArgs>();
            // Frames arrive through an event, so each add is locked.
            grabber.FrameReceived += (s, e) => { lock (frames) frames.Add(e); };
            grabber.StartGrab();
            // Waits at most 5 seconds; with too few frames, the count assert below fails instead
            // of the test hanging.
            System.Threading.SpinWait.SpinUntil(() => frames.Count >= 2, 5000);
            grabber.StopGrab();

            Assert.True(frames.Count >= 2);
            // At 8 bits each value takes one byte: 320 × 100 = 32000.
            Assert.All(frames, f => Assert.Equal((320, 100, 8, 320 * 100), (f.Width, f.Height, f.BitDepth, f.Data.Length)));
            Assert.Throws<InvalidOperationException>(() => grabber.SetHeight(513));
        }
    }
}
