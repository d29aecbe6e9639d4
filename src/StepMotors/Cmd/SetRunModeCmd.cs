/*
 * Writes the run-mode register from an EnumRunMode: PositionMode sends 1 and every other value
 * sends 2, so the enum's own numbers are never written.
 */
using System;
using StepMotors.Enums;

namespace StepMotors.Cmd
{
    public class SetRunModeCmd : WriteSingleRegistersCmd<String>
    {
        public SetRunModeCmd(Byte slaveAddress, EnumRunMode runMode) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_RUN_MODE, 2 + 6, (Int16)((runMode == EnumRunMode.PositionMode) ? 0x1 : 0x2))
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
