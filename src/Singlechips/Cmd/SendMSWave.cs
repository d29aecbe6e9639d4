/*
 * Splits a serialized StructMSWave into pieces through CmdHelper.SubPackage with size 50. Each
 * piece is sent in a 60-byte packet headed 0x12 0x08 0x00, and one extra packet with sequence byte
 * 0xff ends the run. Replies are matched on three header bytes, Handle always returns true, and
 * RepeatCount is 2.
 */
using System;
using System.Collections.Generic;
using Singlechips.Structs;

namespace Singlechips.Cmd
{
    public class SendMSWave : BaseCmd<bool>
    {
        StructMSWave msWave;

        public SendMSWave(StructMSWave msWave)
        {
            this.msWave = msWave;
        }

        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 10000; } }
        internal override bool Async { get { return false; } }
        internal override int RepeatCount { get { return 2; } }
        internal override int ReceivePackageCount { get { return 1; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                 && buf[1] == 0x08
                 && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();

            // 填充命令包数据
            var structToBytes = StructHelper.ToBytes(this.msWave);
            List<byte[]> bufs = new List<byte[]>();
            CmdHelper.SubPackage(50, structToBytes, out bufs);
            // Iterating up to bufs.Count inclusive gives bufs.Count + 1 packets; one chunk gives
            // sequence bytes 0 and then 0xff.
            for (int i = 0; i <= bufs.Count; i++)
            {
                var bytes = new byte[SendLength];

                bytes[0] = 0x12;
                bytes[1] = 0x08;
                // Byte 3 is left at zero from the new array; SendFixedWave and SendWaveLength set
                // it to zero explicitly.
                bytes[2] = 0x00;

                bytes[4] = i == bufs.Count ? (byte)0xff : (byte)i;
                if (i < bufs.Count)
                    bufs[i].CopyTo(bytes, 7);
               
 
                bytes[SendLength - 2] = 0xff;
                // Summed after the payload and the marker are written.
                bytes[SendLength - 1] = CmdHelper.Sum(bytes);
                bufferList.Add(bytes);
            }
            return bufferList;
        }
    }
}
