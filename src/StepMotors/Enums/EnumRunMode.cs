/*
 * Run-mode choice passed to SetRunModeCmd; these numbers are not the values it writes.
 */
namespace StepMotors.Enums
{
    public enum EnumRunMode
    {
        PositionMode = 0,
        SpeedMode = 1
    }
}
