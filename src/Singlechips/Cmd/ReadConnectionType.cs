/*
 * Asks which connection type the device reports. It sends a 12 06 02 01 frame and maps byte 4 of
 * the matching reply to EnumConnectionType.
 */
using Singlechips.Entities;
using Singlechips.Enums;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取单片机是否连接上电机
    /// </summary>
    internal class ReadConnectionType : BaseCmd<EnumConnectionType>
    {
        #region 通讯属性

        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;

        internal override bool Async => false;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 must also be 0x01, the same value Send writes there, so a 12 06 02 frame with
            // any other byte 3 is not taken as this reply.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x02
                && buf[3] == 0x01)
            {
                return true;
            }
            return false;
        }

        internal override EnumConnectionType Handle(List<byte> buf)
        {
            // Only 0x00 maps to PC_IN; every other byte, not just 0x01, maps to PC_OUT.
            return buf[4] == 0x00 ? EnumConnectionType.PC_IN : EnumConnectionType.PC_OUT;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x02;
            submittedSendTxt[3] = 0x01;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
