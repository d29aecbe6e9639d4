/*
 * Write Multiple Registers (function 16) request carrying one integer value, of which only the
 * trailing byteCount bytes go into the frame.
 */
using System;

namespace StepMotors
{
    public abstract class WriteMultipleRegistersCmd<T> : ModBusCmd<T>
    {
        private readonly int value;
        private readonly byte byteCount;

        protected WriteMultipleRegistersCmd(byte slaveAddress, short registerAddress, short registerCount,
            int receiveLength, int value, byte byteCount)
            : base(slaveAddress, 16, registerAddress, registerCount, receiveLength)
        {
            this.value = value;
            this.byteCount = byteCount;
        }

        public override byte[] Send()
        {
            // The frame holds seven header bytes (address, code, register address, count, byte
            // count), then byteCount data bytes, then two CRC bytes.
            var buf = new byte[9 + byteCount];
            buf[0] = SlaveAddress;
            buf[1] = Code;
            Modbus.GetBytes(RegisterAddress, false).CopyTo(buf, 2);
            Modbus.GetBytes(RegisterCount, false).CopyTo(buf, 4);
            buf[6] = byteCount;
            //使用Big-Endian
            var bs = Modbus.GetBytes(value, false);
            //开始=总长度-需要字节数
            Array.Copy(bs, bs.Length - byteCount, buf, 7, byteCount);
            CRC16(buf);
            return buf;
        }

        public override string Check(byte[] buf) => VerifyGeneral(buf, SlaveAddress, Code);
    }
}
