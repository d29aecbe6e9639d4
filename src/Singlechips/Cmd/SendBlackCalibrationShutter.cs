/*
 * Opens or closes the lens cover before dark calibration with a 12 09 frame whose byte 2 holds the
 * requested state, and reports the state given in the reply.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 配置执行暗背景校准前镜头盖操作
    /// </summary>
    internal class SendBlackCalibrationShutter : BaseCmd<bool>
    {
        readonly bool isOpen;
        public SendBlackCalibrationShutter(bool isOpen)
        {
            this.isOpen = isOpen;
        }

        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Either state byte is accepted, so the reply for an open request can still report
            // closed.
            return buf.Count >= ReceiveLength && buf[0] == 0x12 && buf[1] == 0x09 && (buf[2] == 0x00 || buf[2] == 0x01);
        }

        internal override bool Handle(List<byte> buf)
        {
            // Returns the reported state, true for 0x01, whatever was requested.
            return buf[2] == 0x01;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x09;
            // 0x01 requests open and 0x00 requests close.
            submittedSendTxt[2] = (byte)(isOpen ? 0x01 : 0x00);
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
