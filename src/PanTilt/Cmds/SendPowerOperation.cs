/*
 * Sends a power open or close request for one power position and reports whether the reply counts
 * as correct. Send puts the operation code in byte 3 and the position in byte 5, leaves byte 4 at
 * zero, and keeps a copy of the frame in SendBuf.
 */
using PanTilt.Enums;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendPowerOperation : BaseCmdExtended<bool>
    {
        public SendPowerOperation(EnumPowerOperate enumPowerOperate, EnumPowerPosition enumPowerPosition, int Add = -2) : base(Add)
        {
            this.iEnumPowerOperate = enumPowerOperate;
            this.iEnumPowerPosition = enumPowerPosition;
        }

        private EnumPowerOperate iEnumPowerOperate;
        private EnumPowerPosition iEnumPowerPosition;

        /// <summary>
        /// Matches replies by length, the 0xFF header, Add and a zero third byte. The checksum is
        /// not checked.
        /// </summary>
        internal override bool Check(List<byte> buf)
        {
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0x00;
        }

        /// <summary>
        /// True only for a Right verdict from PreHandleResponse.
        /// </summary>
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
            buf[2] = 0x00;
            buf[3] = (byte)iEnumPowerOperate;
            buf[5] = (byte)iEnumPowerPosition;
            // The sum covers the zero-filled buffer, including its still-empty last slot.
            buf[SendLength - 1] = PanTilt.Utils.CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
