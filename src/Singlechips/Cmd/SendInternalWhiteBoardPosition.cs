/*
 * Sends one 38-byte packet headed 0x01 0x06, with a 16-bit position at bytes 2 and 3 and 0xff at
 * byte 36. It calls no CmdHelper.Sum, so byte 37 stays zero. The reply is accepted when bytes 0, 1
 * and 36 hold the same values, and Handle always returns true.
 */
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    public class SendInternalWhiteBoardPosition : BaseCmd<bool>
    {
        ushort _position;
        public SendInternalWhiteBoardPosition(ushort position)
        {
            _position = position;
        }

        internal override bool Async { get { return false; } }
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 38; } }
        internal override int SendLength { get { return 38; } }
        internal override int Timeout { get { return 1000; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x01
                && buf[1] == 0x06
                && buf[36] == 0xff;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();
            var bytes = new byte[SendLength];
            bytes[0] = 0x01;
            bytes[1] = 0x06;
            // The ushort fills exactly bytes 2 and 3, in the host's byte order; the bytes between
            // it and 36 stay zero.
            BitConverter.GetBytes(_position).CopyTo(bytes, 2);
            bytes[36] = 0xff;
            bufferList.Add(bytes);
            return bufferList;
        }

    }
}
