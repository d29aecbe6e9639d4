/*
 * Verdict on a device reply; the commands' Handle methods succeed only on Right.
 */
namespace PanTilt.Enums
{
    public enum EnumDeviceResponseResult
    {
        Default = 0,
        Right = 1,
        Wrong = 2,
        Fail = 3
    }
}
