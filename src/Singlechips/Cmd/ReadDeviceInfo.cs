/*
 * Reads the device information structure in slices. Send emits one AA 0A request per 50 payload
 * bytes, with the slice index in byte 2. Handle appends each reply's payload to instance state and
 * converts the bytes with StructHelper.ToStruct once the structure's marshalled size is reached.
 * Until then each call returns the default structure.
 */
using Singlechips.Entities;
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取仪器基本信息
    /// </summary>
    internal class ReadDeviceInfo : BaseCmd<StructDeviceInfo>
    {
        #region 通讯属性

        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;
        internal override int RepeatCount => 1;
        internal override bool Async => false;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            // Only two header bytes are compared, so replies for every slice index match.
            if (buf[0] == 0xAA && buf[1] == 0x0A)
            {
                return true;
            }
            return false;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var size = Marshal.SizeOf(default(StructDeviceInfo));
            // Same rounding up as the other slice reads: a 100-byte structure gives exactly 2
            // requests, and a 101-byte one gives 3.
            var packageCount = (size % (SendLength - 10)) == 0 ? size / (SendLength - 10) : size / (SendLength - 10) + 1;
            for (int i = 0; i < packageCount; i++)
            {

                var submittedSendTxt = new byte[SendLength];
                submittedSendTxt[0] = 0xAA;
                submittedSendTxt[1] = 0x0A;
                // Here the slice index sits in byte 2, not in byte 4 as in the 12-headed slice
                // reads.
                submittedSendTxt[2] = (byte)i;
                submittedSendTxt[SendLength - 2] = 0xFF;
                submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
                mWaitSendBuffer.Add(submittedSendTxt);
            }
            return mWaitSendBuffer;

        }

        /// <summary>
        /// Accumulates across Handle calls and is not cleared here, so each full read needs a fresh
        /// instance.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<byte>();

        internal override StructDeviceInfo Handle(List<byte> buf)
        {
            StructDeviceInfo defaultTemp = default;
            var size = Marshal.SizeOf(defaultTemp);
            // Payload starts at byte 5 in these replies, not 7; 50 bytes are taken, ending at byte
            // 54.
            ReceivedData.AddRange(buf.Skip(5).Take(ReceiveLength - 10));
            if (ReceivedData.Count >= size)
            {
                return StructHelper.ToStruct<StructDeviceInfo>(ReceivedData.ToArray());
            }
            return defaultTemp;
        }
    }
}
