/*
 * Requests focus parameters with one packet headed 0x12, 0x00, 0x01, 0x00, and returns two raw
 * bytes from the reply.
 */
using System.Collections.Generic;
using System.Linq;
using static Singlechips.Cmd.CmdHelper;

namespace Singlechips.Cmd.Lens
{
    internal class ReadLensFocusParameters : BaseCmd<byte[]>
    {
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;
        internal override bool Async => false;
        /// <summary>
        /// 镜头电机指令检查
        /// </summary>
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x00 && buf[2] == 0x01 && buf[3] == 0x00;
        }

        internal override byte[] Handle(List<byte> buf)
        {
            // Bytes 7 and 8 are copied as they are, with no check of status byte 6 and no
            // conversion to a number.
            return new byte[]
            {
                buf[7],
                buf[8]
            };
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> sendList = new List<byte[]>();
            byte[] cmd = new byte[SendLength];
            cmd[0] = 0x12;
            // Only bytes 0 and 2 need to be set. Bytes 1 and 3 stay zero from allocation, which
            // matches what Check expects.
            cmd[2] = 0x01;
            cmd[SendLength - 2] = 0xFF;
            cmd[SendLength - 1] = CmdHelper.Sum(cmd);
            sendList.Add(cmd);
            return sendList;
        }
    }
}
