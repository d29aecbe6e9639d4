/*
 * Enables or disables device responses by sending command byte 0xDF with the chosen state in byte
 * 4. The constructor is internal, so only code in this assembly can create the command.
 */
using System.Collections.Generic;
using System.Linq;
using PanTilt.Enums;

namespace PanTilt.Cmds
{
    public class SendSetResponseState : BaseCmdExtended<bool>
    {
        internal SendSetResponseState(EnumDeviceResponseTypeToSet enumResponseType, int add = -2) : base(add)
        {
            ResponseType = enumResponseType;
        }
        public EnumDeviceResponseTypeToSet ResponseType { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // Only the length, 0xFF and Add are tested, so any reply from this address passes,
            // whatever its command byte.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add;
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
            buf[2] = 0xDF;
            // Enable writes 0x01 and Disable writes 0x00, while byte 3 stays zero.
            buf[4] = (byte)ResponseType;
            buf[SendLength - 1] = PanTilt.Utils.CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
