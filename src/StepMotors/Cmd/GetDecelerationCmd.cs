/*
 * Reads the deceleration value; Handle decodes the four reply bytes from index 3 as a big-endian
 * Int32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetDecelerationCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetDecelerationCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_DECELERATION, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
