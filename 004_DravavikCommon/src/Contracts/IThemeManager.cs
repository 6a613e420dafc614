/*
 * Applies a theme by name, lists all theme names, and holds a settable default theme.
 */
using Prism.Mvvm;

namespace Dravavik.Common.Contracts
{
    public interface IThemeManager
    {
        void ApplyTheme(string theme);
        List<string> GetAllThemes();
        string DefaultTheme { get; set; }
    }
}
