/*
 * Writes a caller-supplied Int32 approaching-origin speed to the drive; the reply carries nothing
 * used, so Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetApproachingOriginSpeedCmd : WriteMultipleRegistersCmd<String>
    {
        public SetApproachingOriginSpeedCmd(Byte slaveAddress, Int32 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_APPROACHING_ORIGIN_SPEED, 2, 2 + 6, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
