// 替身（stand-in）：StepMotors.StepMotor 所驱动的 Modbus RTU 步进电机驱动器（从站）。
// 挂在伪终端主端，应答功能码 03/04/06/10（CRC16，32 位值高字在低地址），非法功能码/地址/数值回异常帧；
// 控制字 0x0051 按 CiA402 方式启动定位（绝对/相对）、寻找原点、速度模式，位置以设定速度（脉冲/秒）走向目标。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Stubs.Devices
{
    public sealed class StepMotorDriver : IDisposable
    {
        const int RunMode = 0x39, ControlWord = 0x51, Direction = 0x52, TargetPosition = 0x53, TargetSpeed = 0x55,
            MaxSpeed = 0x5B, FindOriginSpeed = 0x6C;
        // 保持寄存器：16 位的和 32 位的（两个寄存器）；除目标位置、目标速度外 32 位值不得为负
        static readonly int[] Single16 = { 0x1A, 0x39, 0x3A, 0x3B, 0x3C, 0x51, 0x52, 0x6B };
        static readonly int[] Double32 = { 0x53, 0x55, 0x5B, 0x5D, 0x5F, 0x61, 0x63, 0x65, 0x67, 0x6C, 0x6E };

        readonly PseudoTerminal pty = new PseudoTerminal();
        readonly byte slaveAddress;
        readonly ushort[] holding = new ushort[0x70];
        readonly HashSet<int> holdingAddresses = new HashSet<int>();
        readonly Thread thread;
        volatile bool running = true;

        double position, target, velocity;   // 脉冲、脉冲、脉冲/秒（带符号）
        bool moving, toTarget;                // toTarget=false 为速度模式，一直运行

        /// <summary>项目代码打开的串口名</summary>
        public string PortName => pty.PortName;

        /// <summary>仅供测试：下一次读到该输入寄存器时回一次异常帧（从站故障，代码 04），模拟一次读失败</summary>
        public volatile int FailNextInputRead = -1;

        public StepMotorDriver(byte slaveAddress = 1)
        {
            this.slaveAddress = slaveAddress;
            foreach (int a in Single16)
                holdingAddresses.Add(a);
            foreach (int a in Double32)
            {
                holdingAddresses.Add(a);
                holdingAddresses.Add(a + 1);
            }
            holding[0x1A] = 3;
            Set32(TargetSpeed, 1000);
            Set32(MaxSpeed, 2000);
            Set32(FindOriginSpeed, 1000);
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        int Get32(int a) => (holding[a] << 16) | holding[a + 1];

        void Set32(int a, int v)
        {
            holding[a] = (ushort)(v >> 16);
            holding[a + 1] = (ushort)v;
        }

        void Run()
        {
            byte[] chunk = new byte[256];
            List<byte> frame = new List<byte>();
            Stopwatch clock = Stopwatch.StartNew();
            while (running)
            {
                int n = pty.Read(chunk, 5);
                for (int i = 0; i < n; i++)
                    frame.Add(chunk[i]);
                // Frames are delimited by a byte count taken from the function code (9 plus the
                // byte-count field for 0x10, otherwise 8), unlike a Modbus RTU slave, which
                // delimits frames by a silent interval of 3.5 character times.
                int need = frame.Count >= 7 && frame[1] == 0x10 ? 9 + frame[6] : 8;
                if (frame.Count >= need)
                {
                    byte[] request = frame.GetRange(0, need).ToArray();
                    frame.Clear();
                    // Only frames addressed to this slave are answered. Address 0, which Modbus
                    // defines as broadcast and on which a slave carries out writes without
                    // replying, is ignored here.
                    if (request[0] == slaveAddress && Crc(request, need - 2) == (request[need - 2] | request[need - 1] << 8))
                        Reply(request);
                }
                double dt = clock.Elapsed.TotalSeconds;
                clock.Restart();
                Move(dt);
            }
        }

        void Move(double dt)
        {
            if (!moving)
                return;
            double step = velocity * dt;
            if (toTarget && Math.Abs(target - position) <= Math.Abs(step))
            {
                position = target;
                moving = false;
            }
            else
                position += step;
        }

        void Reply(byte[] q)
        {
            byte fc = q[1];
            int address = q[2] << 8 | q[3], count = q[4] << 8 | q[5];
            List<byte> r = new List<byte> { q[0], fc };
            if (fc == 0x03 || fc == 0x04)
            {
                // Exception 03 is given here only for a quantity below 1. The Modbus specification
                // also requires exception 03 for a read quantity above 125.
                if (count < 1)
                {
                    Fault(fc, 3);
                    return;
                }
                r.Add((byte)(count * 2));
                for (int a = address; a < address + count; a++)
                {
                    if (fc == 0x04 && a == FailNextInputRead)
                    {
                        FailNextInputRead = -1;
                        Fault(fc, 4);
                        return;
                    }
                    int? v = fc == 0x03 ? (holdingAddresses.Contains(a) ? holding[a] : (int?)null) : Input(a);
                    if (v == null)
                    {
                        Fault(fc, 2);
                        return;
                    }
                    r.Add((byte)(v >> 8));
                    r.Add((byte)v);
                }
            }
            else if (fc == 0x06)
            {
                if (!holdingAddresses.Contains(address))
                {
                    Fault(fc, 2);
                    return;
                }
                ushort old = holding[address];
                holding[address] = (ushort)count;
                if (address == ControlWord)
                    Control(old, (ushort)count);
                r.AddRange(new[] { q[2], q[3], q[4], q[5] });
            }
            else if (fc == 0x10)
            {
                for (int a = address; a < address + count; a++)
                {
                    if (!holdingAddresses.Contains(a))
                    {
                        Fault(fc, 2);
                        return;
                    }
                }
                // The Modbus specification limits the quantity for function 0x10 to 1–123 and
                // requires exception 03 outside that range. This stub checks only that the byte
                // count is twice the quantity and the sign rule for 32-bit values.
                if (count * 2 != q[6] || count == 2 && address != TargetPosition && address != TargetSpeed && (q[7] & 0x80) != 0)
                {
                    Fault(fc, 3);
                    return;
                }
                for (int i = 0; i < count; i++)
                    holding[address + i] = (ushort)(q[7 + 2 * i] << 8 | q[8 + 2 * i]);
                r.AddRange(new[] { q[2], q[3], q[4], q[5] });
            }
            else
            {
                Fault(fc, 1);
                return;
            }
            Send(r);
        }

        /// <summary>输入寄存器：0x0000 从机地址，0x0021 当前位置，0x0023 当前速度（大小）；均为 32 位</summary>
        int? Input(int a)
        {
            foreach (int b in new[] { 0x00, 0x21, 0x23 })
            {
                if (a == b || a == b + 1)
                {
                    int v = b == 0x00 ? slaveAddress : b == 0x21 ? (int)Math.Round(position) : moving ? (int)Math.Round(Math.Abs(velocity)) : 0;
                    return a == b ? (v >> 16) & 0xFFFF : v & 0xFFFF;
                }
            }
            return null;
        }

        /// <summary>控制字：缺 0x0F 任一位即停止；模式 2 在 0x0F 时按目标速度运行；模式 1/3 在 0x10 上升沿启动</summary>
        void Control(ushort old, ushort word)
        {
            if ((word & 0x0F) != 0x0F)
            {
                moving = false;
                return;
            }
            int mode = holding[RunMode];
            int limit = Get32(MaxSpeed);
            if (mode == 2)
            {
                int speed = Get32(TargetSpeed);
                velocity = Math.Sign(speed) * Math.Min(Math.Abs(speed), limit);
                holding[Direction] = (ushort)(speed < 0 ? 1 : 0);
                toTarget = false;
                moving = velocity != 0;
            }
            else if ((word & 0x10) != 0 && (old & 0x10) == 0 && (mode == 1 || mode == 3))
            {
                target = mode == 3 ? 0 : Get32(TargetPosition) + ((word & 0x40) != 0 ? Math.Round(position) : 0);
                int speed = Math.Min(Math.Abs(mode == 3 ? Get32(FindOriginSpeed) : Get32(TargetSpeed)), limit);
                velocity = target < position ? -speed : speed;
                holding[Direction] = (ushort)(target < position ? 1 : 0);
                toTarget = true;
                moving = speed > 0 && target != position;
            }
        }

        void Fault(byte fc, byte code) => Send(new List<byte> { slaveAddress, (byte)(fc | 0x80), code });

        void Send(List<byte> r)
        {
            int crc = Crc(r.ToArray(), r.Count);
            r.Add((byte)crc);
            r.Add((byte)(crc >> 8));
            pty.Write(r.ToArray());
        }

        static int Crc(byte[] buf, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        public void Dispose()
        {
            running = false;
            thread.Join();
            pty.Dispose();
        }
    }
}
