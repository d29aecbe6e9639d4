/*
 * Reads the subdivision register; Handle decodes bytes 3 and 4 as a big-endian UInt16, so results
 * range 0 to 65535 once widened.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetSubdivisionCmd : ReadHoldingRegistersCmd<Int32>
    {
        public GetSubdivisionCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_SUBDIVISION, 1, 2 + 5)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToUInt16(false, 3);
        }
    }
}
