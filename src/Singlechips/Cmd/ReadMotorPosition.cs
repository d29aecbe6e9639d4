/*
 * Reads the motor position with a 12 05 04 01 frame and returns the float carried in the matching
 * reply.
 */
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取电机位置
    /// </summary>
    internal class ReadMotorPosition : BaseCmd<float>
    {
        #region 通讯属性

        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        /// <summary>
        /// 20000 ms, so a caller may wait up to 20 s for this reply.
        /// </summary>
        internal override int Timeout => 20000;
        internal override bool Async => false;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            if (buf[0] == 0x12 && buf[1] == 0x05 && buf[2] == 0x04
                && buf[3] == 0x01)
            {
                return true;
            }
            return false;
        }

        internal override float Handle(List<byte> buf)
        {
            // The float occupies bytes 6 to 9 in the machine's byte order; bytes 4 and 5 are not
            // read.
            return System.BitConverter.ToSingle(buf.ToArray(), 6);
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x05;
            submittedSendTxt[2] = 0x04;
            submittedSendTxt[3] = 0x01;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
