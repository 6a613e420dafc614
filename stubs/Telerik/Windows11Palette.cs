// Stand-in for Telerik's Windows 11 theme palette (package not served here), written from 006's
// ConfigResourceContainer, which calls Windows11Palette.LoadPreset(Windows11Palette.ColorVariation.Dark) once.
// The stand-in controls draw nothing of their own, so there are no colours to switch: loading a preset does nothing.
namespace Telerik.Windows.Controls
{
    public static class Windows11Palette
    {
        public enum ColorVariation
        {
            Light,
            Dark
        }

        public static void LoadPreset(ColorVariation variation)
        {
        }
    }
}
