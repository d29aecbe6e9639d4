/*
 * Reads the calibration structure from the device in slices. Send builds one 12 03 01 request per
 * 50 payload bytes of the structure, with the slice index in byte 4. Each reply given to Handle
 * adds its payload to instance state, and once the structure's marshalled size is reached the
 * bytes are converted with StructHelper.ToStruct.
 */
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 读取定标信息
    /// </summary>
    internal class ReadCaliberInfo : BaseCmd<StructCaliberInfo>
    {
        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 10000;
        #endregion

        internal override bool Check(List<byte> buf)
        {
            if (buf[0] == 0x12 && buf[1] == 0x03 && buf[2] == 0x01)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds payload across Handle calls for this instance and is never cleared here, so a
        /// second read on the same instance starts with the first read's bytes.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<byte>();

        internal override StructCaliberInfo Handle(List<byte> buf)
        {
            StructCaliberInfo defaultTemp = default;
            var size = Marshal.SizeOf(defaultTemp);
            // Each reply carries ReceiveLength - 10 = 50 payload bytes, taken from bytes 7 to 56.
            ReceivedData.AddRange(buf.Skip(7).Take(ReceiveLength - 10));
            // Every reply before the one that completes the structure returns the default value.
            if (ReceivedData.Count >= size)
            {
                return StructHelper.ToStruct<StructCaliberInfo>(ReceivedData.ToArray());
            }
            return defaultTemp;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> mWaitSendBuffer = new List<byte[]>();
            var size = Marshal.SizeOf(default(StructCaliberInfo));
            // Rounds up to whole frames of 50 payload bytes. A 120-byte structure gives 120 / 50 =
            // 2 with remainder 20, so 3 requests.
            var packageCount = (size % (SendLength - 10)) == 0 ? size / (SendLength - 10) : size / (SendLength - 10) + 1;
            for (int i = 0; i < packageCount; i++)
            {
                var submittedSendTxt = new byte[SendLength];
                submittedSendTxt[0] = 0x12;
                submittedSendTxt[1] = 0x03;//0x03
                submittedSendTxt[2] = 0x01;//0x01
                submittedSendTxt[3] = 0x00;
                // Byte 4 holds the zero-based slice index, so the requests are numbered 0, 1, 2
                // and so on.
                submittedSendTxt[4] = (byte)i;
                submittedSendTxt[SendLength - 2] = 0xFF;
                submittedSendTxt[SendLength - 1] = CmdHelper.Sum(submittedSendTxt);//加校验位,#1#区分信道
                mWaitSendBuffer.Add(submittedSendTxt);
            }
            return mWaitSendBuffer;
        }
    }
}
