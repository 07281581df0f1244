/*
 * Tests of the installer and uninstaller (AppInstaller, AppUninstaller) on a temporary install
 * directory. On Linux the desktop folder is $HOME/Desktop and the start menu folder is relative
 * to the current directory, so both are pointed at a temporary folder, and so is the user's
 * temporary folder (TMPDIR), where the source settings lie; the collection runs alone because it
 * changes them for the process.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Installation;
using Vestris.ResourceLib;

namespace Portal.Tests;

[CollectionDefinition(nameof(InstallationTests), DisableParallelization = true)]
public class InstallationCollection;

[Collection(nameof(InstallationTests))]
public class InstallationTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "portal-install-" + Guid.NewGuid().ToString("N"));
    private readonly string _installDir, _sourceDir, _desktop, _oldHome, _oldCurrent;
    private readonly string? _oldTemp = Environment.GetEnvironmentVariable("TMPDIR");

    public InstallationTests()
    {
        _installDir = Directory.CreateDirectory(Path.Combine(_root, "install")).FullName;
        _sourceDir = Directory.CreateDirectory(Path.Combine(_root, "BrideMex")).FullName;
        _desktop = Directory.CreateDirectory(Path.Combine(_root, "Desktop")).FullName;
        _oldHome = Environment.GetEnvironmentVariable("HOME")!;
        _oldCurrent = Environment.CurrentDirectory;
        Environment.SetEnvironmentVariable("HOME", _root);
        Environment.CurrentDirectory = _root;
        Environment.SetEnvironmentVariable("TMPDIR", _root);

        File.Copy(typeof(VersionResource).Assembly.Location, Path.Combine(_installDir, "BrideMex Portal.exe"));
        File.WriteAllText(Path.Combine(_installDir, "installinfo.json"), "{}");
        File.WriteAllText(Path.Combine(_installDir, "appsettings.json"), "{}");
        WriteSource(new AppSettings { Homepage = "https://portal.bridemex.com/", PortalName = "Acme/ Portal", CompanyName = "Acme" });
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Environment.CurrentDirectory = _oldCurrent;
        Environment.SetEnvironmentVariable("TMPDIR", _oldTemp);
        Directory.Delete(_root, true);
    }

    private void WriteSource(AppSettings settings) =>
        File.WriteAllText(Path.Combine(_sourceDir, "appsettings.json"), JsonSerializer.Serialize(settings));

    private static AppUninstaller Uninstaller(bool techMode) =>
        new(Options.Create(new AppSettings { TechPortalMode = techMode }), NullLogger<AppUninstaller>.Instance);

    private Task<AppInstallerExitCode> InstallAsync(bool settingsGiven = true) =>
        new AppInstaller(Uninstaller(true), NullLogger<AppInstaller>.Instance).InstallAsync(
            new AppInstallCommands(new DirectoryInfo(_installDir), settingsGiven ? new FileInfo(Path.Combine(_sourceDir, "appsettings.json")) : null, true, null));

    [Fact]
    public async Task InstallsTechPortal()
    {
        Assert.Equal(AppInstallerExitCode.Ok, await InstallAsync());

        var version = new VersionResource();
        version.LoadFrom(Path.Combine(_installDir, "BrideMex Portal.exe"));
        Assert.Equal("Acme Portal", ((StringFileInfo)version["StringFileInfo"]!)["ProductName"]);

        var info = JsonSerializer.Deserialize<InstallInfoData>(File.ReadAllText(Path.Combine(_installDir, "installinfo.json")))!;
        string startMenu = Path.Combine(_root, "Acme");
        Assert.Equal([Path.Combine(_desktop, "Acme Portal.lnk"), Path.Combine(startMenu, "Acme Portal.lnk")], info.Shortcuts);
        Assert.Equal([startMenu], info.StartMenus);
        Assert.All(info.Shortcuts!, path => Assert.True(File.Exists(path)));

        var settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(Path.Combine(_installDir, "appsettings.json")))!;
        Assert.Equal(("Acme/ Portal", "https://portal.bridemex.com/", true), (settings.PortalName, settings.Homepage, settings.TechPortalMode));
    }

    [Fact]
    public async Task WithoutASettingsPathTheOneLeftInTheUsersTempFolderIsInstalled()
    {
        Assert.Equal(AppInstallerExitCode.Ok, await InstallAsync(settingsGiven: false));
    }

    [Theory]
    [InlineData("homepage", AppInstallerExitCode.HomepageNotSpecified)]
    [InlineData("BrideMex Portal.exe", AppInstallerExitCode.LauncherNotFound)]
    [InlineData("installinfo.json", AppInstallerExitCode.UninstallFileNotInstalled)]
    public async Task FailedInstallLeavesNoShortcuts(string missing, AppInstallerExitCode expected)
    {
        if (missing == "homepage")
            WriteSource(new AppSettings { PortalName = "Acme" });
        else
            File.Delete(Path.Combine(_installDir, missing));

        Assert.Equal(expected, await InstallAsync());
        Assert.Empty(Directory.GetFiles(_desktop));
        Assert.False(Directory.Exists(Path.Combine(_root, "Acme")));
    }

    [Fact]
    public async Task UninstallRemovesRecordedShortcutsAndUserData()
    {
        string shortcut = Path.Combine(_desktop, "Acme.lnk"), startMenu = Directory.CreateDirectory(Path.Combine(_root, "Acme")).FullName;
        File.WriteAllText(shortcut, "");
        File.WriteAllText(Path.Combine(_installDir, "installinfo.json"),
            JsonSerializer.Serialize(new InstallInfoData { Shortcuts = [shortcut], StartMenus = [startMenu] }));
        string userData = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrideMex Tech")).FullName;

        await Uninstaller(true).UninstallAsync(new AppUninstallCommands(new DirectoryInfo(_installDir), null, null));

        Assert.False(File.Exists(shortcut));
        Assert.False(Directory.Exists(startMenu));
        Assert.False(Directory.Exists(userData));
    }
}
