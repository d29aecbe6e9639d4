/*
 * Fills two shared static byte templates in place to build command frames. INNER1_protocol writes
 * a read/write byte, a 16-bit command and a 32-bit value into the 16-byte frame. INNER2_protocol
 * writes a length-prefixed payload into the 20-byte frame. Both end the frame with a 16-bit sum,
 * low byte first, of every byte from index 3 up to the checksum.
 */
namespace Cameras.Torrefen.Expands
{
    internal static class CameraCommands
    {
        public static readonly byte[] CMD_ACK = new byte[32];

        public static readonly byte[] CMD_MODEL1 = [0x55, 0xaa, 0x10, 0x09, 0x00, 0x00, 0x04, 0x00, 0x00, 0x90, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00];
        public static readonly byte[] CMD_MODEL2 = [0x55, 0xaa, 0x10, 0x0d, 0x00, 0x01, 0x08, 0x00, 0x4e, 0x07, 0xc0, 0xa8, 0x00, 0xea, 0xff, 0xff, 0xff, 0x00, 0xba, 0x05];

        /// <summary>
        /// Layout: r_w at index 5, inputcmd at 8–9 and data at 10–13, each low byte first. For
        /// example, inputcmd 0x1234 puts 0x34 at index 8 and 0x12 at index 9.
        /// </summary>
        public static void INNER1_protocol(ushort inputcmd, byte r_w, uint data)
        {
            ushort chsum = 0;

            CMD_MODEL1[5] = r_w;
            CMD_MODEL1[8] = (byte)(inputcmd & 0xff);
            CMD_MODEL1[9] = (byte)((inputcmd >> 8) & 0xff);
            CMD_MODEL1[10] = (byte)(data & 0xff);
            CMD_MODEL1[11] = (byte)((data >> 8) & 0xff);
            CMD_MODEL1[12] = (byte)((data >> 16) & 0xff);
            CMD_MODEL1[13] = (byte)((data >> 24) & 0xff);
            // The ushort sum wraps modulo 65536, and only its two bytes are kept at indexes 14 and
            // 15.
            for (int i = 3; i <= 13; i++)
            {
                chsum += CMD_MODEL1[i];
            }
            CMD_MODEL1[14] = (byte)(chsum & 0xff);
            CMD_MODEL1[15] = (byte)((chsum >> 8) & 0xff);
        }


        /// <summary>
        /// dataLen is len + 5, and the payload starts at index 10. With len 2: dataLen is 7, data
        /// goes to 10–11, the sum covers 3–11 and lands at 12–13. The array has 20 bytes, so len
        /// above 8 indexes past its end and throws IndexOutOfRangeException. data must hold at
        /// least len bytes.
        /// </summary>
        public static void INNER2_protocol(ushort inputcmd, byte r_w, uint len, byte[] data)
        {
            ushort chsum = 0;
            uint dataLen = (len + 5);

            CMD_MODEL2[3] = (byte)(dataLen & 0xff);
            CMD_MODEL2[4] = (byte)((dataLen >> 8) & 0xff);

            CMD_MODEL2[5] = r_w;

            CMD_MODEL2[6] = (byte)(len & 0xff);
            CMD_MODEL2[7] = (byte)((len >> 8) & 0xff);


            CMD_MODEL2[8] = (byte)(inputcmd & 0xff);
            CMD_MODEL2[9] = (byte)((inputcmd >> 8) & 0xff);
            for (int i = 0; i < len; i++)
            {
                CMD_MODEL2[10 + i] = data[i];
            }

            for (int i = 3; i < (dataLen + 5); i++)
            {
                chsum += CMD_MODEL2[i];
            }
            CMD_MODEL2[dataLen + 5] = (byte)(chsum & 0xff);
            CMD_MODEL2[dataLen + 6] = (byte)((chsum >> 8) & 0xff);
        }
    }
}
