/*
 * Preset action code that SendPresetOperation writes into byte 3 of its frame.
 */
namespace PanTilt.Enums
{
    public enum EnumPresetOperationType : byte
    {
        PresetSetting = 3,
        PresetCalling = 7,
        PresetRemove = 5
    }
}
