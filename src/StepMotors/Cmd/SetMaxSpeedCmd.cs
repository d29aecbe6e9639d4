/*
 * Writes a caller-supplied Int32 maximum speed to the drive; the reply carries nothing used, so
 * Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetMaxSpeedCmd : WriteMultipleRegistersCmd<String>
    {
        public SetMaxSpeedCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MAX_SPEED, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return String.Empty;
        }
    }
}
