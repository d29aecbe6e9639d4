/*
 * Packs acquisition settings from a StructGrabParams into one 60-byte packet headed 0x12 0x06 0x03
 * 0x00. The fields are written at fixed offsets, followed by the 0xff marker and the sum. The
 * reply must echo those four header bytes, and Handle always returns true.
 */
using Singlechips.Entities;
using System;
using System.Collections.Generic;

namespace Singlechips.Cmd
{
    // 发送采集参数
    public class SendGrabParams : BaseCmd<bool>
    {
        // 采集参数
        StructGrabParams grabParams;

        public SendGrabParams(StructGrabParams grabParams)
        {
            this.grabParams = grabParams;
        }

        internal override int ReceivePackageCount { get { return 1; } }
        internal override int ReceiveLength { get { return 60; } }
        internal override int SendLength { get { return 60; } }
        internal override int Timeout { get { return 500; } }
        internal override bool Async { get { return false; } }
        internal override int RepeatCount { get { return 2; } }

        // 返回数据确认
        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x12
                && buf[1] == 0x06
                && buf[2] == 0x03
                && buf[3] == 0x00;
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
            byte[] bytes = new byte[SendLength];
            bytes[0] = 0x12;
            bytes[1] = 0x06;
            bytes[2] = 0x03;
            bytes[3] = 0x00;
            
            // BitConverter writes in the host's byte order. The offsets 4, 8, 12 and 13 are fixed,
            // so a field wider than its slot would overwrite the next one.
            BitConverter.GetBytes(this.grabParams.AcquisitionFrameRate).CopyTo(bytes, 4);
            BitConverter.GetBytes(this.grabParams.SpatialPixel).CopyTo(bytes, 8);
            // SpatialBinning is a single byte stored as is at offset 12.
            bytes[12] = this.grabParams.SpatialBinning;
            // OutSideDistance starts at byte 13, directly after the binning byte.
            BitConverter.GetBytes(this.grabParams.OutSideDistance).CopyTo(bytes, 13);

            bytes[SendLength - 2] = 0xff;
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);
            bufferList.Add(bytes);
            return bufferList;
        }
     
    }
}
