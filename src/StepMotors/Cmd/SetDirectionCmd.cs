/*
 * Writes the motor direction register: isPositive true sends 1 and false sends 0; the reply is
 * ignored and Handle returns an empty string.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetDirectionCmd : WriteSingleRegistersCmd<String>
    {
        public SetDirectionCmd(Byte slaveAddress, Boolean isPositive) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MOTOR_DIRECTION, 2 + 6, (Int16)(isPositive ? 0x1 : 0))
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
