/*
 * Axis choice: Horizontal selects command 0xE4 and Vertical selects 0xE5 in preset-angle frames.
 */
namespace PanTilt.Enums
{
    public enum EnumBaseAngleType
    {
        Horizontal = 0x00, //水平
        Vertical = 0x01 //垂直
    }
}
