/*
 * Requests the chip serial number with a frame headed BB F1 00, and turns 12 bytes of the matching
 * reply into a hex string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取芯片SN
    /// </summary>
    internal class ReadChipSN : BaseCmd<string>
    {
        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 200;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // The length test comes first, so a window shorter than a frame is rejected before
            // bytes 0 and 1 are indexed.
            if (buf.Count < ReceiveLength || buf[0] != 0xBB || buf[1] != 0xF1)
                return false;
            return true;
        }

        internal override string Handle(List<byte> buf)
        {
            // Bytes 4 to 15 become dash-separated hex pairs, the dashes are removed and leading
            // '0' characters are trimmed. For example, 00 00 1A 2B followed by eight more bytes
            // gives a string starting "1A2B".
            return System.BitConverter.ToString(buf.ToArray(), 4, 12).Replace("-", "").TrimStart('0');
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0xBB;
            submittedSendTxt[1] = 0xF1;
            submittedSendTxt[2] = 0x00;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
