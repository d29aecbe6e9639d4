/*
 * Reads acquisition parameters with a single 12 06 03 01 frame and decodes fixed offsets of the
 * matching reply into a StructGrabParams.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    public class ReadGrabParams : BaseCmd<StructGrabParams>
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
            // Byte 3 must be 0x01, as written in Send, besides the three header bytes.
            if (buf[0] == 0x12 && buf[1] == 0x06 && buf[2] == 0x03 && buf[3] == 0x01)
            {
                return true;
            }
            return false;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var submittedSendTxt = new byte[SendLength];
            submittedSendTxt[0] = 0x12;
            submittedSendTxt[1] = 0x06;
            submittedSendTxt[2] = 0x03;
            submittedSendTxt[3] = 0x01;
            submittedSendTxt[SendLength - 2] = 0xFF;
            submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
            mWaitSendBuffer.Add(submittedSendTxt);
            return mWaitSendBuffer;
        }

        internal override StructGrabParams Handle(List<byte> buf)
        {
            // Fields are packed without gaps: a float at bytes 4 to 7, an int at 8 to 11, one byte
            // at 12 and a float at 13 to 16. BitConverter reads them in the machine's byte order.
            var data = buf.ToArray();
            return new StructGrabParams()
            {
                AcquisitionFrameRate = System.BitConverter.ToSingle(data, 4),
                SpatialPixel = System.BitConverter.ToInt32(data, 8),
                SpatialBinning = data[12],
                OutSideDistance = System.BitConverter.ToSingle(data, 13)
            };
        }
    }
}
