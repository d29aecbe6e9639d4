/*
 * Sends one 60-byte packet with header 0x12 0x06 0x02 0x00 and a connection byte taken from the
 * enum passed to the constructor. A reply is accepted when its first four bytes match that header.
 * Handle then always reports true, so success depends on Check alone.
 */
using System.Collections.Generic;
using Singlechips.Enums;

namespace Singlechips.Cmd
{
    internal class SendConnectionType : BaseCmd<bool>
    {
        private readonly EnumConnectionType connectionType;

        public SendConnectionType(EnumConnectionType connectionType) {
            this.connectionType = connectionType;
        }

        internal override int ReceivePackageCount { get { return 1; } }

        internal override int ReceiveLength { get { return 60; } }

        internal override int SendLength { get { return 60; } }

        internal override int Timeout { get { return 2000; } }

        internal override bool Async { get { return false; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                && buf[1] == 0x06
                && buf[2] == 0x02
                && buf[3] == 0x00;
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
            bytes[2] = 0x02;
            bytes[3] = 0x00;
            // PC_IN maps to 0x00, and every other enum value maps to 0x01.
            bytes[4] = (byte)( connectionType == EnumConnectionType.PC_IN ? 0x00 : 0x01);

            bytes[SendLength - 2] = 0xff;
            // Computed last, so it covers the header, the connection byte and the 0xff marker at
            // SendLength - 2.
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }


    }
}
