/*
 * Reads the current run speed with an input-register read, decoding reply bytes 3 to 6 as a
 * big-endian Int32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetCurrentRunSpeedCmd : ReadInputRegistersCmd<Int32>
    {
        public GetCurrentRunSpeedCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_CURRENT_RUN_SPEED, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
