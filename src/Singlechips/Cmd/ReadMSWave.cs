/*
 * Reads the full-spectrum baseline structure in slices. Send emits one 12 08 01 request per 50
 * payload bytes, with the index in byte 4. Handle gathers bytes 7 to 56 of each matching reply in
 * instance state until the structure's marshalled size is reached, then converts them with
 * StructHelper.ToStruct.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取全光谱基线校准信息
    /// </summary>
    internal class ReadMSWave : BaseCmd<StructMSWave>
    {
        #region 通讯属性

        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 10000;
        internal override int RepeatCount => 1;

        internal override bool Async => false;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            if (buf[0] == 0x12 && buf[1] == 0x08 && buf[2] == 0x01)
            {
                return true;
            }
            return false;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var size = Marshal.SizeOf(default(StructMSWave));
            // Whole 50-byte slices rounded up: a 200-byte structure gives exactly 4 requests.
            var packageCount = (size % (SendLength - 10)) == 0 ? size / (SendLength - 10) : size / (SendLength - 10) + 1;
            for (int i = 0; i < packageCount; i++)
            {
                var submittedSendTxt = new byte[SendLength];
                submittedSendTxt[0] = 0x12;
                submittedSendTxt[1] = 0x08;
                submittedSendTxt[2] = 0x01;//0x01
                // Byte 3 is left at its default 0, the same value the other slice reads write
                // explicitly.
                submittedSendTxt[4] = (byte)i;
                submittedSendTxt[SendLength - 2] = 0xFF;
                // The byte sum is cast down to its low 8 bits. For slice 0, 0x12 + 0x08 + 0x01 +
                // 0xFF = 282, and 282 - 256 = 26, giving 0x1A.
                submittedSendTxt[SendLength - 1] = (byte)submittedSendTxt.Sum(x => x);
                mWaitSendBuffer.Add(submittedSendTxt);
            }
            return mWaitSendBuffer;
        }

        internal override int ReceivePackageCount => 1;

        internal override StructMSWave Handle(List<byte> buf)
        {
            var size = Marshal.SizeOf(default(StructMSWave));
            // 50 payload bytes per reply, starting at byte 7.
            ReceivedData.AddRange(buf.Skip(7).Take(ReceiveLength - 10));//移除多余空值
            // Replies before the completing one fall through to the default value.
            if (ReceivedData.Count >= size)
            {
                return StructHelper.ToStruct<StructMSWave>(ReceivedData.ToArray());
            }
            return default;
        }
        /// <summary>
        /// Kept for the life of the instance with no reset, so each full read needs a new instance.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<byte>();
    }
}
