/*
 * Tests TorrefenCamera against simulated GigE devices from TorrefenCameraSdk. Attach creates a
 * device with a random serial and can write factory camera-info and wavelength structs into its
 * user memory. It then registers the device and finds it through TorrefenEnumerate. Open creates
 * and opens a camera and records it for Dispose. Factory data in user memory decides what
 * enumeration reports and the default band count. The tests check refused values, band ROI, pixel
 * values, user-memory round trips, software trigger and a slow subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cameras;
using Cameras.Parms;
using Cameras.Structs;
using Cameras.Torrefen;
using Cameras.Torrefen.Expands;
using Singlechips;
using Singlechips.Cmd;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// TorrefenCamera（Torrefen 红外相机），经 TorrefenCameraSdk 替身的模拟 GigE 相机（每个测试接上自己的设备）
    /// </summary>
    public class CamerasTorrefenTests : IDisposable
    {
        readonly List<TorrefenCamera> cameras = new List<TorrefenCamera>();

        /// <summary>
        /// Closes only cameras still open, since some tests close their own.
        /// </summary>
        public void Dispose() => cameras.ForEach(i => { if (i.IsOpen) i.CloseCamera(); });

        /// <summary>
        /// Strings become fixed 32-byte fields through CmdHelper.String2Bytes. Manufacturer and
        /// Reserved are zero-filled arrays of their fixed sizes.
        /// </summary>
        static StructCameraInfo FactoryInfo() => new StructCameraInfo
        {
            Flag1 = 0xAA, Flag2 = 0x5A, DeviceCode = 7001, Properties = EnumProperties.EnableMotor | EnumProperties.IsPrototype,
            ModelName = CmdHelper.String2Bytes("IR-640", 32), SerialNumber = CmdHelper.String2Bytes("V2024001", 32),
            Manufacturer = new byte[32], Reserved = new byte[88],
        };

        /// <summary>
        /// The band window starts at sensor row 20 and spans 400 of the 512 rows; enumeration
        /// reports these as BandStart and BandNumber.
        /// </summary>
        static StructCameraWaveLength FactoryWaveLength() => new StructCameraWaveLength
        {
            Coefficients = new[] { 900f, 1.5f, 0, 0, 0 }, Binning = 1, Bands = 512, BandStart = 20, BandNumber = 400, PixelSize = 1,
            Reserved = new byte[70],
        };

        /// <summary>接上一台新相机（可带出厂数据），经枚举找到它</summary>
        TorrefenCameraInfo Attach(bool factoryData)
        {
            var device = new TorrefenCameraSdk.SimulatedDevice("T" + Guid.NewGuid().ToString("N").Substring(0, 7));
            if (factoryData)
            {
                // Camera info goes at user-memory offset 0 and wavelength data at offset 200. Both
                // are written before the device is registered, so enumeration reads them.
                FactoryInfo().ToBytes().CopyTo(device.UserMemory, 0);
                FactoryWaveLength().ToBytes().CopyTo(device.UserMemory, 200);
            }
            TorrefenCameraSdk.Devices.Add(device);
            return (TorrefenCameraInfo)new TorrefenEnumerate().GetCameras().Single(i => i.SensorSN == device.SerialNumber);
        }

        TorrefenCamera Open(TorrefenCameraInfo info)
        {
            var camera = new TorrefenCamera(info);
            cameras.Add(camera);
            camera.OpenCamera();
            return camera;
        }

        [Fact]
        public void Enumerate_Open_SetParams_BandROI_Grab_Close()
        {
            var info = Attach(factoryData: true);
            Assert.Equal((EnumConnectionMethod.GigE, EnumSensorType.CamV), (info.ConnectionMethod, info.SensorType));
            Assert.Equal((7001, "IR-640", "V2024001"), (info.DeviceCode, info.ModelName, info.SerialNumber));
            Assert.Equal((20, 400, 1.5f), (info.BandStart, info.BandNumber, info.Coefficients[1]));
            Assert.True(info.EnableMotor && info.IsPrototype && !info.EnableMcuShutter);

            var camera = Open(info);
            // Bands default to the factory BandNumber of 400.
            Assert.Equal(400u, camera.GetBands().Value);
            Assert.True(camera.SetParams(new ExposureTime { Value = 2000 }, new Gain { Value = 2 }, new AcquisitionFrameRate { Value = 100 },
                new PixelFormat { Value = EnumPixelFormat.Mono16 }, new TriggerMode { Value = EnumTriggerMode.Off }));
            Assert.Equal((2000f, 2f, 100f), (camera.GetExposureTime().Value, camera.GetGain().Value, camera.GetAcquisitionFrameRate().Value));
            Assert.Equal((EnumPixelFormat.Mono16, EnumTriggerMode.Off), (camera.GetPixelFormat().Value, camera.GetTriggerMode().Value));
            // 超出范围的值被相机拒绝，原值不变
            Assert.False(camera.SetGain(9) || camera.SetExposureTime(5) || camera.SetAcquisitionFrameRate(500));
            Assert.Equal((2000f, 2f), (camera.GetExposureTime().Value, camera.GetGain().Value));

            // 波段 ROI 相对出厂的视频带起始（20）
            Assert.True(camera.SetBandROI(new BandZone(0, true, new Integer { Value = 10 }, new Integer { Value = 100 })));
            // The ROI offset of 10 is added to BandStart 20, so output row 0 is sensor row 30.
            var zone = camera.GetBandROI().BandZones[0];
            Assert.Equal((true, 10, 100), (zone.Enable, zone.Offset.Value, zone.Size.Value));

            var frames = CamerasBaslerTests.Grab(camera, 2);
            camera.CloseCamera();

            Assert.True(frames.Count >= 2);
            // Mono16 gives 640 × 100 × 2 = 128000 bytes. The first value is read little-endian
            // from two bytes: column 0, row 30, gain 2 + 1 = 3 and 2000 µs = 2 ms give 30 × 3 × 2
            // = 180.
            Assert.All(frames, f => Assert.Equal((640, 100, 640 * 100 * 2), (f.Samples, f.Bands, f.Values.Length)));
            Assert.True(frames[1].FrameId > frames[0].FrameId);
            // 第 0 行是传感器第 30 行：像素值 = (列 + 行) × (增益 + 1) × 积分时间(ms)
            Assert.Equal(30 * 3 * 2, frames[0].Values[0] | frames[0].Values[1] << 8);
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void UserMemory_WriteThenRead_GivesTheSameStructs_AndEnumerateReadsThem()
        {
            var camera = Open(Attach(factoryData: false));
            // The structs are written through the camera onto a device attached blank.
            Assert.True(camera.WriteMemoryByCameraInfo(FactoryInfo()) && camera.WriteMemoryByWaveLength(FactoryWaveLength()));
            Assert.Equal(FactoryInfo().ToBytes(), camera.ReadMemoryByCameraInfo().ToBytes());
            Assert.Equal(FactoryWaveLength().ToBytes(), camera.ReadMemoryByWaveLength().ToBytes());
            camera.CloseCamera();

            // Enumeration runs only after CloseCamera, since the user memory of an open camera
            // cannot be read (see the last test).
            var info = (TorrefenCameraInfo)new TorrefenEnumerate().GetCameras().Single(i => i.SensorSN == camera.Info.SensorSN);
            Assert.Equal(("IR-640", 400), (info.ModelName, info.BandNumber));
        }

        [Fact]
        public void SoftwareTrigger_InTriggerMode_GivesOneFrame()
        {
            var camera = Open(Attach(factoryData: false));
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Software));
            Assert.Equal(EnumTriggerMode.Software, camera.GetTriggerMode().Value);
            // The trigger fires between two 200 ms pauses during the grab, and exactly one frame
            // must result.
            var frames = CamerasBaslerTests.Grab(camera, 1, () =>
            {
                Thread.Sleep(200);
                Assert.True(camera.SoftwareTrigger());
                Thread.Sleep(200);
            });
            Assert.Single(frames);
        }

        [Fact]
        public void SlowSubscriber_GetsEveryFrame_WhenTheCameraRunsMoreThanTheRingAhead()
        {
            var camera = Open(Attach(factoryData: false));
            // An 8-band ROI keeps each of the 200 frames small.
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Software) && camera.SetBandROI(new BandZone(0, true, new Integer { Value = 0 }, new Integer { Value = 8 })));
            var gate = new ManualResetEventSlim();
            // This handler makes every frame wait on the gate until all triggers are sent, so
            // frames pile up beyond the 128-frame cache.
            camera.GrabedData += _ => gate.Wait();
            var frames = CamerasBaslerTests.Grab(camera, 200, () =>
            {
                // 订阅者还在处理第一帧时相机再出 199 帧（缓存 128 帧）
                for (int i = 0; i < 200; i++) camera.SoftwareTrigger();
                Thread.Sleep(1000);
                gate.Set();
            });
            // Exactly 200 frames must arrive: none lost.
            Assert.Equal(200, frames.Count);
        }

        [Fact]
        public void Enumerate_WithoutFactoryFlags_OrWhileOpen_ListsTheCameraWithoutFactoryData()
        {
            var blank = Attach(factoryData: false);
            // A blank device enumerates with DeviceCode 0 and a null model name and coefficients,
            // yet still reports GigE.
            Assert.True(blank.DeviceCode == 0 && blank.ModelName == null && blank.Coefficients == null);
            Assert.Equal(EnumConnectionMethod.GigE, blank.ConnectionMethod);
            // Without factory data the camera reports 512 bands.
            Assert.Equal(512u, Open(blank).GetBands().Value);

            // 已被打开的相机无法再读用户存储区
            var open = Open(Attach(factoryData: true));
            var again = (TorrefenCameraInfo)new TorrefenEnumerate().GetCameras().Single(i => i.SensorSN == open.Info.SensorSN);
            // Enumerating a camera that is open gives no factory data, so the model name is null.
            Assert.Null(again.ModelName);
        }
    }
}
