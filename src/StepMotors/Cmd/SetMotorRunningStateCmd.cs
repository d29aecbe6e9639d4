/*
 * Writes a caller-chosen Int16 to the motor running-state register, the same register StopCmd
 * writes 0x6 to; the reply is unused.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetMotorRunningStateCmd : WriteSingleRegistersCmd<String>
    {
        public SetMotorRunningStateCmd(Byte slaveAddress, Int16 value) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MOTOR_RUNNING_STATE, 2 + 6, value)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
