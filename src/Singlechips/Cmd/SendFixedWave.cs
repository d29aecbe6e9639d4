/*
 * Sends a StructFixedWave as a numbered run of 60-byte packets. StructHelper turns the struct into
 * bytes, CmdHelper.SubPackage splits them with size 50, and each piece goes into a packet headed
 * 0x12 0x07 0x00 0x00. One extra packet with 0xff as its sequence byte closes the run. A reply is
 * accepted on its first three bytes, and Handle always returns true.
 */
using System;
using System.Collections.Generic;
using Singlechips.Structs;

namespace Singlechips.Cmd
{
    // 发送固定波长
    internal class SendFixedWave : BaseCmd<bool>
    {
        // 固定波长内容
        StructFixedWave fixedWave;

        public SendFixedWave(StructFixedWave fixedWave)
        {
            this.fixedWave = fixedWave;
        }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 1000 * 10; } }
        internal override int RepeatCount { get { return 1; } }
        internal override bool Async { get { return false; } }

        // 返回数据确认
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                  && buf[1] == 0x07
                  && buf[2] == 0x00;
        }

        // 返回数据处理
        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        // 命令数据
        internal override List<byte[]> Send()
        {
            List<byte[]> bufferList = new List<byte[]>();
            byte[] structToBytes = StructHelper.ToBytes(this.fixedWave);
            List<byte[]> chunks = new List<byte[]>();
            CmdHelper.SubPackage(50, structToBytes, out chunks);
            // Using <= adds the closing packet: two chunks give sequence bytes 0 and 1, then 0xff.
            for (int index = 0; index <= chunks.Count; ++index)
            {
                byte[] bytes = new byte[SendLength];
                bytes[0] = 0x12;
                bytes[1] = 0x07;
                bytes[2] = 0x00;
                bytes[3] = 0x00;
                bytes[4] = index == chunks.Count ? (byte) 0xff : (byte) index;
                if (index < chunks.Count)
                    chunks[index].CopyTo(bytes, 7);
                bytes[SendLength - 2] = 0xff;
                // Summed last, after the payload and the 0xff marker are written.
                bytes[SendLength - 1] = CmdHelper.Sum(bytes);
                bufferList.Add(bytes);
            }
            return bufferList;
        }

    }      
}
