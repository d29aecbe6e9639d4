/*
 * Tests drive the PanTiltManager singleton against a PanTiltHead stub, over UDP on loopback or
 * over a pseudo-terminal serial port. They cover loading and saving settings, moving and reading
 * angles and speeds, presets, raw commands, wait timeouts and failed connects. Each test first
 * calls Start or ConnectUdp, which give the manager an in-memory config holding one head and
 * select it. Dispose closes the manager after each test, so the next test in the collection starts
 * disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PanTilt.Cmds;
using PanTilt.Core;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using Stubs.Devices;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// 云台管理器经 UDP（127.0.0.1）与串口（伪终端）驱动云台替身。PanTiltManager.Instance 是单例，放在同一个集合里串行执行
    /// </summary>
    [Collection("PanTiltManager")]
    public class PanTiltTests : IDisposable
    {
        /// <summary>
        /// Every test shares this one instance, so its state and event subscriptions carry over
        /// from test to test unless a test undoes them.
        /// </summary>
        readonly PanTiltManager m = PanTiltManager.Instance;

        // 串口应答靠线程池里的 DataReceived 送达，而发送循环本身占着一个线程池线程（Thread.Sleep 轮询）；
        // 双核机器上线程池只有 2 个起步线程，补线程要约 500 ms，正好超过命令的 500 ms 应答时限
        static PanTiltTests() => ThreadPool.SetMinThreads(32, 32);

        /// <summary>以内存中的配置（一台云台）初始化管理器并选中它</summary>
        void Start(byte address = 1, string portName = "")
        {
            // The config holds a single head at index 0. UDP tests leave portName empty, and the
            // serial test passes the stub's pseudo-terminal name.
            AppConfigInfo config = new AppConfigInfo();
            config.PanTiltBaseInfos.Add(new PanTiltBaseInfo { Add = address, PortName = portName });
            // Passes a no-op callback and a provider that returns this config in place of the
            // settings file that Config_LoadsTheFile uses.
            m.Init(null, c => { }, () => config);
            m.RefreshPanTilt(0);
        }

        async Task<PanTiltHead> ConnectUdp(byte address = 1)
        {
            // The stub is built before the manager connects, so its port is already open. It takes
            // the same address as the config, so the manager's commands reach it.
            PanTiltHead head = new PanTiltHead(false, address);
            Start(address);
            Assert.True(await m.ConnectUdp("127.0.0.1", head.Port));
            return head;
        }

        /// <summary>
        /// xUnit runs Dispose after each test, which leaves the singleton closed for the next test.
        /// </summary>
        public void Dispose() => m.Close();

        [Fact]
        public void Config_LoadsTheFile_ChoosesAHead_AndSavesSpeedAndPresets()
        {
            // The settings file holds two heads, and only the second has a port name. The finally
            // block deletes it so it cannot affect other tests.
            File.WriteAllText("PanTiltSettings.json", @"{""PanTiltList"":[{""Address"":1},{""Address"":3,""PortName"":""/dev/ttyUSB1""}]}");
            try
            {
                // With all three arguments null, Init reads the file written above.
                m.Init(null, null, null);
                // Index 1 is the second entry (address 3), and index 2 is past the end of the
                // two-entry list, so it returns null.
                Assert.Equal("/dev/ttyUSB1", m.GetPanTilt(1).PortName);
                Assert.Null(m.GetPanTilt(2));

                // Selecting index 1 makes its address, 3, the current one.
                m.RefreshPanTilt(1);
                Assert.Equal(3, CommonParamConstant.Add);
                // Vertical speed becomes half the horizontal: 10 gives 5.
                m.SetSpeed(10);
                Assert.Equal(5, m.CurrentPanTiltInfo.VSpeedInfo.Speed);
                m.SetSpeed(36);                  // 水平速度超出垂直范围：垂直取一半，最多 14
                Assert.Throws<Exception>(() => m.SetSpeed(40));
                // The presets are added out of order, and the saved list comes back sorted as 4,
                // 9.
                m.AddPreset(9);
                m.AddPreset(4);

                // Reloading from disk proves that SetSpeed and AddPreset wrote their values to the
                // file.
                m.LoadConfig();
                PanTiltBaseInfo saved = m.GetPanTilt(1);
                Assert.Equal(36, saved.HSpeedInfo.Speed);
                Assert.Equal(14, saved.VSpeedInfo.Speed);
                Assert.Equal(new byte[] { 4, 9 }, saved.PresetPositionList);
            }
            finally
            {
                File.Delete("PanTiltSettings.json");
            }
        }

        [Fact]
        public async Task Udp_ConnectMoveStopAndClose_RaiseTheEvents()
        {
            // Concurrent queues are used because the events may be raised on threads other than
            // the test's.
            ConcurrentQueue<(string, bool)> changes = new ConcurrentQueue<(string, bool)>();
            ConcurrentQueue<bool> status = new ConcurrentQueue<bool>();
            ConnectChangeEvent onChange = (name, connected) => changes.Enqueue((name, connected));
            EventHandler<bool> onStatus = (s, open) => status.Enqueue(open);
            m.ConnectChange += onChange;
            m.StatusChanged += onStatus;
            try
            {
                using PanTiltHead head = await ConnectUdp();
                // Connecting raises exactly one change, named host:port and marked connected.
                Assert.Equal(new[] { ("127.0.0.1:" + head.Port, true) }, changes);

                Assert.True(await m.MoveInDirection(EnumDirection.Right));     // 配置里的水平速度 9°/s
                Assert.True(await m.Stop());
                // The stub moves while the command runs, so after Stop the angle is past 0.
                double h1 = (await m.ReadHAngle()).Value;
                Assert.True(h1 > 0);
                Assert.Equal(9, (await m.ReadHSpeed()).Value, 2);
                Assert.Equal(h1, (await m.ReadHAngle()).Value, 2);            // 已停

                // Moving down-left at 6 and 3 °/s lowers both angles, and the horizontal speed
                // reads back as 6.
                Assert.True(await m.MoveInDirection(new MoveWithSpeed { Direction = EnumDirection.DownLeft, H_Speed = 6, V_Speed = 3 }));
                Assert.True(await m.Stop());
                Assert.True((await m.ReadHAngle()).Value < h1);
                Assert.True((await m.ReadVAngle()).Value < 0);
                Assert.Equal(6, (await m.ReadHSpeed()).Value, 2);

                m.Close();
                Assert.False(m.IsConnected);
                // Close reports the same name as disconnected, and it is the last event in the
                // queue.
                Assert.Equal(("127.0.0.1:" + head.Port, false), changes.ToArray()[^1]);
                Assert.Contains(true, status);
                Assert.False(status.ToArray()[^1]);
            }
            finally
            {
                // Unsubscribing in finally keeps the singleton from calling these handlers in
                // later tests.
                m.ConnectChange -= onChange;
                m.StatusChanged -= onStatus;
            }
        }

        [Fact]
        public async Task Udp_MoveToAngle_ReachesTheAngle_AndRefusesOneOutOfRange()
        {
            using PanTiltHead head = await ConnectUdp();
            // The arguments are axis, target angle and speed. Both moves return true.
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Horizontal, 12.5, 30));
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Vertical, -7.25, 15));
            await Task.Delay(200);
            Assert.Equal(12.5, (await m.ReadHAngle()).Value, 2);
            Assert.Equal(-7.25, (await m.ReadVAngle()).Value, 2);
            Assert.Equal(4.8, (await m.ReadVSpeed()).Value, 2);

            // The manager refuses a horizontal target of 400°, a vertical target of -70°, and
            // vertical speed 20. Each call returns false, and the vertical angle stays at -7.25.
            Assert.False(await m.MoveToAngle(EnumBaseAngleType.Horizontal, 400, 30));
            Assert.False(await m.MoveToAngle(EnumBaseAngleType.Vertical, -70, 15));
            Assert.False(await m.MoveToAngle(EnumBaseAngleType.Vertical, 10, 20));
            Assert.Equal(-7.25, (await m.ReadVAngle()).Value, 2);
        }

        [Fact]
        public async Task Udp_PositionReset_WaitsForTheAngleFeedbackOfAHeadAtAddress2_EachTime()
        {
            using PanTiltHead head = await ConnectUdp(2);
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Horizontal, 2, 30));
            CommonParamConstant speeds = new CommonParamConstant();
            speeds.SetHSpeed(1.2);               // 回零的水平速度：从 2° 回零要 1.7 s
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                Assert.True(await m.PositionReset());
                // A bound of 10 s separates a reset that waits for angle feedback from one that
                // runs to the 20 s fallback named in the message.
                Assert.True(sw.Elapsed.TotalSeconds < 10, "reset waited for its 20 s fallback: " + sw.Elapsed);
                Assert.Equal(0, (await m.ReadHAngle()).Value, 2);

                // 第二次回零不得取上一次留下的“水平 0°”反馈
                Assert.True(await m.MoveToAngle(EnumBaseAngleType.Horizontal, 1.5, 30));
                // Lets the head settle at 1.5° before the second reset, so that reset must wait
                // for new feedback.
                await Task.Delay(300);
                Assert.True(await m.PositionReset());
                Assert.Equal(0, (await m.ReadHAngle()).Value, 2);
            }
            finally
            {
                // Restores 9 °/s, the horizontal speed the other tests expect, even if an
                // assertion fails.
                speeds.SetHSpeed(9);
            }
        }

        [Fact]
        public async Task Udp_PresetSetCallRemove_MovesAtThePresetSpeed()
        {
            using PanTiltHead head = await ConnectUdp();
            // Preset 5 is stored at the current vertical angle, 0°.
            Assert.True(await m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetSetting, PositionNum = 5 }));
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Vertical, -12, 15));
            await Task.Delay(500);
            Assert.True(await m.SetPresetSpeed(5, 15));
            Assert.True(await m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetCalling, PositionNum = 5 }));
            await Task.Delay(700);               // 15°/s 走 12° 要 0.8 s
            // Calling the preset brings the head from -12° back to 0.
            Assert.Equal(0, (await m.ReadVAngle()).Value, 2);

            // After removal the call still returns true but the head does not move, so it stays at
            // -3°.
            Assert.True(await m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetRemove, PositionNum = 5 }));
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Vertical, -3, 15));
            Assert.True(await m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetCalling, PositionNum = 5 }));
            Assert.Equal(-3, (await m.ReadVAngle()).Value, 2);
        }

        [Fact]
        public async Task Udp_CallerSendsTheCommandsTheManagerDoesNotOffer_AndReboots()
        {
            using PanTiltHead head = await ConnectUdp();
            // Sets the stub's readings directly, then reads them back through raw commands that
            // the manager has no method for.
            head.Temperature = 31;
            head.Voltage = 12;
            Assert.Equal(31, (await m.SendCmdThreadSafe(new ReadTemperature())).Value);
            Assert.Equal(12, (await m.SendCmdThreadSafe(new ReadVoltage())).Value);
            Assert.True((await m.SendCmdThreadSafe(new SendPowerOperation(EnumPowerOperate.Open, EnumPowerPosition.PowerNum1))).Value);
            Assert.True((await m.SendCmdThreadSafe(new SendPresetStayTime(new PresetConfigInfo { PositionNum = 2, StayTime = 10 }))).Value);
            Assert.True((await m.SendCmdThreadSafe(new SendPresetPositionStatusReturnSet(EnumPresetPositionStatusReturnSet.P_E_on))).Value);

            // Preset 6 carries its own horizontal angle of 2°, and calling it moves the head
            // there.
            PresetConfigInfo preset6 = new PresetConfigInfo { PositionNum = 6 };
            preset6.AngleInfo.Angle = 2;
            Assert.True((await m.SendCmdThreadSafe(new SendPresetOperationWithAngle(preset6))).Value);
            Assert.True(await m.Preset(new PresetOperation { PresetOperationType = EnumPresetOperationType.PresetCalling, PositionNum = 6 }));
            Assert.Equal(2, (await m.ReadHAngle()).Value, 2);

            MoveInMode mode = new MoveInMode { DirectionType = EnumAngleDirectionType.Horizontal };
            mode.AngleInfoItem.Angle = 4;
            Assert.True((await m.SendCmdThreadSafe(new SendMoveInMode(mode))).Value);
            Assert.Equal(4, (await m.ReadHAngle()).Value, 2);

            // Starting a scan between presets 5 and 6 makes the work state report scanning with
            // those two numbers.
            Assert.True((await m.SendCmdThreadSafe(new SendPresetMoveControl(new PresetMoveControlInfo { PresetMoveControlTypeItem = EnumPresetMoveControlType.Start, PP_Num1 = 5, PP_Num2 = 6 }))).Value);
            WorkState state = (await m.SendCmdThreadSafe(new ReadWorkState())).Value;
            Assert.Equal((EnumWorkMode.预置位扫描中, (byte)5, (byte)6), (state.WorkMode, state.Num1, state.Num2));

            // After a reboot, the stub reports self-check as its work mode.
            Assert.True(await m.Reboot());
            Assert.Equal(EnumWorkMode.云台自检中, (await m.SendCmdThreadSafe(new ReadWorkState())).Value.WorkMode);
        }

        [Fact]
        public async Task Udp_ACallerWhoseWaitTimesOut_DoesNotLetTheNextOneInDuringACommand()
        {
            using PanTiltHead head = await ConnectUdp();
            Task<Result<double>> unanswered = m.SendCmdThreadSafe(new ReadHAngle(9));   // 地址 9 无应答：占用约 0.9 s
            await Task.Delay(50);
            // A 100 ms wait ends while the unanswered command still holds the channel, so this
            // caller fails.
            Task<Result<double>> impatient = m.SendCmdThreadSafe(new ReadHAngle(), 100);
            await Task.Delay(50);
            // This caller must still queue behind the unanswered command. The impatient caller's
            // timeout must not let it in early, and it succeeds once the line is free.
            Task<Result<double>> queued = m.SendCmdThreadSafe(new ReadHAngle());
            Assert.False((await impatient).Success);
            Assert.True((await queued).Success);
            Assert.False((await unanswered).Success);
        }

        /// <summary>
        /// Overrides Initialize so the test below can see whether Instance calls it.
        /// </summary>
        public class InitializedSingleton : ManagedSingleton<InitializedSingleton>
        {
            public bool Initialized;
            protected override void Initialize() => Initialized = true;
        }

        [Fact]
        public void ManagedSingleton_RunsTheSubclassInitialize() => Assert.True(InitializedSingleton.Instance.Initialized);

        [Fact]
        public async Task Serial_ConnectMoveReadAndClose()
        {
            using PanTiltHead head = new PanTiltHead(true);
            Start(1, head.PortName);
            // 70000 is above the largest port number, 65535.
            Assert.False(await m.ConnectUdp("127.0.0.1", 70000));   // UDP 端口号写错，打开失败后改走串口
            Assert.True(await m.Connect());
            Assert.True(await m.MoveToAngle(EnumBaseAngleType.Horizontal, 3, 30));
            Assert.Equal(3, (await m.ReadHAngle()).Value, 2);
            m.Close();
            // After Close the serial port reports closed.
            Assert.False(m.IsOpen);
        }

        [Fact]
        public async Task ConnectUdp_WhereNoDeviceAnswers_ReturnsFalse()
        {
            // Binds port 0 so the system picks a free loopback port, then releases it on dispose,
            // leaving nothing to answer on that port.
            int port;
            using (UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            Start();
            // No device replies, so the connect fails and the manager stays disconnected.
            Assert.False(await m.ConnectUdp("127.0.0.1", port));
            Assert.False(m.IsConnected);
        }
    }
}
