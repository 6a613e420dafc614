using System;
using System.Collections.Generic;
using System.Windows;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.Services;

/// <summary>
/// Applies a colour theme: the resource dictionary Themes/{theme}.xaml of this assembly, when the
/// build holds one, replaces the theme applied before it in the application's resources. The
/// applied theme's name is kept in CurrentTheme.
/// </summary>
public class ThemeManager : IThemeManager
{
    private const string ThemeUri = "pack://application:,,,/Dravavik.Common.UI;component/Themes/{0}.xaml";
    private readonly List<string> _themes = new() { "Dark" };
    private ResourceDictionary _applied;

    public string DefaultTheme { get; set; } = "Dark";

    public string CurrentTheme { get; private set; }

    public List<string> GetAllThemes() => new(_themes);

    public void ApplyTheme(string theme)
    {
        if (string.IsNullOrWhiteSpace(theme) || !_themes.Contains(theme))
        {
            theme = DefaultTheme;
        }

        CurrentTheme = theme;
        var resources = Application.Current?.Resources;
        if (resources == null)
        {
            return;
        }

        var uri = new Uri(string.Format(ThemeUri, theme), UriKind.Absolute);
        ResourceDictionary dictionary;
        try
        {
            if (Application.GetResourceStream(uri) == null)
            {
                return;
            }

            dictionary = new ResourceDictionary { Source = uri };
        }
        catch (Exception)
        {
            // No dictionary for this theme in the build: the default styles stay.
            return;
        }

        if (_applied != null)
        {
            resources.MergedDictionaries.Remove(_applied);
        }

        resources.MergedDictionaries.Add(dictionary);
        _applied = dictionary;
    }
}
