/*
 * Writes the fixed value 0x11 to register 0x006B, an address with no EnumRegusterAddress member;
 * the reply is discarded.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetOriginRegressionTypeCmd : WriteSingleRegistersCmd<String>
    {
        public SetOriginRegressionTypeCmd(Byte slaveAddress) : base(slaveAddress, 0x006B, 2 + 6, 0x11)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
