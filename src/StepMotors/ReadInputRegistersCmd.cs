/*
 * Read Input Registers (function 0x04) request, built the same way as the holding-register read.
 * Check looks only at the header of the reply.
 */
namespace StepMotors
{
    public abstract class ReadInputRegistersCmd<T> : ModBusCmd<T>
    {
        protected ReadInputRegistersCmd(byte slaveAddress, short registerAddress, short registerCount, int receiveLength)
            : base(slaveAddress, 0x04, registerAddress, registerCount, receiveLength)
        {
        }

        /// <summary>
        /// Frame layout: slave address, code, register address in bytes 2-3, register count in
        /// bytes 4-5, and the CRC in bytes 6-7.
        /// </summary>
        public override byte[] Send()
        {
            var buf = new byte[8];
            buf[0] = SlaveAddress;
            buf[1] = Code;
            Modbus.GetBytes(RegisterAddress, false).CopyTo(buf, 2);
            Modbus.GetBytes(RegisterCount, false).CopyTo(buf, 4);
            CRC16(buf);
            return buf;
        }

        public override string Check(byte[] buf) => VerifyGeneral(buf, SlaveAddress, Code);
    }
}
