/*
 * Switches battery charging or discharging with a 12 06 08 frame whose byte 3 carries the choice,
 * and reads the outcome from byte 3 of the matching reply.
 */
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 配置电池的充放电
    /// </summary>
    public class SendBattery : BaseCmd<bool>
    {
        /// <summary>
        /// Chosen at construction and written into every frame Send builds.
        /// </summary>
        private bool discharge;

        public SendBattery(bool discharge)
        {
            this.discharge = discharge;
        }

        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 500;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Any 12 06 08 frame matches, whatever byte 3 holds.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x08)
            {
                return true;
            }
            return false;
        }

        internal override bool Handle(List<byte> buf)
        {
            // True only when reply byte 3 is 0x01; any other value reads as false.
            return buf[3] == 0x01;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x08;
            // 0x01 asks for discharge and 0x00 for charge.
            submittedSendTxt[3] = (byte)(discharge ? 0x01: 0x00);
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
