/*
 * Starts laser autofocus with one request. The reply is unpacked into an AutofocusResult that
 * carries a success flag, a float distance and an Int16 lens position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Entities;
using static Singlechips.Cmd.CmdHelper;
namespace Singlechips.Cmd.Lasers
{
    /// <summary>
    /// 激光自动对焦
    /// </summary>
    internal class SendLaserAutofocus : BaseCmd<AutofocusResult>
    {
        internal override int ReceivePackageCount => 1;
        internal override int ReceiveLength => 60;
        internal override int SendLength => 60;
        /// <summary>
        /// Five times the 1000 used by the other laser commands here.
        /// </summary>
        internal override int Timeout => 5000;
        internal override bool Async => false;

        /// <summary>
        /// 测距
        /// </summary>
        internal override bool Check(List<Byte> buf)
        {
            return buf[0] == 0x12 && buf[1] == 0x02 && buf[2] == 0x00 && buf[3] == 0x00;
        }

        internal override AutofocusResult Handle(List<Byte> buf)
        {
            // Unlike ReadLaserDistance, the distance and position are decoded even when status
            // byte 6 is not zero. Bytes 7 to 10 give the float and bytes 11 to 12 give the Int16,
            // both in machine byte order.
            return new AutofocusResult()
            {
                Result = buf[6] == 0x00,
                LaserRangingDistance = BitConverter.ToSingle(buf.ToArray(), 7),
                LensPosition = BitConverter.ToInt16(buf.ToArray(), 11),
            };
        }

        internal override List<byte[]> Send()
        {
            List<byte[]> sendList = new List<byte[]>();
            byte[] cmd = new byte[SendLength];
            cmd[0] = 0x12;
            cmd[1] = 0x02;
            cmd[SendLength - 2] = 0xFF;
            cmd[SendLength - 1] = CmdHelper.Sum(cmd);
            sendList.Add(cmd);
            return sendList;
        }
    }
}
