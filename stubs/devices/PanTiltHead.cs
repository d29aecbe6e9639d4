// 替身（stand-in）：云台（PanTilt.Core.PanTiltManager 所控制的设备），说 7 字节 Pelco-D 式协议及厂家扩展：
// FF 地址 命令1 命令2 数据1 数据2 校验（校验 = 第 1~5 字节累加和）。经 UDP（绑定 127.0.0.1，从同一端点回复）
// 或串口（伪终端主端）应答。角度、速度、预置位、运动、角度主动返回、温度、电压、工作模式都是真实状态，应答由状态算出。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Devices
{
    public sealed class PanTiltHead : IDisposable
    {
        #region 轴

        /// <summary>
        /// 一根轴：按方向持续转动，或以给定速度走向目标角度
        /// </summary>
        sealed class Axis
        {
            public double Pos, Speed = 9;
            public int Dir;
            public double? Target;
            readonly bool wrap;   // 水平轴 0~360 循环，垂直轴 ±60 限位

            public Axis(bool wrap) { this.wrap = wrap; }

            public void Go(int dir, double speed)
            {
                Dir = dir;
                Target = null;
                if (dir != 0) Speed = speed;
            }

            public void To(double target, double speed)
            {
                Dir = 0;
                Target = target;
                Speed = speed;
            }

            /// <summary>
            /// Speed changes take effect at once, and motion advances only when the receive loop
            /// wakes, roughly every 20 ms, so there is none of the acceleration or deceleration of
            /// a motor-driven head.
            /// </summary>
            public void Step(double dt)
            {
                double d = Speed * dt;
                if (Dir != 0)
                {
                    Pos += Dir * d;
                }
                else if (Target.HasValue)
                {
                    double diff = Target.Value - Pos;
                    if (Math.Abs(diff) <= d) { Pos = Target.Value; Target = null; }
                    else Pos += Math.Sign(diff) * d;
                }
                if (wrap) Pos = (Pos % 360 + 360) % 360;
                else if (Math.Abs(Pos) > 60) { Pos = Math.Sign(Pos) * 60; Dir = 0; }
            }
        }

        #endregion

        #region 状态

        readonly byte address;
        readonly Axis h = new Axis(true), v = new Axis(false);
        readonly Dictionary<byte, (double h, double v)> presets = new Dictionary<byte, (double h, double v)>();
        readonly Dictionary<byte, (double h, double v)> presetSpeeds = new Dictionary<byte, (double h, double v)>();
        readonly HashSet<byte> powerOn = new HashSet<byte>();
        readonly List<byte> inbox = new List<byte>();
        bool angleReturn, respond = true;
        byte mode, num1, num2;
        double selfTestUntil;

        /// <summary>工作温度（整数，D6 查询返回）</summary>
        public int Temperature { get; set; } = 25;

        /// <summary>工作电压（整数，CD 查询返回）</summary>
        public int Voltage { get; set; } = 24;

        #endregion

        #region 传输

        readonly UdpClient udp;
        readonly PseudoTerminal pty;
        IPEndPoint peer;
        readonly Thread thread;
        volatile bool stopped;

        /// <summary>UDP 端口（127.0.0.1）</summary>
        public int Port { get; }

        /// <summary>串口名（伪终端从端），交给 PanTiltBaseInfo.PortName</summary>
        public string PortName => pty?.PortName;

        /// <param name="serial">true 走串口（伪终端），否则走 UDP</param>
        /// <param name="address">设备地址</param>
        public PanTiltHead(bool serial = false, byte address = 1)
        {
            this.address = address;
            if (serial)
            {
                pty = new PseudoTerminal();
            }
            else
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        int Receive(byte[] buf)
        {
            if (pty != null) return pty.Read(buf, 20);
            if (!udp.Client.Poll(20000, SelectMode.SelectRead)) return 0;
            IPEndPoint ep = null;
            byte[] data = udp.Receive(ref ep);
            peer = ep;
            Array.Copy(data, buf, Math.Min(data.Length, buf.Length));
            return Math.Min(data.Length, buf.Length);
        }

        void Reply(byte[] frame)
        {
            if (pty != null) pty.Write(frame);
            else if (peer != null) udp.Send(frame, frame.Length, peer);
        }

        void Run()
        {
            byte[] rx = new byte[256];
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0, lastPush = 0;
            while (!stopped)
            {
                int n;
                try { n = Receive(rx); }
                catch (SocketException) { n = 0; }
                catch (ObjectDisposedException) { return; }

                double now = clock.Elapsed.TotalSeconds;
                h.Step(now - last);
                v.Step(now - last);
                last = now;
                if (selfTestUntil > 0 && now >= selfTestUntil) { mode = 0x00; selfTestUntil = 0; }

                for (int i = 0; i < n; i++) inbox.Add(rx[i]);
                while (inbox.Count >= 7)
                {
                    byte[] f = inbox.GetRange(0, 7).ToArray();
                    if (f[0] != 0xFF || f[6] != Sum(f)) { inbox.RemoveAt(0); continue; }   // 找帧头，丢掉校验不对的字节
                    inbox.RemoveRange(0, 7);
                    if (f[1] == address) Handle(f, now);
                }

                // 角度主动返回：每 200 ms 推送水平（02）与垂直（03）角度
                if (angleReturn && now - lastPush >= 0.2)
                {
                    lastPush = now;
                    var (hh, hl) = Unsigned(h.Pos);
                    var (vh, vl) = Signed(v.Pos);
                    Reply(Frame(0xC5, 0x02, hh, hl));
                    Reply(Frame(0xC5, 0x03, vh, vl));
                }
            }
        }

        public void Dispose()
        {
            stopped = true;
            thread.Join();
            udp?.Close();
            pty?.Dispose();
        }

        #endregion

        #region 协议

        static byte Sum(byte[] f) => (byte)(f[1] + f[2] + f[3] + f[4] + f[5]);

        byte[] Frame(byte c1, byte c2, byte d1, byte d2)
        {
            byte[] f = { 0xFF, address, c1, c2, d1, d2, 0 };
            f[6] = Sum(f);
            return f;
        }

        static (byte, byte) Unsigned(double angle)
        {
            int x = (int)Math.Round(angle * 100);
            return ((byte)(x >> 8), (byte)x);
        }

        static (byte, byte) Signed(double angle)
        {
            ushort x = (ushort)(short)Math.Round(angle * 100);
            return ((byte)(x >> 8), (byte)x);
        }

        static double ToUnsigned(byte hi, byte lo) => (hi << 8 | lo) / 100.0;

        static double ToSigned(byte hi, byte lo) => (short)(hi << 8 | lo) / 100.0;

        /// <summary>
        /// 处理一帧：查询按状态应答，控制命令改变状态并原样回显
        /// </summary>
        void Handle(byte[] f, double now)
        {
            byte c1 = f[2], c2 = f[3], d1 = f[4], d2 = f[5];
            switch (c1)
            {
                case 0x00 when c2 == 0x51:   // 查询水平角度
                    var (hh, hl) = Unsigned(h.Pos);
                    Reply(Frame(0x00, 0x59, hh, hl));
                    return;
                case 0x00 when c2 == 0x53:   // 查询垂直角度
                    var (vh, vl) = Signed(v.Pos);
                    Reply(Frame(0x00, 0x5B, vh, vl));
                    return;
                case 0xD0 when c2 == 0x01:   // 查询水平速度：单位 6°/s 的百分之一
                    int s = (int)Math.Round(h.Speed / 6 * 100);
                    Reply(Frame(0xD0, 0x03, (byte)(s >> 8), (byte)s));
                    return;
                case 0xD6:                   // 查询温度
                    Reply(Frame(0xD6, (byte)(Temperature >> 8), (byte)Temperature, 0));
                    return;
                case 0xCD:                   // 查询电压
                    Reply(Frame(0xCD, (byte)(Voltage >> 8), (byte)Voltage, 0));
                    return;
                case 0xE0:                   // 查询工作状态
                    Reply(Frame(0xE0, mode, num1, num2));
                    return;

                case 0x00 when c2 == 0x03:   // 设置预置位
                    presets[d2] = (h.Pos, v.Pos);
                    break;
                case 0x00 when c2 == 0x05:   // 删除预置位
                    presets.Remove(d2);
                    break;
                case 0x00 when c2 == 0x07:   // 调用预置位
                    if (presets.TryGetValue(d2, out var p))
                    {
                        var sp = presetSpeeds.TryGetValue(d2, out var ps) ? ps : (h.Speed, v.Speed);
                        h.To(p.h, sp.Item1);
                        v.To(p.v, sp.Item2);
                    }
                    break;
                case 0x00 when c2 == 0x09 || c2 == 0x0B:   // 辅助电源开/关
                    if (c2 == 0x09) powerOn.Add(d2); else powerOn.Remove(d2);
                    break;
                case 0x00 when c2 == 0x4B:   // 角度模式：水平转到绝对角度
                    h.To(ToUnsigned(d1, d2), h.Speed);
                    break;
                case 0x00:                   // 方向位：右 02 左 04 上 08 下 10，全 0 为停止；速度单位 0.6°/s
                    h.Go((c2 & 0x02) != 0 ? 1 : (c2 & 0x04) != 0 ? -1 : 0, d1 * 0.6);
                    v.Go((c2 & 0x08) != 0 ? 1 : (c2 & 0x10) != 0 ? -1 : 0, d2 * 0.6);
                    break;
                case 0x4B:                   // 水平转到角度，速度字节单位 0.6°/s
                    h.To(ToUnsigned(d1, d2), c2 * 0.6);
                    break;
                case 0x4D:                   // 垂直转到角度
                    v.To(ToSigned(d1, d2), c2 * 0.6);
                    break;
                case 0xC5:                   // 角度主动返回开/关
                    angleReturn = c2 == 0x01;
                    break;
                case 0xF2:                   // 预置位速度（°/s）
                    presetSpeeds[c2] = (d1, d2);
                    break;
                case 0xE4:                   // 预置位水平角度
                case 0xE5:                   // 预置位垂直角度
                    var cur = presets.TryGetValue(c2, out var old) ? old : (h.Pos, v.Pos);
                    presets[c2] = c1 == 0xE4 ? (ToUnsigned(d1, d2), cur.Item2) : (cur.Item1, ToSigned(d1, d2));
                    break;
                case 0xF0:                   // 预置位巡航：开始/暂停/继续/关闭 → 工作模式 06/07/08/09
                    mode = (byte)(0x05 + c2);
                    if (c2 == 0x01) { num1 = d1; num2 = d2; }
                    break;
                case 0xBD:                   // 横滚模式：右/左循环，右/左按角度点动
                    if (c2 == 0x02 || c2 == 0x03) h.Go(c2 == 0x02 ? 1 : -1, h.Speed);
                    else h.To(((h.Pos + (c2 == 0x00 ? 1 : -1) * ToUnsigned(d1, d2)) % 360 + 360) % 360, h.Speed);
                    break;
                case 0xDE:                   // 重启：停止运动，关闭主动返回，自检 2 s
                    h.Go(0, 0);
                    v.Go(0, 0);
                    angleReturn = false;
                    mode = 0x01;
                    selfTestUntil = now + 2;
                    break;
                case 0xDF:                   // 控制命令应答开/关
                    respond = d1 == 0x01;
                    Reply(f);
                    return;
                case 0x9F:                   // 预置位状态上报设置：应答
                    break;
                default:
                    return;
            }
            if (respond) Reply(f);
        }

        #endregion
    }
}
