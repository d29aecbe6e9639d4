/*
 * Serializes a StructWaveLength and splits it with CmdHelper.SubPackage at size 50. The pieces go
 * out as numbered 60-byte packets headed 0x12 0x04 0x00 0x00, followed by one closing packet with
 * sequence byte 0xff. Check matches three header bytes. Unlike the other chunked senders, Handle
 * reads a status from byte 6.
 */
using System;
using System.Collections.Generic;
using Singlechips.Structs;

namespace Singlechips.Cmd
{
    public class SendWaveLength : BaseCmd<bool>
    {
        StructWaveLength waveLength;

        public SendWaveLength(StructWaveLength waveLength)
        {
            this.waveLength = waveLength;
        }

        internal override bool Async { get {  return false; } }
        internal override int ReceivePackageCount { get {  return 1; } }
        internal override int ReceiveLength { get {  return 60; } }
        internal override int SendLength { get {  return 60; } }
        internal override int Timeout { get {  return 10000; } }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                && buf[1] == 0x04
                && buf[2] == 0x00;
        }

        internal override bool Handle(List<byte> buf)
        {
            return buf[6] == 0x00;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();

            var structToBytes = StructHelper.ToBytes(this.waveLength);
            List<byte[]> bufs = new List<byte[]>();
            CmdHelper.SubPackage(50, structToBytes, out bufs);
            // Same closing-packet scheme: four chunks give sequence bytes 0 to 3, then 0xff.
            for (int i = 0; i <= bufs.Count; i++)
            {
                var bytes = new byte[SendLength];
                bytes[0] = 0x12;
                bytes[1] = 0x04;
                bytes[2] = 0x00;
                bytes[3] = 0x00;
                // Gives the same result as the index == Count test in the other chunked commands,
                // written the other way round.
                bytes[4] = i < bufs.Count ? (byte)i : (byte)0xff;

                if (i < bufs.Count)
                    bufs[i].CopyTo(bytes, 7);

                bytes[SendLength - 2] = 0xff;
                bytes[SendLength - 1] = CmdHelper.Sum(bytes);
                bufferList.Add(bytes);
            }

            return bufferList;
        }

       
    }
}
