/*
 * Writes 0x1 to the run-mode register, the same value SetRunModeCmd sends for PositionMode; the
 * reply is ignored.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetPositionModeCmd : WriteSingleRegistersCmd<String>
    {
        public SetPositionModeCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_RUN_MODE, 2 + 6, 0x1)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
