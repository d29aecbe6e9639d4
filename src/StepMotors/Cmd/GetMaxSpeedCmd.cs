/*
 * Reads the maximum speed; Handle decodes the four reply bytes from index 3 as a big-endian Int32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetMaxSpeedCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetMaxSpeedCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MAX_SPEED, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
