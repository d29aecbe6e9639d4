/*
 * Writes the operation-stop mode register as a single value: decelerate true sends 1 and false
 * sends 0; Handle ignores the reply and returns empty.
 */
using System;

namespace StepMotors.Cmd
{
    public class SetOperationStopModeCmd : WriteSingleRegistersCmd<String>
    {
        public SetOperationStopModeCmd(Byte slaveAddress, Boolean decelerate) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_OPERATION_STOP_MODE, 2 + 6, (Int16)(decelerate ? 0x1 : 0x0))
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
