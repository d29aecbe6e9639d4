/*
 * Reads the approaching-origin speed; Handle takes the four reply bytes starting at index 3 and
 * decodes them as a big-endian Int32.
 */
namespace StepMotors.Cmd
{
    using System;
    public class GetApproachingOriginSpeedCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetApproachingOriginSpeedCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_APPROACHING_ORIGIN_SPEED, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
