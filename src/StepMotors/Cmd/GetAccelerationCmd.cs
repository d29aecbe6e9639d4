/*
 * Reads the acceleration value from the drive; Handle decodes reply bytes 3 to 6 as a big-endian
 * Int32 through ToInt32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetAccelerationCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetAccelerationCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_ACCELERATION, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
