/*
 * Reads all or part of one 4096-byte storage sector, which travels in packets of 52 data bytes.
 * The constructor turns a byte range into a first and an end packet number. Send builds one
 * request per packet, each carrying the sector index and packet index. Handle copies the wanted
 * part of each reply into a sector-sized buffer and returns the requested bytes once the last
 * packet arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    public class ReadSectorDataCmd : BaseCmd<byte[]>
    {
        #region 通讯属性
        internal override bool Async => false;
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int RepeatCount => 2;
        internal override int Timeout => 2000;
        #endregion
        /// <summary>
        /// Reads the whole sector: start 0, length 4096.
        /// </summary>
        public ReadSectorDataCmd(int sectorIndex)
            : this(sectorIndex, 0, 4096)
        {
        }

        /// <summary>
        /// Collects the trimmed packet data in arrival order; _copySize is the next write position.
        /// </summary>
        private readonly byte[] _buffer = new byte[4096];
        private  int _copySize = 0;

        public ReadSectorDataCmd(int sectorIndex, int start, int length)
        {
            // Sector indexes run from 0 to 1023.
            if (sectorIndex < 0 || sectorIndex > 1023)
            {
                throw new ArgumentOutOfRangeException("sectorIndex");
            }

            // The range must lie inside one 4096-byte sector.
            if (start < 0 || length < 0 || start + length > 4096)
            {
                throw new ArgumentOutOfRangeException();
            }

            _sectorIndex = sectorIndex;
            _readStart = start;
            _readLength = length;

          // Packet numbers come from 52-byte steps. With start 100 and length 60, _startPackage is
          // 100 / 52 = 1 and _endOffset is 160.
          _startPackage = _readStart / 52;
            _endOffset = _readStart + _readLength;
            // Exclusive end packet, rounded up. 160 / 52 = 3 with remainder 4, so 4; a
            // whole-sector read gives 4096 / 52 = 78 with remainder 40, so 79.
            _endPackage = _endOffset % 52 == 0 ? _endOffset / 52 : _endOffset / 52 + 1;
        }

        internal override bool Check(List<byte> buf)
        {
            // Bytes 0 to 2 and the 0xFF at byte 58 must all match.
            return buf[0] == 0x12 && buf[1] == 0x0B && buf[2] == 0x01 && buf[58] == 0xff;
        }

        internal override byte[] Handle(List<byte> buf)
        {
            // Byte 5 is the packet index; packets before the range yield an empty array.
            if (buf[5] >= _startPackage)
            {
                int skip = 0;
                int take = 0;

                if (buf[5] == _startPackage)
                {
                    // Only the first packet is trimmed at the front. Start 100 skips 100 % 52 = 48
                    // bytes.
                    skip = _readStart % 52;
                }
                else
                {
                    skip = 0;
                }

                if (buf[5] == _endPackage - 1)
                {
                    // The last packet is cut at the range end. With end offset 160 in packet 3,
                    // 160 - 156 - 0 = 4 bytes are taken. If start and end share one packet, the
                    // skip is subtracted here too.
                    take = _endOffset - (buf[5] * 52) - skip;
                }
                else
                {
                    // Middle packets, and a first packet that is not last, take the rest of their
                    // 52 bytes; the first packet in the example takes 52 - 48 = 4.
                    take = 52 - skip;
                }

                // Packet data begins at byte 6.
                var buffer = buf.Skip(6 + skip).Take(take).ToArray();
                // Data is appended in the order Handle sees packets, so packets must come in
                // ascending order and each only once. The example totals 4 + 52 + 4 = 60 bytes.
                buffer.CopyTo(_buffer, _copySize);
                _copySize += take;

                // Only the end packet returns the assembled bytes; every earlier packet in range
                // returns an empty array.
                if (buf[5] == _endPackage - 1)
                {
                    var readbuffer = new byte[_readLength];
                    Array.Copy(_buffer, 0, readbuffer, 0, _copySize);
                    return readbuffer;
                }
            }

            return Array.Empty<byte>();
        }

        internal override List<byte[]> Send()
        {
            // One request per packet from _startPackage up to, but not including, _endPackage; the
            // example gives packets 1, 2 and 3.
            var sendBuffers = Enumerable.Range(_startPackage, _endPackage - _startPackage)
                .Select(i =>
                {
                    var sendBuffer = new byte[SendLength];
                    sendBuffer[0] = 0x12;
                    sendBuffer[1] = 0x0B;
                    sendBuffer[2] = 0x01;
                    //  sendBuffer[3] LSB
                    //  sendBuffer[4] MSB
                    BitConverter.GetBytes((short) _sectorIndex).CopyTo(sendBuffer, 3);
                    // Byte 5 is the packet index. The bytes before it carry the sector index as a
                    // 16-bit value in the machine's byte order.
                    sendBuffer[5] = (byte) i;
                    sendBuffer[58] = 0xFF;
                    return sendBuffer;
                })
                .ToList();

            // When the range starts past packet 0, a request for packet 0 goes first. Its reply
            // index is below _startPackage, so Handle returns an empty array for it.
            if (_startPackage > 0)
            {
                var firstPackage = new byte[SendLength];
                firstPackage[0] = 0x12;
                firstPackage[1] = 0x0B;
                firstPackage[2] = 0x01;
                //  sendBuffer[3] LSB
                //  sendBuffer[4] MSB
                BitConverter.GetBytes((short) _sectorIndex).CopyTo(firstPackage, 3);
                firstPackage[5] = 0;
                firstPackage[58] = 0xFF;

                var newSend = new List<byte[]> {firstPackage};
                newSend.AddRange(sendBuffers);
                return newSend;
            }

            return sendBuffers;
        }

        private readonly int _sectorIndex;
        private readonly int _readStart;
        private readonly int _readLength;
        private readonly int _startPackage;
        private readonly int _endPackage;
        private readonly int _endOffset;
    }
}
