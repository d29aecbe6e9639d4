/*
 * Writes a caller-supplied Int32 target speed to the drive; the reply carries nothing used, so
 * Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetTargetSpeedCmd : WriteMultipleRegistersCmd<String>
    {
        public SetTargetSpeedCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_TARGET_SPEED, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
