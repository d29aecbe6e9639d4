/*
 * Writes a caller-supplied Int16 subdivision value to its register; Handle ignores the reply and
 * returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetSubdivisionCmd : WriteSingleRegistersCmd<String>
    {
        public SetSubdivisionCmd(Byte slaveAddress, Int16 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_SUBDIVISION, 2 + 6, value)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
