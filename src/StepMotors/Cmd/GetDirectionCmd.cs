/*
 * Reads the motor direction register; Handle returns true only when reply byte 4, the register's
 * low byte, equals exactly 1.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetDirectionCmd : ReadHoldingRegistersCmd<Boolean>
    {
        public GetDirectionCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MOTOR_DIRECTION, 1, 2 + 5)
        {
        }

        public override bool Handle(byte[] buf)
        {
            return buf[4] == 1;
        }
    }
}
