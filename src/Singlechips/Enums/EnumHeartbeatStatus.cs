/*
 * Two heartbeat states, with the values 0x00 and 0x01.
 */
namespace Singlechips.Enums
{
    public enum EnumHeartbeatStatus
    {
        NotSwitchable = 0x00,
        Switchable = 0x01,
    }
}
