/*
 * Applies the branding to WPF: the light or dark theme dictionary with the accent colour for the
 * app, and the portal's icon for a window.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Portal.Core.Branding;

public static class BrandingHelper
{
    private const string ThemesPath = "pack://application:,,,/MahApps.Metro;component/Styles/Themes/";
    private const string AccentBrushKey = "MahApps.Brushes.Accent";

    public static UiTheme GetTheme(PortalBrandingData branding) =>
        branding.UseDarkTheme == true ? UiTheme.Dark : UiTheme.Light;

    public static void ChangeTheme(App app, AppConfiguration configuration)
    {
        var branding = configuration.Branding;
        var theme = new ResourceDictionary { Source = new Uri($"{ThemesPath}{GetTheme(branding)}.Blue.xaml") };

        var dictionaries = app.Resources.MergedDictionaries;
        var current = dictionaries.FirstOrDefault(d => d.Source?.OriginalString.StartsWith(ThemesPath, StringComparison.OrdinalIgnoreCase) == true);
        if (current == null)
        {
            dictionaries.Add(theme);
        }
        else
        {
            dictionaries[dictionaries.IndexOf(current)] = theme;
        }

        if (string.IsNullOrEmpty(branding.AccentColor))
        {
            return;
        }
        var accent = new SolidColorBrush((Color)ColorConverter.ConvertFromString(branding.AccentColor));
        accent.Freeze();
        app.Resources[AccentBrushKey] = accent;
    }

    public static void SetIcon(Window window, PortalBrandingData branding)
    {
        window.Icon = BitmapFrame.Create(new Uri(Path.GetFullPath(branding.Ico)));
    }
}
