/*
 * Moves a motor by packing a position and a speed, both floats, into one 60-byte packet headed
 * 0x12 0x05 0x04 0x00. Check requires the same four header bytes, so byte 3 of the reply must be
 * zero. Handle then reads the outcome from byte 4, not from byte 3 as the other 0x12 0x05 commands
 * do.
 */
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    // 电机控制
    internal class SendMotorPosition : BaseCmd<bool>
    {
        // 控制位置
        private float position;

        // 控制速度
        private float speed;

        public SendMotorPosition(float position, float speed)
        {
            this.position = position;
            this.speed = speed;
        }

        internal override int ReceivePackageCount { get { return 1; } }

        internal override int ReceiveLength { get { return 60; } }

        internal override int SendLength { get { return 60; } }

        internal override int Timeout { get { return 1000 * 20; } }

        internal override bool Async { get { return false; } }

        // 返回数据确认
        internal override bool Check(List<byte> buf)
        {
           return      buf[0] == 0x12
                    && buf[1] == 0x05
                    && buf[2] == 0x04
                    && buf[3] == 0x00;
        }

        // 返回数据处理
        internal override bool Handle(List<byte> buf)
        {
            // 0: 成功
            // 1: 失败
            return  buf[4] == 0x00;
        }

        // 命令数据
        internal override List<byte[]> Send()
        {
            List<byte[]> bufferList = new List<byte[]>();

            // 填充命令包数据

            var bytes = new byte[SendLength];

            bytes[0] = 0x12;
            bytes[1] = 0x05;
            bytes[2] = 0x04;
            bytes[3] = 0x00;

            // Each float takes four bytes in the host's byte order: position at bytes 6 to 9,
            // speed at bytes 10 to 13. Bytes 4 and 5 stay zero.
            BitConverter.GetBytes(this.position).CopyTo(bytes, 6);
            BitConverter.GetBytes(this.speed).CopyTo(bytes, 10);

            bytes[SendLength - 2] = 0xff;
            // Summed after both floats are written, so a change to either value changes the sum.
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }
   
    }
}
