/*
 * Two angle choices, each numbered by its degree count, with display text.
 */
using System.ComponentModel;

namespace Hyperspectral.Tools
{
    public enum Angle
    {
        [Description("2°")]
        TwoDegree = 2,
        [Description("10°")]
        TenDegree = 10,
    }
}
