/*
 * Direction codes where each diagonal is the sum of its parts, for example UpLeft 12 = Up 8 + Left
 * 4.
 */
namespace PanTilt.Enums
{
    public enum EnumDirection : byte
    {
        Up = 8,
        Down =16,
        Left =4,
        Right =2,
        UpLeft = 12,
        UpRight = 10,
        DownLeft = 20,
        DownRight = 18,
    }
}
