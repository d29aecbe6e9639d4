/*
 * Reads the target speed; Handle decodes the four reply bytes from index 3 as a big-endian Int32.
 */
using System;

namespace StepMotors.Cmd
{
    public class GetTargetSpeedCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetTargetSpeedCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_TARGET_SPEED, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
