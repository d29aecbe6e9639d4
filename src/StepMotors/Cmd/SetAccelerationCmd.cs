/*
 * Writes a caller-supplied Int32 acceleration to the drive; the reply carries nothing used, so
 * Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetAccelerationCmd : WriteMultipleRegistersCmd<String>
    {
        public SetAccelerationCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_ACCELERATION, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return String.Empty;
        }
    }
}
