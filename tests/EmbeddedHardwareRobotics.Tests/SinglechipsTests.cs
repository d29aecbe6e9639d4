/*
 * Drives the Singlechip serial client against a SinglechipDevice board stub over a pseudo-terminal
 * pair. Each command is checked through the state the board records or through the matching read
 * command. SinglechipRig builds the terminal, the board and the client, and xUnit creates a new
 * instance for each fact, so every test starts from a fresh board whose counters, such as
 * TableEnds, begin at zero. Tests must Open the client on pty.PortName before sending anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Singlechips;
using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using Stubs.Devices;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// Singlechip 经伪终端驱动单片机控制板替身；每个测试一对伪终端、一块板子
    /// </summary>
    public abstract class SinglechipRig : IDisposable
    {
        protected readonly PseudoTerminal pty = new PseudoTerminal();
        protected readonly SinglechipDevice board;
        protected readonly Singlechip chip = new Singlechip();

        protected SinglechipRig()
        {
            // 串口收发在线程池线程上阻塞等待应答，测试并行时先备足线程
            ThreadPool.SetMinThreads(32, 32);
            board = new SinglechipDevice(pty);
        }

        /// <summary>
        /// Closes the client first, so it stops using the port before the board and the terminal
        /// beneath both are disposed.
        /// </summary>
        public void Dispose()
        {
            chip.Close();
            board.Dispose();
            pty.Dispose();
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or timeoutMs passes, then evaluates it once
        /// more, so a condition met right at the deadline still counts as true; callers wrap the
        /// result in Assert.True.
        /// </summary>
        protected static async Task<bool> Until(Func<bool> done, int timeoutMs = 3000)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < timeoutMs)
                await Task.Delay(20);
            return done();
        }
    }

    /// <summary>
    /// Singlechip 按定时器走的工作（心跳、重启），与其余测试并行
    /// </summary>
    public class SinglechipsTimedTests : SinglechipRig
    {
        [Fact]
        public async Task Heartbeat_KeepsTheLineAlive_WithoutBreakingIntoAFastSectorTransfer()
        {
            Assert.True(await chip.Open(pty.PortName, heartbeat: true));

            // The manual heartbeat (false, 9) is answered NotSwitchable and the board records
            // index 9; it is the first of the two heartbeats counted below.
            var stop = await chip.SendHeartbeat(false, 9);
            Assert.True(stop.Success);
            Assert.Equal(EnumHeartbeatStatus.NotSwitchable, stop.Value);
            Assert.Equal(9u, board.HeartbeatIndex);

            // 2 秒未同步发送，定时器发出心跳（序号从 1 起、激活）
            Assert.True(await Until(() => board.Heartbeats == 2));
            Assert.Equal(1u, board.HeartbeatIndex);
            Assert.True(board.HeartbeatActive);
            await Task.Delay(300);

            // 快速收发扇区 2.5 秒，其间必有一次定时：心跳不得插入其中
            byte[] data = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray();
            var loop = Stopwatch.StartNew();
            // The loop keeps a request in flight almost without pause; because the heartbeat count
            // must still be 2 afterwards, a timer tick that falls inside these 2.5 seconds has to
            // hold off rather than send.
            while (loop.ElapsedMilliseconds < 2500)
            {
                Assert.True(await chip.SendSectorDataFast(3, data));
                Assert.Equal(data, (await chip.ReadSectorDataFast(3, 0, 4096)).Value);
            }
            Assert.Equal(2, board.Heartbeats);
        }

        [Fact]
        public async Task Power_Battery_RestartAtTheOpenedBaudRate_AndShutdown()
        {
            // Uses its own terminal and a board running at 57600 baud instead of the rig's, so the
            // client can only talk to it at that rate.
            using var line = new PseudoTerminal();
            using var slow = new SinglechipDevice(line, 57600);
            var power = new Singlechip();
            try
            {
                Assert.True(await power.Open(line.PortName, baudRate: 57600));
                Assert.True(await power.Open(line.PortName));              // 已连接：不动串口，也不改记下的波特率
                var battery = (await power.ReadBattery()).Value;
                Assert.Equal((EnumBatteryState.Normal, 87.5f, true), (battery.State, battery.ElectricityLevel, battery.DischargeLearningCompletion));
                Assert.True(await power.SendBattery(true));
                Assert.Equal(EnumBatteryState.Discharge, (await power.ReadBattery()).Value.State);
                Assert.True(await power.SendBattery(false));

                // SendRestart must leave the client connected and able to read again, which the
                // test name ties to the 57600 given to the first Open; the second Open, called
                // without a baud rate, must not have changed it.
                Assert.True(await power.SendRestart());
                Assert.True(power.IsConnected);
                Assert.Equal(EnumBatteryState.Normal, (await power.ReadBattery()).Value.State);

                Assert.True(await power.SendShutdown());
                // After shutdown the board no longer answers, so the read reports Success false
                // instead of throwing.
                Assert.False((await power.ReadBattery()).Success);
            }
            finally
            {
                // This client is not the rig's chip, so the rig's Dispose would not close it;
                // finally closes it even when an assert throws.
                power.Close();
            }
        }

    }

    public class SinglechipsTests : SinglechipRig
    {
        [Fact]
        public async Task OpenAndClose_ReadTheBoardInfo_AndRaiseConnectChange()
        {
            // Serialises a DeviceInfo with DeviceCode 7 through Parse and ToBytes into the board's
            // info area before Open, since Open is expected to read it into chip.Info.
            DeviceInfo.Parse(new DeviceInfo { DeviceCode = 7, InternalNumber = "", DisplayModel = "HS-MCU", SerialNumber = "SN001", SoftwareVersion = "", HardwareVersion = "" })
                .ToBytes().CopyTo(board.DeviceInfo, 0);
            var changes = new List<bool>();
            // Every event must name the rig's port; the states are collected for the order check
            // after Close.
            chip.ConnectChange += (name, connected) => { Assert.Equal(pty.PortName, name); changes.Add(connected); };

            Assert.True(await chip.Open(pty.PortName));
            Assert.True(chip.IsConnected);
            Assert.Equal("HS-MCU", chip.Info.DisplayModel);
            Assert.Equal("SN001", chip.Info.SerialNumber);
            Assert.Equal(7, chip.Info.DeviceCode);

            chip.Close();
            Assert.False(chip.IsConnected);
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public async Task DeviceInfo_WrittenAndReadBack_KeepsItsFlags_AndTheChipSN()
        {
            new byte[] { 0, 0, 0, 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F, 0x60, 0x71, 0x82 }.CopyTo(board.ChipId, 0);
            Assert.True(await chip.Open(pty.PortName));

            var info = new DeviceInfo
            {
                DeviceCode = 12,
                InternalNumber = "X-12",
                DisplayModel = "光谱仪",
                SerialNumber = "SN002",
                SoftwareVersion = "1.2.3",
                HardwareVersion = "B",
                IsPrototype = true,
                IsNeutral = false,
                EnableMcuShutter = true,
                EnableMotor = false,
                EnableWavelength = true,
            };
            int ends = board.TableEnds;
            Assert.True(await chip.SendDeviceInfo(DeviceInfo.Parse(info)));
            Assert.Equal(ends + 1, board.TableEnds);       // 板子收到了结束帧 FF
            var read = await chip.ReadDeviceInfo();
            Assert.True(read.Success);
            Assert.Equal(12, read.Value.DeviceCode);

            // Reopening makes Open read the info from the board again, so the checks on chip.Info
            // show what the board stored, not what was sent.
            chip.Close();
            Assert.True(await chip.Open(pty.PortName));
            Assert.Equal("光谱仪", chip.Info.DisplayModel);
            Assert.Equal("1.2.3", chip.Info.SoftwareVersion);
            Assert.True(chip.Info.IsPrototype);
            Assert.False(chip.Info.IsNeutral);
            Assert.True(chip.Info.EnableMcuShutter);
            Assert.False(chip.Info.EnableMotor);
            Assert.True(chip.Info.EnableWavelength);

            // The expected string is the nine nonzero ChipId bytes in hex, with 0x0A written as a
            // single A: A, 1B, 2C, 3D, 4E, 5F, 60, 71, 82; the three leading zero bytes do not
            // appear in it.
            Assert.Equal("A1B2C3D4E5F607182", (await chip.ReadChipSN()).Value);
        }

        [Fact]
        public async Task Measure_AcksThenReportsCompletion_StopFailsIt_AndTheButtonClicks()
        {
            var done = new List<EnumGrabCompleteStatus>();
            int clicks = 0;
            chip.MeasureComplete += status => { lock (done) done.Add(status); };
            chip.Click += () => clicks++;
            Assert.True(await chip.Open(pty.PortName));

            Assert.True(await chip.SendMeasure());
            Assert.True(await Until(() => done.Count == 1));
            Assert.Equal(EnumGrabCompleteStatus.DataAndMotorCompletion, done[0]);

            // A measure interrupted by SendStop must still be acknowledged, and its completion
            // event then reports Failed instead of DataAndMotorCompletion.
            Assert.True(await chip.SendMeasure());
            Assert.True(await chip.SendStop());
            Assert.True(await Until(() => done.Count == 2));
            Assert.Equal(EnumGrabCompleteStatus.Failed, done[1]);

            // PressButton makes the board report a press on its own, which the client raises as
            // Click.
            board.PressButton();
            Assert.True(await Until(() => clicks == 1));
            Assert.True(await chip.SendPick(false));
            Assert.True(await chip.SendPick(true));
        }

        [Fact]
        public async Task Calibrations_AreAcknowledgedPerType_AndTheShutterAndWhiteBoardFollow()
        {
            Assert.True(await chip.Open(pty.PortName));
            Assert.True(await chip.SendWhiteCalibrationMeasure());
            Assert.True(await chip.SendBlackCalibrationMeasure());
            Assert.True(await chip.SendCalibrationMeasure());
            Assert.True(await chip.SendInternalWhiteCalibration());

            Assert.True(await chip.SendBlackCalibrationShutter(true));
            Assert.True(board.Shutter);
            Assert.True(await chip.SendBlackCalibrationShutter(false));
            Assert.False(board.Shutter);

            Assert.True(await chip.SendInteralWhiteBoardPosition(321));
            Assert.Equal(321, board.WhiteBoardPosition);
        }

        [Fact]
        public async Task ScanMotor_MovesWithinItsTravel_AndKeepsItsMode()
        {
            Assert.True(await chip.Open(pty.PortName));
            // The move to 350.5 succeeds; 1500 is refused and the next read still shows 350.5, so
            // a target outside the travel leaves the position untouched.
            Assert.True(await chip.SendMotorPosition(350.5f, 100));
            Assert.Equal(350.5f, (await chip.ReadMotorPosition()).Value);
            Assert.False(await chip.SendMotorPosition(1500f));
            Assert.Equal(350.5f, (await chip.ReadMotorPosition()).Value);
            Assert.True(await chip.SendReset());
            Assert.Equal(0f, (await chip.ReadMotorPosition()).Value);

            // The named positions are compared with the board's own constants, so the checks hold
            // whatever values the board uses.
            Assert.True(await chip.SendPreviewPosition());
            Assert.Equal(SinglechipDevice.PreviewPosition, (await chip.ReadMotorPosition()).Value);
            Assert.True(await chip.SendMeasurePosition());
            Assert.Equal(SinglechipDevice.MeasurePosition, (await chip.ReadMotorPosition()).Value);
            Assert.True(await chip.SendLensCenterPosition());
            Assert.Equal(SinglechipDevice.LensCenterPosition, (await chip.ReadMotorPosition()).Value);

            Assert.True(await chip.SendMotorMode(EnumMotorMode.Preview));
            Assert.Equal(EnumMotorMode.Preview, (await chip.ReadMotorMode()).Value);
            Assert.True(await chip.SendMotorMode(EnumMotorMode.Line));
            Assert.Equal(EnumMotorMode.Line, (await chip.ReadMotorMode()).Value);
        }

        [Fact]
        public async Task GrabParamsAndConnectionType_AreStoredAndReadBack()
        {
            Assert.True(await chip.Open(pty.PortName));
            // The struct is compared whole with Assert.Equal, so every field must survive the
            // round trip, including the floats 59.5 and 1.25.
            var grab = new StructGrabParams { AcquisitionFrameRate = 59.5f, SpatialPixel = 1024, SpatialBinning = 2, OutSideDistance = 1.25f };
            Assert.True(await chip.SendGrabParams(grab));
            Assert.Equal(grab, (await chip.ReadGrabParams()).Value);

            Assert.True(await chip.SendConnectionType(EnumConnectionType.PC_OUT));
            Assert.Equal(EnumConnectionType.PC_OUT, (await chip.ReadConnectionType()).Value);
            Assert.True(await chip.SendConnectionType(EnumConnectionType.PC_IN));
            Assert.Equal(EnumConnectionType.PC_IN, (await chip.ReadConnectionType()).Value);
        }

        [Fact]
        public async Task CalibrationTables_RoundTripInFiftyByteChunks()
        {
            Assert.True(await chip.Open(pty.PortName));

            // Only Bands, A, E, the last of the 30 wavelengths and SensorType are checked; setting
            // index 29 puts a nonzero value at the table's end, which would read back as 0 if the
            // transfer were cut short.
            var wave = new StructWaveLength { Flag = 0xAA, Bands = 224, A = 400f, E = 1e-9f, Wavelengths = new float[30], SensorType = 7 };
            wave.Wavelengths[29] = 1000.5f;
            Assert.True(await chip.SendWaveLength(wave));
            var w = (await chip.ReadWaveLength()).Value;
            Assert.Equal((224u, 400f, 1e-9f, 1000.5f, (byte)7), (w.Bands, w.A, w.E, w.Wavelengths[29], w.SensorType));

            // 300 ushort values, 400 through 699, make 300 × 2 = 600 bytes of table, and all of
            // them are compared on the way back.
            var fixedWave = new StructFixedWave { Flag = 0xAA, Num = 300, FixedWavelengths = Enumerable.Range(0, 300).Select(i => (ushort)(400 + i)).ToArray() };
            Assert.True(await chip.SendFixedWave(fixedWave));
            var fw = (await chip.ReadFixedWave()).Value;
            Assert.Equal(fixedWave.FixedWavelengths, fw.FixedWavelengths);

            var ms = new StructMSWave { Flag = 0xAA, SensorNum = 2, Wavelength = new StructWavelength[16], WavelengthNum = 6 };
            // Only slot 15, the last of the 16 wavelength entries, gets values; its sixth value,
            // 900, lines up with WavelengthNum 6.
            ms.Wavelength[15].Value = new ushort[] { 1, 2, 3, 4, 5, 900 };
            Assert.True(await chip.SendMSWave(ms));
            var m = (await chip.ReadMSWave()).Value;
            Assert.Equal(((byte)2, (ushort)900, (byte)6), (m.SensorNum, m.Wavelength[15].Value[5], m.WavelengthNum));

            var caliber = new StructCaliberInfo { Flag = 0xAA, Num = 3, PixelPitch = 5.5f, FocalLength = 25f, Distance = 300f };
            Assert.True(await chip.SendCaliberInfoCmd(caliber));
            var c = (await chip.ReadCaliberInfo()).Value;
            Assert.Equal(((byte)3, 5.5f, 25f, 300f), (c.Num, c.PixelPitch, c.FocalLength, c.Distance));
        }

        [Fact]
        public async Task Lamp_OnAndOff_BothSucceed()
        {
            Assert.True(await chip.Open(pty.PortName));
            Assert.True(await chip.SendLamp(true));
            Assert.True(board.Lamp);
            Assert.True(await chip.SendLamp(false));
            Assert.False(board.Lamp);
        }

        [Fact]
        public async Task Laser_RangesAtItsAccuracyWithinItsRange_AndAutofocusesByTheStoredFit()
        {
            Assert.True(await chip.Open(pty.PortName));
            // A fit with A = 100, B = 0.5 and a last Raw entry of 3.5 is stored on the board, and
            // the autofocus below uses it.
            var fit = new StructLensLenght { Flag = 0xAA, Num = 1, A = 100f, B = 0.5f, STD = new float[30], Raw = new float[30] };
            fit.Raw[29] = 3.5f;
            Assert.True(await chip.SendLaserCoefficient(fit));
            // This equals 1 because each test gets a fresh board, so the count covers only the end
            // frame of this one table write.
            Assert.Equal(1, board.TableEnds);
            var back = await chip.ReadLaserCoefficient();
            Assert.Equal(((byte)0xAA, 100f, 0.5f, 3.5f), (back.Value.Flag, back.Value.A, back.Value.B, back.Value.Raw[29]));

            Assert.Equal(0f, (await chip.ReadLaserDistance()).Value);
            Assert.True(await chip.SendLaserOpen());
            Assert.True(await chip.SendLaserAccuracy(EnumLaserAccuracy.一毫米));
            // At one-millimetre accuracy the reading is 1235 and at a tenth of a millimetre it is
            // 1234.6, which rounds to 1235; range 1 then reads 0.
            Assert.Equal(1235f, (await chip.ReadLaserDistance()).Value);
            Assert.True(await chip.SendLaserAccuracy(EnumLaserAccuracy.零点一毫米));
            Assert.Equal(1234.6f, (await chip.ReadLaserDistance()).Value);
            Assert.True(await chip.SendLaserRange(1));
            Assert.Equal(0f, (await chip.ReadLaserDistance()).Value);
            Assert.True(await chip.SendLaserRange(40));

            Assert.True(await chip.SendLaserAutofocus());
            // 717 agrees with A + B × distance = 100 + 0.5 × 1234.6 = 717.3, cut to a whole
            // number.
            Assert.Equal(717, (await chip.ReadLensFocus()).Value);
            Assert.True(await chip.SendLaserClose());
            Assert.Equal(0f, (await chip.ReadLaserDistance()).Value);
            Assert.False(await chip.SendLaserAutofocus());
        }

        [Fact]
        public async Task Lens_FocusAndApertureStepWithinTheirLimits()
        {
            Assert.True(await chip.Open(pty.PortName));
            Assert.True(await chip.ReadLensParameters());

            // Max minus 300 reads 700, so the focus maximum is 1000; adding 500 then stops at that
            // 1000 instead of reaching 1200.
            Assert.True(await chip.SendLensFocusMax());
            Assert.True(await chip.SendLensFocusReduction(300));
            Assert.Equal(700, (await chip.ReadLensFocus()).Value);
            Assert.True(await chip.SendLensFocusIncrease(500));
            Assert.Equal(1000, (await chip.ReadLensFocus()).Value);
            Assert.True(await chip.SendLensFocusMin());
            Assert.True(await chip.SendLensFocusIncrease(250));
            // The +250 step from the minimum shows up in the first two bytes of the focus
            // parameters, read as an Int16.
            Assert.Equal(250, BitConverter.ToInt16((await chip.ReadLensFocusParameters()).Value, 0));
            Assert.True(await chip.SendLensFocusEmpty());
            Assert.Equal(0, (await chip.ReadLensFocus()).Value);
            Assert.True(await chip.SendLensFocusIncrease(40));
            Assert.True(await chip.SendLensReset());
            Assert.Equal(0, (await chip.ReadLensFocus()).Value);

            Assert.True(await chip.SendLensApertureMax());
            Assert.True(await chip.SendLensApertureReduction(5));
            // After max minus 5, the bytes read 16, 1, 21, and the first byte is the current
            // aperture, so the maximum was 21; the next steps give 16 + 3 = 19, and 19 − 30 stops
            // at 1.
            Assert.Equal(new byte[] { 16, 1, 21 }, (await chip.ReadLensApertureParameters()).Value);
            Assert.True(await chip.SendLensApertureIncrease(3));
            Assert.Equal(19, (await chip.ReadLensApertureParameters()).Value[0]);
            Assert.True(await chip.SendLensApertureReduction(30));
            Assert.Equal(1, (await chip.ReadLensApertureParameters()).Value[0]);
        }

        [Fact]
        public async Task SectorData_NormalAndFast_RoundTripTheFlash()
        {
            Assert.True(await chip.Open(pty.PortName));
            byte[] data = Enumerable.Range(0, 4096).Select(i => (byte)(i * 13 + 1)).ToArray();
            // Sector 1023 gets 4096 bytes; the partial reads at offset 100 and at offset 4090
            // check the normal and the fast read paths.
            Assert.True(await chip.SendSectorData(1023, data));
            Assert.Equal(data.Skip(100).Take(3000).ToArray(), (await chip.ReadSectorData(1023, 100, 3000)).Value);
            Assert.Equal(data.Skip(4090).ToArray(), (await chip.ReadSectorDataFast(1023, 4090, 6)).Value);

            byte[] other = data.Reverse().ToArray();
            Assert.True(await chip.SendSectorDataFast(0, other));
            Assert.Equal(other, (await chip.ReadSectorData(0, 0, 4096)).Value);
            // The flash from byte 1023 × 4096 = 4,190,208 on holds exactly this data, so sector
            // 1023 is the last one, and the later write to sector 0 did not touch it.
            Assert.Equal(data, board.Flash.Skip(1023 * 4096).ToArray());
        }

        [Fact]
        public async Task Open_OnAPortWhoseBoardDoesNotAnswer_ReturnsFalseAndClosesThePort()
        {
            // With the board unpowered, Open gets no reply; it must fail without raising
            // ConnectChange.
            board.Powered = false;
            bool raised = false;
            chip.ConnectChange += (name, connected) => raised = true;

            Assert.False(await chip.Open(pty.PortName));
            Assert.False(chip.IsConnected);
            Assert.False(raised);

            board.Powered = true;
            await Task.Delay(100);
            // After power returns, a read on the unopened client must fail without any frame
            // reaching the board, which shows the failed Open closed the port.
            int frames = board.Frames;
            Assert.False((await chip.ReadBattery()).Success);
            await Task.Delay(100);
            Assert.Equal(frames, board.Frames);
            Assert.True(await chip.Open(pty.PortName));
        }

        [Fact]
        public async Task AReplyWithAnotherHeader_IsNotTakenAsTheAnswer()
        {
            Assert.True(await chip.Open(pty.PortName));
            // SendMeasure is started without awaiting, and the button frame arrives 50 ms later.
            // The result may only come after at least three quarters of the board's ScanMs, so the
            // client kept waiting for the measure's own reply instead of taking the button frame
            // as its answer.
            var sw = Stopwatch.StartNew();
            Task<bool> measure = chip.SendMeasure();
            await Task.Delay(50);
            board.PressButton();
            Assert.True(await measure);
            Assert.True(sw.ElapsedMilliseconds >= SinglechipDevice.ScanMs * 3 / 4);
        }
    }
}
