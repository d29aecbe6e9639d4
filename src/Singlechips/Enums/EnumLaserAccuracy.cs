/*
 * Two accuracy settings whose values SendLaserAccuracy writes into packet byte 3.
 */
namespace Singlechips.Enums
{
    public enum EnumLaserAccuracy
    {
        零点一毫米 = 0x00,
        一毫米=0x01,
    }
}
