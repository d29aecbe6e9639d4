/*
 * Byte sent by SendSetResponseState to turn device responses on (0x01) or off (0x00).
 */
namespace PanTilt.Enums
{
    public enum EnumDeviceResponseTypeToSet : byte
    {
        Enable = 0x01,
        Disable = 0x00
    }
}
