/*
 * Starts a dark-background calibration measurement with a 12 06 00 frame marked 0x02 in byte 7,
 * and waits for a reply with the same mark.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 配置执行暗背景校准测量
    /// </summary>
    internal class SendBlackCalibrationMeasure : BaseCmd<bool>
    {
        #region 通讯属性
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        /// <summary>
        /// 1920000 ms is 32 minutes.
        /// </summary>
        internal override int Timeout => 1920000;// 1000均值x Nx2.8+ (大于0） Tms
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int RepeatCount => 1;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Byte 4 must be 0x00. The measurement-complete read accepts this header only with
            // byte 4 set to 0x01 or 0x02, so the two never match the same frame.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x00 && buf[4] == 0x00 && buf[7] == 0x02)
            {
                return true;
            }
            return false;
        }

        internal override bool Handle(List<byte> buf)
        {
            // A matching frame is itself the success signal; its contents are not inspected
            // further.
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x00;
            submittedSendTxt[7] = 0x02;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
