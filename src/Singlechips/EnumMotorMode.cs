/*
 * Lists motor modes with explicit values. No member uses 2, and OutsideImage is 3.
 */
namespace Singlechips
{
    public enum EnumMotorMode
    {
        Image = 0,
        Line = 1,
        Preview = 4,
        OutsideImage = 3
    }
}
