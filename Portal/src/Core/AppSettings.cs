/*
 * The portal's settings from appsettings.json beside the launcher: bound by the host and read and
 * rewritten by the installer.
 */
using System;

namespace Portal.Core;

public class AppSettings
{
    public string? Homepage { get; set; }
    public string? PortalName { get; set; }
    public string? CompanyName { get; set; }
    public bool? TechPortalMode { get; set; }
    public bool? UseDarkTheme { get; set; }
    public string? AccentColor { get; set; }

    /// <summary>
    /// The homepage as an absolute address, or null when it is missing or not absolute.
    /// </summary>
    public Uri? GetWebAppSource()
    {
        return Uri.TryCreate(Homepage, UriKind.Absolute, out var uri) ? uri : null;
    }
}
