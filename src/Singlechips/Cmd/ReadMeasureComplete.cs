/*
 * Waits for the device's measurement-complete frame without sending anything, and turns byte 4 of
 * that frame into a completion status.
 */
using Singlechips.Enums;
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取测量完成信息
    /// </summary>
    internal class ReadMeasureComplete : BaseCmd<EnumGrabCompleteStatus>
    {
        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        /// <summary>
        /// Zero send length and an empty Send list mean nothing is transmitted; the 60-byte reply
        /// is only listened for.
        /// </summary>
        internal override int SendLength => 0;
        internal override int Timeout => 1000;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Byte 4 must be 0x01 or 0x02. A 12 06 00 frame with byte 4 equal to 0x00 therefore
            // does not match here.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x00 && (buf[4] == 0x01 || buf[4] == 0x02))
            {
                return true;
            }
            return false;
        }

        internal override EnumGrabCompleteStatus Handle(List<byte> buf)
        {
            Console.WriteLine("====="+buf[4]);
            // 0x01 maps to DataAndMotorCompletion, and 0x02, the only other value Check lets
            // through, maps to Failed.
            return buf[4] == 0x01 ? EnumGrabCompleteStatus.DataAndMotorCompletion : EnumGrabCompleteStatus.Failed;
        }

        internal override List<byte[]> Send()
        {
            return new List<byte[]>();
        }
    }
}
