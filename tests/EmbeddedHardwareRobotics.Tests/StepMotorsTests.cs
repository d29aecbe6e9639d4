/*
 * Drives StepMotor against a StepMotorDriver Modbus stub on a pseudo-terminal. It checks parameter
 * writes, pulse conversions and motion by reading values back through the same motor. xUnit
 * creates a new instance for each test, so every test gets a fresh driver and motor. Tests call
 * OpenAsync before use, and Dispose closes the motor before disposing the driver.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StepMotors;
using Stubs.Devices;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// StepMotor 经伪终端驱动 Modbus RTU 驱动器替身（丝杠导程 5 mm、1.8°、8 细分 = 320 脉冲/毫米）
    /// </summary>
    public class StepMotorsTests : IDisposable
    {
        readonly StepMotorDriver driver = new StepMotorDriver(1);
        readonly StepMotor motor = new StepMotor(1, 5f);

        public void Dispose()
        {
            // Dispose is synchronous, so the async Close is waited on here.
            motor.Close().Wait();
            driver.Dispose();
        }

        async Task OpenAsync()
        {
            Assert.True(await motor.Open(driver.PortName));
            // RunSpeed sets both the target and the maximum speed, so every test starts with 2000
            // for each; the Modbus exception test relies on that value.
            motor.RunSpeed = 2000;
        }

        [Fact]
        public async Task Open_ConnectsAndWritesTheSubdivision_Close_Disconnects_AMissingOrSilentPortFails()
        {
            StepMotor fine = new StepMotor(1, 5f, subdivision: 16);
            Assert.True(await fine.Open(driver.PortName));
            Assert.True(fine.IsConnected);
            Assert.Equal(16, fine.Subdivision);
            await fine.Close();
            Assert.False(fine.IsConnected);

            Assert.False(await motor.Open("/dev/ttyNoSuchPort"));
            Assert.False(motor.IsConnected);

            // 口在而无驱动器应答：失败后口须已关，同一对象再开驱动器的口能成功
            using (PseudoTerminal silent = new PseudoTerminal())
                Assert.False(await motor.Open(silent.PortName));
            Assert.True(await motor.Open(driver.PortName));
        }

        [Fact]
        public async Task MotionParameters_AreWrittenToTheDriver_AndReadBack()
        {
            await OpenAsync();
            motor.MaxSpeed = 3000;
            motor.MinSpeed = 10;
            motor.TargetSpeed = 1500;
            motor.Acceleration = 400;
            motor.Deceleration = 500;
            motor.ApproachingOriginSpeed = 200;
            motor.Direction = true;
            Assert.Equal(new[] { 3000, 10, 1500, 400, 500, 200 },
                new[] { motor.MaxSpeed, motor.MinSpeed, motor.TargetSpeed, motor.Acceleration, motor.Deceleration, motor.ApproachingOriginSpeed });
            Assert.True(motor.Direction);

            // 寻找原点速度同时设为最大速度；RunSpeed 同时设目标速度与最大速度
            motor.FindOriginSpeed = 1200;
            Assert.Equal(1200, motor.FindOriginSpeed);
            Assert.Equal(1200, motor.MaxSpeed);
            motor.RunSpeed = 800;
            Assert.Equal(800, motor.TargetSpeed);
            Assert.Equal(800, motor.MaxSpeed);
        }

        [Fact]
        public async Task Subdivision_DrivesThePulseConversions_AndAValueOutsideTheTableMeansEight()
        {
            await OpenAsync();
            motor.Subdivision = 16;
            Assert.Equal(16, motor.Subdivision);
            // Subdivision 16 doubles the 320 pulses per millimetre to 640, so 960 pulses is 960 /
            // 640 = 1.5 mm.
            Assert.Equal(640, motor.Millimeter2Pulses(1f));
            Assert.Equal(1.5f, motor.Pulses2Millimeter(960));

            motor.Subdivision = 5;
            // A value outside the table reads back as 8, which gives 320 pulses per millimetre
            // again.
            Assert.Equal(8, motor.Subdivision);
            Assert.Equal(320, motor.Millimeter2Pulses(1f));

            // Steps do not depend on subdivision: 200 full steps per turn at 1.8° over 5 mm gives
            // 40 steps per millimetre, so 100 steps is 2.5 mm.
            Assert.Equal(40, motor.Millimeter2Step(1f));
            Assert.Equal(2.5f, motor.Step2Millimeter(100));
        }

        [Fact]
        public async Task MoveAbs_AndMoveRel_StopAtTheirTargets()
        {
            await OpenAsync();
            await motor.MoveAbs(2f);
            // 2 mm × 320 = 640 pulses; moving toward larger positions leaves Direction false,
            // while the −1 mm move below, back to 320, sets it true.
            Assert.Equal(640, motor.Position);
            Assert.Equal(0, motor.CurrentRunSpeed);
            Assert.False(motor.Direction);

            await motor.MoveRel(-1f);
            Assert.Equal(320, motor.Position);
            Assert.True(motor.Direction);
        }

        [Fact]
        public async Task MoveAbs_WithCallbacks_CallsStartEndAndStopInOrder()
        {
            await OpenAsync();
            List<string> calls = new List<string>();
            // The three callbacks must run in the order start, end, stop, and the move must still
            // finish at 3 × 320 = 960 pulses.
            await motor.MoveAbs(3f, () => calls.Add("start"), () => calls.Add("end"), () => calls.Add("stop"));
            Assert.Equal(new[] { "start", "end", "stop" }, calls);
            Assert.Equal(960, motor.Position);
        }

        [Fact]
        public async Task MoveAbs_WithCallbacks_OneFailedSpeedReadWhileMoving_StillWaitsForTheStop()
        {
            await OpenAsync();
            // 匀速开始后，下一次读当前速度（输入寄存器 0x0023）失败一次
            await motor.MoveAbs(3f, () => driver.FailNextInputRead = 0x23);
            Assert.Equal(960, motor.Position);
        }

        [Fact]
        public async Task Rest_ReturnsToTheOrigin()
        {
            await OpenAsync();
            await motor.MoveAbs(1f);
            Assert.Equal(320, motor.Position);
            await motor.Rest();
            Assert.Equal(0, motor.Position);
        }

        [Fact]
        public async Task MoveAlways_RunsUntilStop()
        {
            await OpenAsync();
            // A negative target speed runs the motor the other way: the speed reads back as 1500
            // with Direction true, and the position goes below −100.
            motor.TargetSpeed = -1500;
            await motor.MoveAlways();
            await Task.Delay(200);
            Assert.Equal(1500, motor.CurrentRunSpeed);
            Assert.True(motor.Direction);

            await motor.Stop();
            Assert.Equal(0, motor.CurrentRunSpeed);
            int stopped = motor.Position;
            Assert.True(stopped < -100);
            // A second read 100 ms later must show the same position, so the motor has really
            // stopped and is not just reporting zero speed.
            await Task.Delay(100);
            Assert.Equal(stopped, motor.Position);
        }

        [Fact]
        public async Task AModbusExceptionReply_FailsTheCall_AndTheLinkStaysUsable()
        {
            await OpenAsync();
            // The driver answers −1 with a Modbus exception, which the setter raises as an
            // Exception whose message carries code 0x03. MaxSpeed still reads the 2000 set by
            // OpenAsync, so the failed write changed nothing and the next read on the link worked.
            Exception ex = Assert.Throws<Exception>(() => motor.MaxSpeed = -1);
            Assert.Contains("Modbus exception response", ex.Message);
            Assert.Contains("exception code: 0x03", ex.Message);
            Assert.Equal(2000, motor.MaxSpeed);
        }
    }
}
