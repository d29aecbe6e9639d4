/*
 * Reads the current motor position with an input-register read, decoding reply bytes 3 to 6 as a
 * big-endian Int32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetMotorPositionCmd : ReadInputRegistersCmd<Int32>
    {
        public GetMotorPositionCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_MOTOR_POSITION, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
