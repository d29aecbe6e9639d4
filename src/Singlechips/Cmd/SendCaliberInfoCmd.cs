/*
 * Writes a calibration structure to the device. The structure is turned into bytes, split into
 * pieces, and each piece is sent in its own 12 03 00 frame. An extra frame with index 0xFF follows
 * the data frames, and any reply headed 12 03 00 is treated as success.
 */
using Singlechips.Structs;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 下发定标信息
    /// </summary>
    internal class SendCaliberInfoCmd : BaseCmd<bool>
    {
        /// <summary>
        /// Supplied once at construction; Send serialises it again on every call.
        /// </summary>
        private StructCaliberInfo caliberInfo;

        public SendCaliberInfoCmd(StructCaliberInfo caliberInfo)
        {
            this.caliberInfo = caliberInfo;
        }

        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 10000;
        #endregion
        internal override bool Check(List<byte> buf)
        {
            // Only the header is checked, so any 12 03 00 frame counts as the acknowledgement.
            return buf[0] == 0x12 && buf[1] == 0x03 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var buf = StructHelper.ToBytes(caliberInfo);
            // The pieces are requested at size 50. Copied from byte 7, a 50-byte piece ends at
            // byte 56, before the 0xFF at byte 58.
            CmdHelper.SubPackage(50, buf, out List<byte[]> data);//已经算好校验
            // Runs one step past the last piece to add a closing frame. Three pieces give frames
            // indexed 0, 1, 2, then 0xFF.
            for (int si = 0; si <= data.Count; si++)
            {
                var submittedSendTxt = new byte[SendLength];
                submittedSendTxt[0] = 0x12;
                submittedSendTxt[1] = 0x03;//0x03
                submittedSendTxt[2] = 0x00;
                submittedSendTxt[3] = 0x00;
                // Data frames carry their zero-based index, and the closing frame carries 0xFF
                // instead.
                submittedSendTxt[4] = (byte)(si==data.Count?0xFF:si);
                // The closing frame has no payload, so its bytes 7 onward stay zero apart from the
                // trailer.
                if (si < data.Count)
                    data[si].CopyTo(submittedSendTxt, 7);
                submittedSendTxt[SendLength - 2] = 0xFF;
                submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
                mWaitSendBuffer.Add(submittedSendTxt);
            }
            return mWaitSendBuffer;
        }
    }
}
