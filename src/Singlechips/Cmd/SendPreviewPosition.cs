/*
 * Sends one 60-byte packet headed 0x12 0x05 0x02 with no parameters. Check matches the reply's
 * first three bytes, and Handle takes the result from status byte 3.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    internal class SendPreviewPosition : BaseCmd<bool>
    {
        internal override int ReceivePackageCount { get { return 1; } }

        internal override int ReceiveLength { get { return 60; } }

        internal override int SendLength { get { return 60; } }

        internal override int Timeout { get { return 1000 * 20; } }

        internal override bool Async { get { return false; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                && buf[1] == 0x05
                && buf[2] == 0x02;
        }

        internal override bool Handle(List<byte> buf)
        {
            // 0: 成功
            // 1: 失败
            return buf[3] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();
            // All bytes apart from the header and the trailer remain zero.
            var bytes = new byte[SendLength];

            bytes[0] = 0x12;
            bytes[1] = 0x05;
            bytes[2] = 0x02;

            bytes[SendLength - 2] = 0xff;
            // The sum covers the three header bytes and the 0xff marker.
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }
      
    }
}
