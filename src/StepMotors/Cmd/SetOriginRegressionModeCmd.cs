/*
 * Writes 0x3 into the run-mode register, a value SetRunModeCmd never sends; the reply is discarded
 * and Handle returns empty.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetOriginRegressionModeCmd : WriteSingleRegistersCmd<String>
    {
        public SetOriginRegressionModeCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_RUN_MODE, 2 + 6, 0x3)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
