/*
 * The three navigation targets: the home, preset and config pages.
 */
namespace PanTilt.Enums
{
    public enum EnumNavigateItem
    {
        HomePage,
        PresetPage,
        ConfigPage
    }
}
