/*
 * Reads the slave address register with an input-register read, decoding reply bytes 3 to 6 as a
 * big-endian Int32.
 */
using System;
namespace StepMotors.Cmd
{
    public class GetSlaveAddressCmd : ReadInputRegistersCmd<Int32>
    {
        public GetSlaveAddressCmd(Byte slaveAddress) : base(slaveAddress, (Int16)EnumRegusterAddress.TYPE_SLAVE_ADDRESS, 2, 2 + 7)
        {
        }

        public override int Handle(byte[] buf)
        {
            return buf.ToInt32(false, 3);
        }
    }
}
