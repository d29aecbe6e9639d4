/*
 * Builds an 11-byte heartbeat that carries a counter from the caller and an activate flag, and
 * turns byte 6 of the reply into an EnumHeartbeatStatus. Unlike most commands here it is marked
 * Async, uses 11-byte packets instead of 60, and returns a status rather than a bool. Replies are
 * matched on their first two bytes only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Singlechips.Enums;

namespace Singlechips.Cmd
{
    public class SendHeartbeat : BaseCmd<EnumHeartbeatStatus>
    {
        bool activate;

        uint index;

        public SendHeartbeat(bool activate, uint index){
            this.index = index;
            this.activate = activate;
        }

        internal override bool Async
        {
            get
            {
                return true;
            }
        }

        internal override int ReceivePackageCount { get { return 1; } }

        internal override int ReceiveLength { get { return 11; } }

        internal override int SendLength { get { return 11; } }

        internal override int Timeout { get { return 500; } }

        internal override int RepeatCount {
              get { return 1; }
        }

        internal override bool Check(List<byte> buf)
        {
            return buf[0] == 0x13
                && buf[1] == 0x00;
        }

        internal override EnumHeartbeatStatus Handle(List<byte> buf)
        {
            // Only 0x00 gives NotSwitchable; any other value in byte 6 gives Switchable.
            return buf[6] == 0x00 ? EnumHeartbeatStatus.NotSwitchable : EnumHeartbeatStatus.Switchable;

        }

        internal override List<byte[]> Send()
        {
            // The uint counter is set back to 0 once it equals 2147483647 (int.MaxValue); any
            // other value is sent unchanged, and Send never advances it.
            if (this.index == int.MaxValue)
                this.index = 0;
            
            var bufferList = new List<byte[]>();

            var bytes = new byte[SendLength];
            bytes[0] = 0x13;
            bytes[1] = 0x00;
            // Four bytes at offsets 2 to 5, in the host's byte order.
            BitConverter.GetBytes(index).CopyTo(bytes, 2);
            bytes[6] = 0x00; // 发起方
            bytes[7] = activate ? (byte)0x01 : (byte)0x00;

            // With SendLength 11, the marker lands at byte 9 and the sum at byte 10.
            bytes[SendLength - 2] = 0xff;
            bytes[SendLength - 1] = CmdHelper.Sum(bytes);

            bufferList.Add(bytes);
            return bufferList;
        }

    }
}
