/*
 * Sends one 60-byte packet headed 0x12 0x06 0x0A with the usual 0xff marker and sum. It accepts a
 * full-length reply that repeats the header and has 0xff at byte 58. Handle always returns true.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    public class SendInternalWhiteCalibration : BaseCmd<bool>
    {
        internal override bool Async { get { return false; } }
        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 5000; } }

        internal override bool Check(List<byte> buf)
        {
            // The length test comes first, so a buffer shorter than 60 bytes gives false through
            // short-circuit evaluation instead of an out-of-range index.
            return buf.Count >= ReceiveLength
                 && buf[0] == 0x12
                 && buf[1] == 0x06
                 && buf[2] == 0x0A
                 && buf[ReceiveLength-2] == 0xff;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();
            var bytes = new byte[SendLength];
            bytes[0] = 0x12;
            bytes[1] = 0x06;
            bytes[2] = 0x0A;

            bytes[SendLength - 2] = 0xff;
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);
            bufferList.Add(bytes);
            return bufferList;
        }


    }
}
