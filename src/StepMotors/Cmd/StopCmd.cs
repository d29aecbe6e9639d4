/*
 * Writes 0x6 to the motor running-state register, the register SetMotorRunningStateCmd also
 * writes; the reply is ignored.
 */
using System;

namespace StepMotors.Cmd
{
    public class StopCmd : WriteSingleRegistersCmd<String>
    {
        public StopCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MOTOR_RUNNING_STATE, 2 + 6, 0x6)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
