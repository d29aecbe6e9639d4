/*
 * Power position code that SendPowerOperation writes into byte 5 of its frame.
 */
namespace PanTilt.Enums
{
    public enum EnumPowerPosition : byte
    {
        PowerNum1 = 0x03,
        PowerNum2 = 0x04
    }
}
