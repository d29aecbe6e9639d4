/*
 * Turns a byte array into a lowercase hex string of two characters per byte, so {0x0A, 0xFF} gives
 * "0aff" and an empty array gives an empty string.
 */
namespace Hyperspectral.Tools
{
    using System.Text;

    public static class MD5Ex
    {
        public static string ToMd5(this byte[] hashBytes)
        {
            StringBuilder hexString = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                hexString.Append(hashBytes[i].ToString("x2"));
            }
            return hexString.ToString();
        }
    }
}
