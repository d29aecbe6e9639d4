/*
 * Reads the find-origin speed; Handle decodes the four reply bytes from index 3 as a big-endian
 * Int32 value.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetFindOriginSpeedCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetFindOriginSpeedCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_FIND_ORIGIN_SPEED, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
