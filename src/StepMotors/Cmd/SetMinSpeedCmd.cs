/*
 * Writes a caller-supplied Int32 minimum speed to the drive; the reply is unused, so Handle
 * returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetMinSpeedCmd : WriteMultipleRegistersCmd<String>
    {
        public SetMinSpeedCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MIN_SPEED, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
