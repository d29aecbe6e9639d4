/*
 * Switches a light source with one 38-byte packet: byte 1 is 0x02 to open and 0x03 to close,
 * between fixed 0x01 bytes at 0 and 2. Check accepts a full-length reply carrying either code, and
 * Handle reports which one came back.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    internal class SendLamp : BaseCmd<bool>
    {
        /// <summary>
        /// 是否打开光源
        /// </summary>
        private readonly bool isOpen = false;

        public SendLamp(bool isOpen) {
            this.isOpen = isOpen;
        }

        internal override int ReceiveLength { get { return 38; } }

        internal override int SendLength { get { return 38; } }

        internal override int Timeout { get { return 500; } }

        internal override bool Async { get { return false; } }

        internal override int ReceivePackageCount { get { return 1; } }

        internal override bool Check(List<byte> buf)
        {
            // Checking the count first lets a short reply fail before any index past its end is
            // read.
            return buf.Count >= ReceiveLength
                && buf[0] == 0x01
                && buf[2] == 0x01
                && (buf[1] == 0x02 || buf[1] == 0x03);
        }

        internal override bool Handle(List<byte> buf)
        {
            // True only for the open code 0x02, so an echoed close code (0x03) gives false.
            return buf[1] == 0x02;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();
            var bytes = new byte[SendLength];
            bytes[0] = 0x01;
            bytes[1] = isOpen ? (byte)0x02 : (byte)0x03;
            bytes[2] = 0x01;

            bytes[SendLength - 2] = 0xff;
            // With SendLength 38, the marker sits at byte 36 and the sum at byte 37.
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }
    }
}
