/*
 * Power operation code that SendPowerOperation writes into byte 3 of its frame.
 */
namespace PanTilt.Enums
{
    public enum EnumPowerOperate : byte
    {
        Open = 0x09,
        close = 0x0B,
    }
}
