/*
 * Sends the stored angle for one preset position on either the horizontal or the vertical axis.
 * The constructor calls CalAngleByte on the supplied angle info, and Send later copies H_AngleByte
 * and L_AngleByte into bytes 4 and 5. The command byte is 0xE4 for Horizontal and 0xE5 otherwise.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendPresetOperationWithAngle : BaseCmdExtended<bool>
    {
        public SendPresetOperationWithAngle(PresetConfigInfo presetConfigInfo, int Add = -2) : base(Add)
        {
            this.iPresetConfigInfo = presetConfigInfo;
            // Send reads H_AngleByte and L_AngleByte without calling CalAngleByte again, so this
            // is the only call this class makes.
            iPresetConfigInfo.AngleInfo.CalAngleByte();
        }

        internal PresetConfigInfo iPresetConfigInfo { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // Byte 2 is not inspected here, so a reply to either 0xE4 or 0xE5 passes if the
            // header, Add and the trailing CmdHelper.Sum byte match.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray());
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
            // Any type other than Horizontal, that is Vertical, selects 0xE5.
            buf[2] = iPresetConfigInfo.AngleInfo.EnumAngleType == EnumBaseAngleType.Horizontal ? (byte)0xE4 : (byte)0xE5;
            buf[3] = iPresetConfigInfo.PositionNum;
            buf[4] = iPresetConfigInfo.AngleInfo.H_AngleByte;
            buf[5] = iPresetConfigInfo.AngleInfo.L_AngleByte;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
