/*
 * Sends one 38-byte packet where byte 1 is 0x05 when isSci is set and 0x04 otherwise, framed by
 * 0x01 at bytes 0 and 2. Check accepts a full-length reply carrying either code. Handle returns
 * true for any reply that passed Check, without telling the two codes apart.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 拍照指令
    /// </summary>
    public class SendPick : BaseCmd<bool>
    {
        /// <summary>
        /// 是否为定向光合采
        /// </summary>
        private readonly bool isSci = false;

        public SendPick(bool isSci) {
            this.isSci = isSci;
        }

        internal override int ReceiveLength { get { return 38; } }

        internal override int SendLength { get { return 38; } }

        internal override int Timeout { get { return 1000; } }

        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }

        internal override bool Check(List<byte> buf)
        {
            // Testing the count first keeps a short reply from being indexed past its end.
            return buf.Count >= ReceiveLength
                && buf[0] == 0x01
                && buf[2] == 0x01
                && (buf[1] == 0x04 || buf[1] == 0x05);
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
            bytes[1] = isSci ? (byte)0x05 : (byte)0x04;
            bytes[2] = 0x01;

            bytes[SendLength - 2] = 0xff;
            // With 38 bytes, the marker is at byte 36 and the sum at byte 37.
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }
    }
}
