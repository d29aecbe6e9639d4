/*
 * Requests an object-distance measurement with one 60-byte request and decodes the single matching
 * reply as a float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Singlechips.Cmd.CmdHelper;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 测量物距
    /// </summary>
    internal class ReadLaserDistance : BaseCmd<float>
    {
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;
        internal override bool Async => false;

        /// <summary>
        /// 测距
        /// </summary>
        internal override bool Check(List<Byte> buf)
        {
            // Send sets only bytes 0 and 1, so bytes 2 and 3 of the request are zero, and the
            // reply must echo all four bytes.
            return buf[0] == 0x12 && buf[1] == 0x01 && buf[2] == 0x00 && buf[3] == 0x00;
        }

        internal override float Handle(List<Byte> buf)
        {
            // Byte 6 is a status byte. If it is 0x00, the float is read from bytes 7 to 10 in
            // machine byte order. Any other value gives 0f, which looks the same as a measured
            // zero.
            if (buf[6] == 0x00)
                return BitConverter.ToSingle(buf.ToArray(), 7);
            else
                return 0f;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> sendList = new List<byte[]>();
            byte[] cmd = new byte[SendLength];
            cmd[0] = 0x12;
            cmd[1] = 0x01;
            cmd[SendLength - 2] = 0xFF;
            cmd[SendLength - 1] = CmdHelper.Sum(cmd);
            sendList.Add(cmd);
            return sendList;
        }
    }
}
