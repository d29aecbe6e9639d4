/*
 * Writes a StructLensLenght to the device. The struct is turned into bytes and split into 50-byte
 * pieces, and each piece goes in its own 60-byte packet numbered in byte 4. One extra packet
 * marked 0xFF with no payload follows. A reply whose status byte is zero counts as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Enums;
using Singlechips.Structs;
using static Singlechips.Cmd.CmdHelper;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 设置镜头系数
    /// </summary>
    internal class SendLaserCoefficient : BaseCmd<bool>
    {
        public SendLaserCoefficient(StructLensLenght lensLenght)
        {
            this._lensLenght = lensLenght;
        }
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 2000;
        internal override int RepeatCount => 1;
        internal override bool Async => false;

        private StructLensLenght _lensLenght;

        /// <summary>
        /// 设置镜头系数
        /// </summary>
        internal override bool Check(List<Byte> buf)
        {
            // Byte 3 is 0x00 for this write and 0x01 for ReadLaserCoefficient, which shares the
            // first three header bytes.
            return buf[0] == 0x12 && buf[1] == 0x02 && buf[2] == 0x01 && buf[3] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> sendList = new List<byte[]>();
            byte[] bytes = _lensLenght.ToBytes();
            CmdHelper.SubPackage(50, bytes, out List<byte[]> buffers);
            // The loop runs one step past the last buffer: with 3 buffers it sends packets indexed
            // 0, 1 and 2, then one indexed 0xFF.
            for (var i = 0; i <= buffers.Count; i++)
            {
                byte[] cmd = new byte[SendLength];
                cmd[0] = 0x12;
                cmd[1] = 0x02;
                cmd[2] = 0x01;
                cmd[4] = (byte)(i == buffers.Count ? 0xFF : i);
                if (i < buffers.Count)
                    buffers[i].CopyTo(cmd, 5);
                cmd[SendLength - 2] = 0xFF;
                cmd[SendLength - 1] = CmdHelper.Sum(cmd);
                sendList.Add(cmd);
            }
            return sendList;
        }
    }
}
