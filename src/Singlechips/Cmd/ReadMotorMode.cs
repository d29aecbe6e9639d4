/*
 * Reads the motor's working mode with a 12 06 07 01 frame and converts byte 4 of the matching
 * reply into EnumMotorMode.
 */
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 驱动电机工作模式
    /// </summary>
    public class ReadMotorMode : BaseCmd<EnumMotorMode>
    {
        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 5000;
        internal override int RepeatCount => 1;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Byte 3 must be 0x01, the same value Send places there.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x07 && buf[3] == 0x01)
            {
                return true;
            }
            return false;
        }

        internal override EnumMotorMode Handle(List<byte> buf)
        {
            var readData = buf[4];
            // The byte is parsed from its decimal text. A numeric string parses to that value even
            // when no member is defined for it, and a failed parse leaves the enum's default.
            Enum.TryParse(readData.ToString(), out EnumMotorMode mode);
            return mode;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x07;
            submittedSendTxt[3] = 0x01;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt); //加校验位 
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
