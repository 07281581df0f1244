/*
 * The portal's branding as installed: its name, the favicon, logo and ico files, and the theme
 * settings (dark or light, accent colour).
 */
namespace Portal.Core.Branding;

public class PortalBrandingData
{
    private const string DefaultPortalName = "BrideMex Portal";

    public PortalBrandingData(string? portalName, string favicon, string logo, string ico, bool? useDarkTheme, string? accentColor)
    {
        PortalName = string.IsNullOrWhiteSpace(portalName) ? DefaultPortalName : portalName;
        Favicon = favicon;
        Logo = logo;
        Ico = ico;
        UseDarkTheme = useDarkTheme;
        AccentColor = accentColor;
    }

    public string PortalName { get; }
    public string Favicon { get; }
    public string Logo { get; }
    public string Ico { get; }
    public bool? UseDarkTheme { get; }
    public string? AccentColor { get; }
}
