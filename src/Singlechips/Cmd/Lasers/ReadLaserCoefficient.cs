/*
 * Reads a StructLensLenght from the device in 50-byte chunks. Send builds one 60-byte request per
 * chunk and numbers each one from 0 in byte 4. Handle adds each reply's payload to a buffer held
 * by the instance, and once the buffer holds a full struct it converts it with ToStruct. Check
 * accepts only replies whose first four bytes match the request header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Singlechips.Enums;
using Singlechips.Structs;
using static Singlechips.Cmd.CmdHelper;

namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 读取镜头系数
    /// </summary>
    internal class ReadLaserCoefficient : BaseCmd<StructLensLenght>
    {
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        internal override int Timeout => 1000;
        internal override int RepeatCount => 1;
        internal override bool Async => false;

        /// <summary>
        /// Collects payload bytes across Handle calls. Nothing in this class clears it, so a new
        /// instance starts empty.
        /// </summary>
        private List<byte> ReceivedData { get; set; } = new List<Byte>();

        /// <summary>
        /// 读取镜头系数
        /// </summary>
        internal override bool Check(List<Byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x02 && buf[2] == 0x01 && buf[3] == 0x01;
        }

        internal override StructLensLenght Handle(List<Byte> buf)
        {
            StructLensLenght result = new StructLensLenght();
            int count = 50;
            int size = Marshal.SizeOf(result);
            // Bytes 0 to 4 hold the header and the chunk index, so the payload is the next 50
            // bytes. A shorter reply adds fewer bytes.
            ReceivedData.AddRange(buf.Skip(5).Take(count));
            // Until the buffer reaches the struct size, Handle returns an all-default struct.
            if (ReceivedData.Count >= size)
                return ReceivedData.ToArray().ToStruct<StructLensLenght>();
            else
                return result;
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> sendList = new List<byte[]>();
            var size = Marshal.SizeOf(new StructLensLenght());
            // Ceiling division: a 120-byte struct gives 120 / 50 = 2 with remainder 20, so 3
            // requests are built.
            var count = size % 50 == 0 ? (size / 50) : (size / 50) + 1;
            for (var i = 0; i < count; i++)
            {
                byte[] cmd = new byte[SendLength];
                cmd[0] = 0x12;
                cmd[1] = 0x02;
                cmd[2] = 0x01;
                cmd[3] = 0x01;
                cmd[4] = (byte)i;
                cmd[SendLength - 2] = 0xFF;
                cmd[SendLength - 1] = CmdHelper.Sum(cmd);
                sendList.Add(cmd);
            }
            return sendList;
        }
    }
}
