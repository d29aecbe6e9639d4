/*
 * Write Single Register (function 0x06) request. The register count is passed as 0 because the
 * frame carries the value in place of a count.
 */
using System;

namespace StepMotors
{
    public abstract class WriteSingleRegistersCmd<T> : ModBusCmd<T>
    {
        private readonly short value;

        protected WriteSingleRegistersCmd(byte slaveAddress, short registerAddress, int receiveLength,
            short value)
            : base(slaveAddress, 0x06, registerAddress, 0, receiveLength)
        {
            this.value = value;
        }

        public override byte[] Send()
        {
            // Frame layout: slave address, code, register address in bytes 2-3, the value's bytes
            // from byte 4, and the CRC in bytes 6-7.
            var buf = new byte[8];
            buf[0] = SlaveAddress;
            buf[1] = Code;
            Modbus.GetBytes(RegisterAddress, false).CopyTo(buf, 2);
            //使用Big-Endian
            var bs = Modbus.GetBytes(value, false);
            bs.CopyTo(buf, 4);
            CRC16(buf);
            return buf;
        }

        public override string Check(byte[] buf) => VerifyGeneral(buf, SlaveAddress, Code);
    }
}
