// 替身（stand-in）：Singlechips.Singlechip 通过串口控制的单片机控制板（MCU 板）。
// 坐在伪终端（PseudoTerminal）主端，按 Singlechip 的帧格式应答：每个设置一个状态，标定表按字节保存，
// 1024 × 4096 字节 FLASH，测距与自动对焦镜头位置按状态计算，并主动上报测量完成帧和按键帧。
// 板子只在自己的波特率下听得懂：线路波特率不同时不应答。
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Devices
{
    public sealed class SinglechipDevice : IDisposable
    {
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern int cfsetspeed(byte[] termios, uint speed);
        [DllImport("libc")] static extern uint cfgetospeed(byte[] termios);

        #region 常量
        /// <summary>
        /// 预瞄、测量、透镜中心的电机位置（猜测），电机行程 0~1200
        /// </summary>
        public const float PreviewPosition = 200f, MeasurePosition = 1200f, LensCenterPosition = 600f, MaxPosition = 1200f;
        /// <summary>
        /// 扫描（数据完成）与电机回程（数据和马达全部完成）所需时间
        /// </summary>
        public const int ScanMs = 200, ReturnMs = 300;
        #endregion

        readonly PseudoTerminal pty;
        readonly int line;
        readonly uint speed;
        readonly Thread reader;
        readonly object olock = new object();
        volatile bool disposed;
        int measureIndex;
        bool returning;

        #region 设备状态
        public bool Powered = true;
        public float MotorPosition;
        public byte MotorMode, Topology, LaserAccuracy, LaserRange = 40, BatteryState;
        public readonly byte[] GrabParams = new byte[13];
        public bool Lamp, Shutter, LaserOn, HeartbeatActive;
        public uint HeartbeatIndex;
        public int Heartbeats, Frames, TableEnds;
        public ushort WhiteBoardPosition;
        /// <summary>
        /// 被测目标的距离（毫米）；量程单位为米
        /// </summary>
        public float TargetDistance = 1234.56f;
        public float BatteryLevel = 87.5f;
        public short Focus;
        public byte Aperture = 1;
        public readonly byte[] ChipId = new byte[12];
        public readonly byte[] DeviceInfo = new byte[168], LensLength = new byte[292], CaliberInfo = new byte[496],
            WaveLength = new byte[380], FixedWave = new byte[684], MSWave = new byte[750];
        /// <summary>
        /// Flash contents exist only in this object and start zeroed, whereas flash memory on a
        /// real board keeps its data across power-off.
        /// </summary>
        public readonly byte[] Flash = new byte[1024 * 4096];
        #endregion

        public SinglechipDevice(PseudoTerminal pty, int baudRate = 115200)
        {
            this.pty = pty;
            byte[] termios = new byte[256];
            cfsetspeed(termios, (uint)baudRate);
            speed = cfgetospeed(termios);
            line = open(pty.PortName, 2 | 0x100);
            reader = new Thread(Run) { IsBackground = true };
            reader.Start();
        }

        /// <summary>
        /// 按一下设备按键：上报 12 06 01 01
        /// </summary>
        public void PressButton()
        {
            lock (olock)
                if (Powered)
                    Send(Frame(60, 0x12, 0x06, 0x01, 0x01));
        }

        #region 收帧与分帧
        void Run()
        {
            byte[] buf = new byte[4096];
            List<byte> data = new List<byte>();
            while (!disposed)
            {
                int n = pty.Read(buf, 50);
                for (int i = 0; i < n; i++)
                    data.Add(buf[i]);
                while (data.Count > 0)
                {
                    int len = data[0] == 0x13 ? 11 : data[0] == 0x01 ? 38 : data[0] == 0xAA || data[0] == 0xBB ? 60
                        : data[0] != 0x12 ? -1 : data.Count < 3 ? 0 : data[1] == 0x0B && data[2] == 0x00 ? 64 : 60;
                    if (len < 0)
                    {
                        data.RemoveAt(0);
                        continue;
                    }
                    if (len == 0 || data.Count < len)
                        break;
                    byte[] f = data.GetRange(0, len).ToArray();
                    data.RemoveRange(0, len);
                    lock (olock)
                        Handle(f);
                }
            }
        }

        uint LineSpeed()
        {
            byte[] termios = new byte[256];
            tcgetattr(line, termios);
            return cfgetospeed(termios);
        }
        #endregion

        #region 应答
        static byte[] Frame(int length, params byte[] head)
        {
            byte[] r = new byte[length];
            head.CopyTo(r, 0);
            return r;
        }

        /// <summary>
        /// 补上结束符 FF 和累加和后写出
        /// </summary>
        void Send(byte[] r)
        {
            r[r.Length - 2] = 0xFF;
            byte sum = 0;
            for (int i = 0; i < r.Length - 1; i++)
                sum += r[i];
            r[r.Length - 1] = sum;
            pty.Write(r);
        }

        void Handle(byte[] f)
        {
            Frames++;
            // A real board on a different baud rate would receive garbled bytes; over the
            // pseudo-terminal the bytes arrive intact, so the stub compares the line's stored
            // speed with its own and stays silent on a mismatch.
            if (!Powered || LineSpeed() != speed)
                return;
            byte[] r = Frame(f.Length == 64 ? 60 : f.Length, f[0], f[1], f[2], f[3], f[4]);
            switch (f[0])
            {
                case 0x13:
                    Heartbeats++;
                    HeartbeatIndex = BitConverter.ToUInt32(f, 2);
                    Array.Copy(f, 2, r, 2, 4);
                    HeartbeatActive = f[7] == 0x01;
                    r[6] = (byte)(HeartbeatActive ? 0x01 : 0x00);
                    break;
                case 0x01:
                    if (f[1] == 0x02 || f[1] == 0x03)
                        Lamp = f[1] == 0x02;
                    else if (f[1] == 0x06)
                        WhiteBoardPosition = BitConverter.ToUInt16(f, 2);
                    break;
                case 0xAA:
                    Table(DeviceInfo, f[2], f, r, 5, f[1] == 0x09);
                    break;
                case 0xBB:
                    ChipId.CopyTo(r, 4);
                    break;
                case 0x12:
                    r = Group12(f, r);
                    break;
            }
            if (r != null)
                Send(r);
        }

        /// <summary>
        /// 结构体按 50 字节一块读写；块号 FF 是写入的结束帧（TableEnds 记下收到几次）
        /// </summary>
        void Table(byte[] image, byte index, byte[] f, byte[] r, int at, bool write)
        {
            if (write && index == 0xFF)
                TableEnds++;
            for (int k = 0, i = index * 50; index != 0xFF && k < 50 && i + k < image.Length; k++)
            {
                if (write)
                    image[i + k] = f[at + k];
                else
                    r[at + k] = image[i + k];
            }
        }

        byte[] Group12(byte[] f, byte[] r)
        {
            switch (f[1])
            {
                case 0x00:
                    Lens(f, r);
                    break;
                case 0x01:
                    if (f[2] == 0x00)
                    {
                        float d = Distance();
                        r[6] = (byte)(d < 0 ? 0x01 : 0x00);
                        BitConverter.GetBytes(Math.Max(d, 0)).CopyTo(r, 7);
                    }
                    else if (f[2] == 0x01)
                        LaserAccuracy = f[3];
                    else if (f[2] == 0x02)
                        LaserRange = f[3];
                    else if (f[2] == 0x03)
                        LaserOn = f[3] == 0x00;
                    break;
                case 0x02:
                    if (f[2] == 0x00)
                        Autofocus(r);
                    else
                        Table(LensLength, f[4], f, r, 5, f[3] == 0x00);
                    break;
                case 0x03:
                case 0x04:
                case 0x07:
                case 0x08:
                    byte[] image = f[1] == 0x03 ? CaliberInfo : f[1] == 0x04 ? WaveLength : f[1] == 0x07 ? FixedWave : MSWave;
                    Table(image, f[4], f, r, 7, f[2] == 0x00);
                    break;
                case 0x05:
                    Motor(f, r);
                    break;
                case 0x06:
                    return SystemCmd(f, r);
                case 0x09:
                    Shutter = f[2] == 0x01;
                    break;
                case 0x0B:
                    int sector = BitConverter.ToInt16(f, 3), offset = f[5] * 52, size = Math.Min(52, 4096 - offset);
                    r[5] = f[5];
                    if (size > 0 && f[2] == 0x00)
                        Array.Copy(f, 6, Flash, sector * 4096 + offset, size);
                    else if (size > 0)
                        Array.Copy(Flash, sector * 4096 + offset, r, 6, size);
                    break;
            }
            return r;
        }
        #endregion

        #region 激光与镜头
        /// <summary>
        /// 测距：按精度（0:0.1mm，1:1mm）取整；激光未开或超出量程返回 -1
        /// </summary>
        float Distance()
        {
            if (!LaserOn || TargetDistance > LaserRange * 1000f)
                return -1;
            double step = LaserAccuracy == 0x00 ? 0.1 : 1.0;
            return (float)(Math.Round(TargetDistance / step) * step);
        }

        /// <summary>
        /// 自动对焦：透镜位置 = A + B·d + C·d² + D·d³ + E·d⁴（StructLensLenght 的拟合方程，Pack=1 时 A 在第 32 字节）
        /// </summary>
        void Autofocus(byte[] r)
        {
            float d = Distance();
            r[6] = (byte)(d < 0 ? 0x01 : 0x00);
            if (d < 0)
                return;
            double pos = 0;
            for (int k = 4; k >= 0; k--)
                pos = pos * d + BitConverter.ToSingle(LensLength, 32 + k * 4);
            Focus = (short)Math.Clamp(Math.Round(pos), 0, 1000);
            BitConverter.GetBytes(d).CopyTo(r, 7);
            BitConverter.GetBytes(Focus).CopyTo(r, 11);
        }

        /// <summary>
        /// 镜头：变焦透镜位置 0~1000，光圈 1~21；步进值带方向（光圈按“减去”，透镜按“加上”）
        /// </summary>
        void Lens(byte[] f, byte[] r)
        {
            if (f[2] == 0x01)
                BitConverter.GetBytes(Focus).CopyTo(r, 7);
            else if (f[2] == 0x02)
            {
                r[7] = Aperture;
                r[8] = 1;
                r[9] = 21;
            }
            else if (f[2] == 0x03)
                Aperture = (byte)(f[3] == 0x00 ? 21 : Math.Clamp(Aperture - (sbyte)f[4], 1, 21));
            else if (f[2] == 0x04 && f[3] == 0x01)
                BitConverter.GetBytes(Focus).CopyTo(r, 7);
            else if (f[2] == 0x04 && f[3] == 0x02 && f[4] >= 0x02)
                Focus = (short)Math.Clamp(Focus + BitConverter.ToInt16(f, 5), 0, 1000);
            else if (f[2] == 0x04)
                Focus = (short)(f[3] == 0x02 && f[4] == 0x01 ? 1000 : 0);
        }
        #endregion

        #region 电机与系统
        void Motor(byte[] f, byte[] r)
        {
            if (f[2] == 0x01)
            {
                // 复位应答两次：开始、回零完成
                MotorPosition = 0;
                byte[] homed = (byte[])r.Clone();
                Task.Delay(50).ContinueWith(t => { lock (olock) Send(homed); });
            }
            else if (f[2] == 0x02 || f[2] == 0x03 || f[2] == 0x05)
                MotorPosition = f[2] == 0x02 ? PreviewPosition : f[2] == 0x03 ? MeasurePosition : LensCenterPosition;
            else if (f[2] == 0x04 && f[3] == 0x01)
                BitConverter.GetBytes(MotorPosition).CopyTo(r, 6);
            else if (f[2] == 0x04)
            {
                float pos = BitConverter.ToSingle(f, 6);
                r[4] = (byte)(pos < 0 || pos > MaxPosition ? 0x01 : 0x00);
                if (r[4] == 0x00)
                    MotorPosition = pos;
            }
        }

        byte[] SystemCmd(byte[] f, byte[] r)
        {
            switch (f[2])
            {
                case 0x00:
                    Measure(f[7]);
                    return null;
                case 0x02:
                case 0x07:
                    if (f[3] == 0x00 && f[2] == 0x02)
                        Topology = f[4];
                    else if (f[3] == 0x00)
                        MotorMode = f[4];
                    else
                        r[4] = f[2] == 0x02 ? Topology : MotorMode;
                    break;
                case 0x03:
                    if (f[3] == 0x00)
                        Array.Copy(f, 4, GrabParams, 0, GrabParams.Length);
                    else
                        GrabParams.CopyTo(r, 4);
                    break;
                case 0x04:
                    r[3] = BatteryState;
                    BitConverter.GetBytes(BatteryLevel).CopyTo(r, 4);
                    r[25] = r[26] = 0x55;
                    break;
                case 0x05:
                    Send(r);
                    if (returning)
                        Complete(0x02);
                    measureIndex++;
                    return null;
                case 0x06:
                    Send(r);
                    Powered = false;
                    return null;
                case 0x08:
                    BatteryState = (byte)(f[3] == 0x01 ? 2 : 0);
                    r[3] = (byte)(BatteryState == 2 ? 0x01 : 0x00);
                    break;
            }
            return r;
        }

        /// <summary>
        /// 测量（0）、白标（1）、黑标（2）、校准（3）：扫描完应答“数据完成”，电机回程后上报“数据和马达全部完成”；
        /// 回程中收到停止则上报失败（2）
        /// </summary>
        void Measure(byte type)
        {
            int index = ++measureIndex;
            returning = false;
            Task.Run(async () =>
            {
                await Task.Delay(ScanMs);
                lock (olock)
                {
                    if (index != measureIndex || !Powered)
                        return;
                    byte[] ack = Frame(60, 0x12, 0x06, 0x00);
                    ack[7] = type;
                    Send(ack);
                    MotorPosition = MeasurePosition;
                    returning = true;
                }
                await Task.Delay(ReturnMs);
                lock (olock)
                {
                    if (index == measureIndex && returning)
                    {
                        MotorPosition = 0;
                        Complete(0x01);
                    }
                }
            });
        }

        void Complete(byte status)
        {
            returning = false;
            Send(Frame(60, 0x12, 0x06, 0x00, 0x00, status));
        }
        #endregion

        public void Dispose()
        {
            disposed = true;
            reader.Join();
            close(line);
        }
    }
}
