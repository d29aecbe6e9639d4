/*
 * Sends the horizontal and vertical travel speeds for one preset position. Send converts both
 * speeds from PresetConfigInfo with Convert.ToByte and uses command byte 0xF2. Check matches only
 * the header and 0xF2, with no checksum test.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendPresetSpeed : BaseCmdExtended<bool>
    {
        public SendPresetSpeed(PresetConfigInfo presetConfigInfo, int Add = -2) : base(Add)
        {
            iPresetConfigInfo = presetConfigInfo;
        }

        PresetConfigInfo iPresetConfigInfo { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // SendPresetStayTime uses the same 0xF2 test, so replies to the two commands are not
            // told apart.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0xF2;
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
            buf[2] = 0xF2;
            buf[3] = iPresetConfigInfo.PositionNum;
            // Convert.ToByte throws OverflowException if a speed is below 0 or above 255, and the
            // value is not scaled here.
            buf[4] = Convert.ToByte(iPresetConfigInfo.H_Speed);
            buf[5] = Convert.ToByte(iPresetConfigInfo.V_Speed);
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
