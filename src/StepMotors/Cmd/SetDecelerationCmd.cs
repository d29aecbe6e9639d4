/*
 * Writes a caller-supplied Int32 deceleration to the drive; the reply carries nothing used, so
 * Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetDecelerationCmd : WriteMultipleRegistersCmd<String>
    {
        public SetDecelerationCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_DECELERATION, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return String.Empty;
        }
    }
}
