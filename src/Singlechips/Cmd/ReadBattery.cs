/*
 * Asks the device for battery status with one 60-byte frame headed 12 06 04, and decodes the
 * 60-byte reply carrying the same header into a Battery.
 */
using Singlechips.Entities;
using Singlechips.Enums;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取电池信息
    /// </summary>
    internal class ReadBattery : BaseCmd<Battery>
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
            // Only the three header bytes are compared, so any frame starting 12 06 04 counts as
            // this command's reply.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x04)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Byte 3 is cast straight to the state enum, and bytes 4 to 7 are read as a float in the
        /// machine's byte order. Bytes 25 and 26 give the two learning flags, each true only when
        /// the byte equals 0x55.
        /// </summary>
        internal override Battery Handle(List<byte> buf)
        {
            return new Battery()
            {
                State = (EnumBatteryState)buf[3],
                ElectricityLevel = System.BitConverter.ToSingle(buf.ToArray(), 4),
                ChargingLearningCompletion = buf[25] == 0x55,
                DischargeLearningCompletion = buf[26] == 0x55
            };
        }

        internal override List<byte[]> Send()
        {
            var mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x04;
            submittedSendTxt[SendLength - 2] = 0xFF;
            // The checksum is passed the whole frame, including the 0xFF just written, so this
            // write has to come last.
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }
    }
}
