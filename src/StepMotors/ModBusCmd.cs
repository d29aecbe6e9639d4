/*
 * Shared base for Modbus commands. It stores the slave address, function code and register range,
 * and gives subclasses the CRC and the reply-header check.
 */
namespace StepMotors
{
    public abstract class ModBusCmd<T> : BaseCmd<T>
    {
        public readonly byte SlaveAddress;
        public readonly byte Code;
        public readonly short RegisterAddress;
        public readonly short RegisterCount;

        protected ModBusCmd(byte slaveAddress, byte code, short registerAddress, short registerCount, int receiveLength) : base(receiveLength)
        {
            SlaveAddress = slaveAddress;
            Code = code;
            RegisterAddress = registerAddress;
            RegisterCount = registerCount;
        }


        /// <summary>
        /// Computes the Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over every byte
        /// except the last two, then writes it into those two, low byte first. The buffer must
        /// already reserve two trailing bytes, so each Send calls this last.
        /// </summary>
        public void CRC16(byte[] buf)
        {
            int crc = 0xFFFF;
            int polynomial = 0xA001;
            for (int i = 0; i < buf.Length - 2; i++)
            {
                int b = (int)(buf[i] < 0 ? buf[i] ^ 0xFFFFFF00 : buf[i]);
                crc ^= b;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x1) == 0x1)
                    {
                        crc = crc >> 1;
                        crc ^= polynomial;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }

            buf[buf.Length - 2] = (byte)(crc & 0xFF);
            buf[buf.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Returns an empty string when byte 0 matches the slave address and byte 1 matches the
        /// function code, and an error message otherwise. Only these two bytes are read, so buf
        /// needs at least two.
        /// </summary>
        public string VerifyGeneral(byte[] buf, byte slaveAddress, byte code)
        {
            if (buf[0] != slaveAddress)
            {
                return $"Wrong response slave address. Expected {slaveAddress}, actual {buf[0]}";
            }

            if (buf[1] != code)
            {
                return $"Wrong response function code. Expected {code}, actual {buf[1]}";
            }

            return string.Empty;
        }
    }
}
