/*
 * Tests of the launcher's command line (AppCommands.TryParse).
 */
using Portal.Core;

namespace Portal.Tests;

public class CommandsTests
{
    private const string Restore = "/cmd: ChangeViewState=Normal";
    private static readonly string Dir = Path.GetFullPath("portal");

    [Fact]
    public void InstallLine()
    {
        Assert.True(AppCommands.TryParse(out var commands, ["--install", "--install-dir", Dir, "--appsettings", Path.Combine(Dir, "appsettings.json"), "--tech-portal", "--all-users", "1"]));

        var install = commands.Installation!;
        Assert.Equal(Dir, install.InstallDirectory!.FullName);
        Assert.Equal(Path.Combine(Dir, "appsettings.json"), install.AppSettings!.FullName);
        Assert.True(install.TechPortal);
        Assert.True(install.InstallForAllUsers);
        Assert.Null(commands.Uninstallation);
    }

    [Fact]
    public void UninstallLineWithUpgradingCode()
    {
        Assert.True(AppCommands.TryParse(out var commands, ["--uninstall", "--install-dir", Dir, "--all-users", "0", "--upgrading-code", "{1234}"]));

        var uninstall = commands.Uninstallation!;
        Assert.Equal(Dir, uninstall.InstallDirectory.FullName);
        Assert.True(uninstall.IsUpgrading);
        Assert.False(uninstall.InstallForAllUsers);
        Assert.Null(commands.Installation);
    }

    [Theory]
    [InlineData(new[] { Restore }, null, false, false)]
    [InlineData(new[] { "--autostart", "https://portal.bridemex.com/a", "--unknown", Restore }, "https://portal.bridemex.com/a", true, false)]
    [InlineData(new[] { "-ToastActivated", Restore }, null, false, true)]
    public void LaunchAndForwardedLines(string[] args, string? deepLink, bool autoStart, bool toast)
    {
        Assert.True(AppCommands.TryParse(out var commands, args));

        Assert.Equal(deepLink, commands.DeepLink);
        Assert.Equal(autoStart, commands.IsAutoStart);
        Assert.Equal(toast, commands.IsToastActivated);
        Assert.Equal(args, commands.Arguments);
        Assert.Null(commands.Installation);
    }

    [Theory]
    [InlineData("--install", "--install-dir", "/opt/portal", "--all-users", "yes")]
    public void BadValuesAreRefused(params string[] args)
    {
        Assert.False(AppCommands.TryParse(out _, args));
    }
}
