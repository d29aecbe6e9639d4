/*
 * Tests GarlalinCamera over GigE against SimulatedGigEDevice instances. Open attaches a new device
 * with a random serial and keeps it in the device field for later disconnects and address checks.
 * It then finds the device through GarlalinEnumerate and opens it, and Dispose closes whatever is
 * still open. Frame callbacks run off the test thread, so handlers lock the frame list and
 * WaitFrames polls and copies it under the same lock. Tests cover parameter round trips with
 * binning and ROI, subnet readdressing, software trigger, connection loss, a slow subscriber and
 * thread shutdown after a failed start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cameras;
using Cameras.Garlalin;
using Cameras.Garlalin.Entitys;
using Cameras.Parms;
using Cameras.Tools;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// Garlalin 网口相机 GarlalinCamera，经 INS SDK 替身的模拟设备（每个测试接上一台自己的设备）
    /// </summary>
    public class CamerasGarlalinTests : IDisposable
    {
        readonly List<GarlalinCamera> cameras = new List<GarlalinCamera>();
        /// <summary>
        /// The device most recently attached by Open. Tests use it to disconnect the camera or to
        /// read the address it was given.
        /// </summary>
        SimulatedGigEDevice device;

        /// <summary>
        /// Only open cameras are closed, since some tests close or disconnect theirs.
        /// </summary>
        public void Dispose() => cameras.Where(i => i.IsOpen).ToList().ForEach(i => i.CloseCamera());

        /// <summary>接上一台新设备，经枚举找到它并打开</summary>
        GarlalinCamera Open(string ip = "127.0.0.20")
        {
            string sn = "R" + Guid.NewGuid().ToString("N").Substring(0, 7);
            SimulatedGigEDevice.Devices.Add(device = new SimulatedGigEDevice(sn, ip));
            var camera = new GarlalinCamera(new GarlalinEnumerate().GetCameras().Single(i => i.SensorSN == sn));
            cameras.Add(camera);
            camera.OpenCamera();
            return camera;
        }

        static List<GrabData> WaitFrames(List<GrabData> frames, int count)
        {
            // Polls for up to 5 seconds. It returns a copy taken under the lock, so frames
            // arriving later cannot change what the test checks.
            SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= count; }, 5000);
            lock (frames) return frames.ToList();
        }

        [Fact]
        public void Enumerate_Open_SetParams_Grab_Close()
        {
            // Uses the device with serial R0000001, which enumeration already lists, instead of
            // attaching one.
            var info = new GarlalinEnumerate().GetCameras().OfType<GarlalinCameraInfo>().First(i => i.SensorSN == "R0000001");
            Assert.Equal((EnumConnectionMethod.GigE, EnumSensorType.CamR), (info.ConnectionMethod, info.SensorType));
            var camera = new GarlalinCamera(info);
            cameras.Add(camera);
            var events = new List<string>();
            camera.GrabStopped += () => events.Add("stopped");
            camera.CameraClosed += () => events.Add("closed");
            camera.OpenCamera();

            // 2×2 合并，两个多线阵 ROI 区域（偏移 0 与 10 行），每个 4 行 / 2
            var zones = new List<BandZone> { new BandZone(0, true, new Integer { Value = 0 }, new Integer()), new BandZone(1, true, new Integer { Value = 10 }, new Integer()) };
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new PixelFormat { Value = EnumPixelFormat.Mono8 },
                new SampleBinning { Value = EnumBinning.Binning2 }, new BandBinning { Value = EnumBinning.Binning2 }, new BandROI(zones)));
            // Binning by 2 halves the samples to 320 and each zone's 4 rows to 2, so two zones
            // give 4 bands.
            Assert.Equal((EnumBinning.Binning2, EnumBinning.Binning2, 320u, 4u), (camera.GetSampleBinning().Value, camera.GetBandBinning().Value, camera.GetSamples().Value, camera.GetBands().Value));
            var zone = camera.GetBandROI().BandZones[1];
            Assert.Equal((true, 10), (zone.Enable, zone.Offset.Value));
            Assert.Equal((2000f, EnumPixelFormat.Mono8), (camera.GetExposureTime().Value, camera.GetPixelFormat().Value));

            var frames = new List<GrabData>();
            camera.GrabedData += d => { lock (frames) frames.Add(d); };
            camera.StartGrab();
            frames = WaitFrames(frames, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            // Mono8 uses one byte per value: 320 × 4 = 1280. With 2000 µs = 2 ms, Values[1] is
            // sensor column 2 of row 0, giving (2 + 0) × 2 = 4. Values[640] is sensor row 20,
            // giving 20 × 2 = 40.
            Assert.All(frames, f => Assert.Equal((320, 4, 320 * 4), (f.Samples, f.Bands, f.Values.Length)));
            Assert.True(frames[1].FrameId > frames[0].FrameId);
            // 替身的像素值 = (传感器列 + 传感器行) × 曝光毫秒：第 0 行第 1 列 = 列 2；第 2 行 = 第二个区域的起始行 20
            Assert.Equal((4, 40), (frames[0].Values[1], frames[0].Values[2 * 320]));
            // 关闭时先停止采集
            Assert.Equal(new[] { "stopped", "closed" }, events);
            Assert.False(camera.IsGrab || camera.IsOpen);
        }

        [Fact]
        public void Open_ACameraInAnotherSubnet_GivesItAnAddressInTheHostsSubnet()
        {
            var camera = Open("127.0.9.20");
            Assert.True(camera.IsOpen);
            // The host number 20 is kept and moved into the host's 127.0.0 network. SetGain
            // succeeding afterwards shows the camera answers at the new address.
            Assert.Equal("127.0.0.20", device.IpAddress);
            Assert.True(camera.SetGain(8));
            Assert.Equal(8f, camera.GetGain().Value);
        }

        [Fact]
        public void IPHandler_SameSubnet_OrANewAddressInTheHostsSubnet()
        {
            var ips = new IPHandler();
            Assert.True(ips.IsInSameSubnet("192.168.1.10", "255.255.255.0", "192.168.1.64", out var same));
            Assert.Equal("192.168.1.64", same);
            // 保留相机的主机号；避开本机地址、网络地址与广播地址
            var cases = new[] { ("10.0.0.64", "192.168.1.64"), ("10.0.0.10", "192.168.1.11"), ("10.0.0.255", "192.168.1.1") };
            // Worked cases: 64 is kept; 10 is the host's own address, so 11 is used; 255 is the
            // broadcast address, so 1 is used.
            foreach (var (ip, expected) in cases)
            {
                Assert.False(ips.IsInSameSubnet("192.168.1.10", "255.255.255.0", ip, out var newIp));
                Assert.Equal(expected, newIp);
            }
        }

        [Fact]
        public void SoftwareTrigger_GivesOneFrame_AndALostConnection_RaisesConnectionLost()
        {
            var camera = Open();
            // A software trigger is refused until the trigger mode is Software.
            Assert.False(camera.SoftwareTrigger());
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Software));
            Assert.Equal(EnumTriggerMode.Software, camera.GetTriggerMode().Value);
            var frames = new List<GrabData>();
            int lost = 0;
            camera.GrabedData += d => { lock (frames) frames.Add(d); };
            camera.ConnectionLost += () => lost++;
            camera.StartGrab();
            Thread.Sleep(200);
            Assert.True(camera.SoftwareTrigger());
            Assert.Single(WaitFrames(frames, 1));

            device.Disconnect();
            // ConnectionLost has fired once by the time Disconnect returns, and the device no
            // longer enumerates.
            Assert.Equal(1, lost);
            Assert.DoesNotContain(new GarlalinEnumerate().GetCameras(), i => i.SensorSN == device.SerialNumber);
        }

        [Fact]
        public void SlowSubscriber_GetsEveryFrameInOrder_WhenTheCameraRunsMoreThanTheRingAhead()
        {
            var camera = Open();
            // Binning by 4 on both axes keeps each of the 200 frames small.
            Assert.True(camera.SetParams(new TriggerMode { Value = EnumTriggerMode.Software }, new PixelFormat { Value = EnumPixelFormat.Mono8 },
                new SampleBinning { Value = EnumBinning.Binning4 }, new BandBinning { Value = EnumBinning.Binning4 }));
            var gate = new ManualResetEventSlim();
            var frames = new List<GrabData>();
            // Every callback waits on the gate, so the first frame holds up delivery while the
            // other 199 triggers are sent.
            camera.GrabedData += d => { gate.Wait(); lock (frames) frames.Add(d); };
            camera.StartGrab();
            // 订阅者还在处理第一帧时相机再出 199 帧（缓存 128 帧）
            for (int i = 0; i < 200; i++) camera.SoftwareTrigger();
            Thread.Sleep(1000);
            gate.Set();
            // Frame ids must run 1 to 200 in order: none are lost, although 200 exceeds the
            // 128-frame cache.
            Assert.Equal(Enumerable.Range(1, 200).Select(i => (ulong)i), WaitFrames(frames, 200).Select(f => f.FrameId));
        }

        [Fact]
        public void StartGrab_OnADisconnectedCamera_Throws_AndEndsItsThreads()
        {
            var camera = Open();
            device.Disconnect();
            // Each thread named CaptureThread or CallbackThread is read from its private field and
            // must end within 2 seconds after the failed start.
            Assert.ThrowsAny<Exception>(() => camera.StartGrab());
            foreach (var name in new[] { "CaptureThread", "CallbackThread" })
                Assert.True(((Thread)typeof(GarlalinCamera).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(camera)).Join(2000));
        }
    }
}
