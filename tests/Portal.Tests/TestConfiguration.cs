using System.Runtime.CompilerServices;
using Portal.Core;
using Portal.Core.Branding;
using Portal.Core.UserSettings;

namespace Portal.Tests;

/// <summary>
/// Shared set-up for the Portal tests: user data (logs, user settings) goes to a temporary folder,
/// and an <see cref="AppConfiguration"/> is built as <see cref="AppInitializer"/> builds it, without
/// the WebView2 environment, which needs Windows.
/// </summary>
internal static class TestConfiguration
{
    public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "portal-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void RedirectUserData()
    {
        Directory.CreateDirectory(DataRoot);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataRoot);
    }

    public static AppConfiguration Create(bool techMode = false, string homepage = "https://portal.example.com/")
    {
        Assert.True(AppCommands.TryParse(out var commands, []));
        var settings = new AppSettings { Homepage = homepage, PortalName = "Test Portal", TechPortalMode = techMode };
        var branding = new PortalBrandingData("Test Portal", "favicon.png", "logo.png", "portal.ico", null, null);
        return new AppConfiguration(null!, settings.GetWebAppSource()!, branding, settings, commands,
            new AppIcons("tab_black.png"), new AppUserSettings());
    }
}
