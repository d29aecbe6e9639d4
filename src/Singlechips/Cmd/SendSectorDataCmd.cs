/*
 * Writes one 4096-byte block, addressed by a sector number, as a series of 64-byte packets that
 * each carry up to 52 data bytes. The constructor checks the inputs, and Send slices the block.
 * Check accepts a reply headed 0x12 0x0B 0x00 with 0xff at byte 58. Unlike the other commands, it
 * sets no checksum byte, and RepeatCount is 3.
 */
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 发送扇区数据命令
    /// </summary>
    public class SendSectorDataCmd : BaseCmd<bool>
    {
        private readonly int  _sectorIndex;

        private readonly byte[] _data;

        internal override bool Async{get { return false; }}
        internal override int ReceivePackageCount{ get { return 1; } }
        internal override int ReceiveLength{ get { return 60; } }
        internal override int SendLength{ get { return 64; } }
        internal override int Timeout{ get { return 1000 * 3; } }
        internal override int RepeatCount{get { return 3; }}

        public SendSectorDataCmd(int sectorIndex, byte[] data)
        {
            // Only the upper bound is tested; 1023 still fits the 16-bit slot written in Send.
            if (sectorIndex > 1023)
            {
                throw new Exception("sectorIndex > 1023");
            }

            // A null array throws NullReferenceException at .Length before this check can raise
            // its own message.
            if (data.Length != 4096)
            {
                throw new Exception("data.Length != 4096");
            }

            _sectorIndex = sectorIndex;

            _data = data;

        }

        private int _index = 0;

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                && buf[1] == 0x0B
                && buf[2] == 0x00
                && buf[58] == 0xff;
        }

        internal override bool Handle(List<byte> buf)
        {
            return true;
        }

        internal override List<byte[]> Send()
        {
            var bufferList = new List<byte[]>();

            // 按每次52个字节数据发送
            int count = _data.Length % 52 == 0 ? _data.Length / 52 : _data.Length / 52 + 1;

            var index = 0;

            for (int i = 0; i < count; i++)
            {
                var bytes = new byte[SendLength];

                bytes[0] = 0x12;
                bytes[1] = 0x0B;
                bytes[2] = 0x00;

                // The sector number goes into bytes 3 and 4 as a 16-bit value in the host's byte
                // order.
                BitConverter.GetBytes((short) _sectorIndex).CopyTo(bytes, 3);

                // The packet number runs from 0 to 78, which fits in one byte.
                bytes[5] = (byte)i;

                if (i == count - 1)
                {
                    var size = _data.Length % 52;
                    Array.Copy(_data, index, bytes, 6, size);
                    index += size;
                }
                else
                {
                    Array.Copy(_data, index, bytes, 6, 52);
                    index += 52;
                }

                // Data fills bytes 6 to 57, the marker sits at 58, and bytes 59 to 63 of the
                // 64-byte packet stay zero.
                bytes[58] = 0xff;

                bufferList.Add(bytes);
            }

            return bufferList;


        }

    }
}
