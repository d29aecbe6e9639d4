/*
 * Sends a stop frame whose bytes from index 2 up to the checksum are all zero, and checks the
 * reply. Check accepts 0x00 in byte 2, the same test SendMoveWithSpeed uses, so replies to these
 * two commands are not told apart.
 */
using PanTilt.Enums;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendStop : BaseCmdExtended<bool>
    {
        public SendStop(int Add=-2) : base(Add) { }
        internal override bool Check(List<byte> buf)
        {
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            if (preHandleResponseResult == EnumDeviceResponseResult.Right)
            {
                return true;
            }
            return false;
        }

        internal override List<byte[]> Send()
        {
            var reList = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0xFF;
            buf[1] = (byte)Add;
            // Only the header and Add are set, so the checksum covers 0xFF, Add and zeros.
            buf[SendLength - 1] = PanTilt.Utils.CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
