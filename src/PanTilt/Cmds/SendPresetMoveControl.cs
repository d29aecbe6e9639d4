/*
 * Sends a preset-move control step (start, pause, continue or close) and judges the reply. Send
 * uses command byte 0xF0. Only Start carries the two preset numbers PP_Num1 and PP_Num2, and every
 * other type sends zeros in bytes 4 and 5. Check matches on 0xF0 and also compares the last byte
 * against CmdHelper.Sum.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendPresetMoveControl : BaseCmdExtended<bool>
    {
        public SendPresetMoveControl(PresetMoveControlInfo presetMoveControlInfo, int Add = -2) : base(Add)
        {
            iPresetMoveControlInfo = presetMoveControlInfo;
        }

        internal PresetMoveControlInfo iPresetMoveControlInfo { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // Besides the header, the byte at ReceiveLength - 1 must equal CmdHelper.Sum computed
            // over every byte of the received list.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0xF0 && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray());
        }

        /// <summary>
        /// Returns true only when PreHandleResponse gives Right.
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
            buf[2] = 0xF0;
            buf[3] = (byte)iPresetMoveControlInfo.PresetMoveControlTypeItem;
            // For Pause, Continue or Close, both preset bytes are forced to 0x00 whatever PP_Num1
            // and PP_Num2 hold.
            buf[4] = iPresetMoveControlInfo.PresetMoveControlTypeItem == EnumPresetMoveControlType.Start ? iPresetMoveControlInfo.PP_Num1 : (byte)0x00;
            buf[5] = iPresetMoveControlInfo.PresetMoveControlTypeItem == EnumPresetMoveControlType.Start ? iPresetMoveControlInfo.PP_Num2 : (byte)0x00;
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
