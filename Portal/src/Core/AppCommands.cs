/*
 * The launcher's command line, parsed with System.CommandLine:
 *   --install --install-dir <dir> [--appsettings <file>] [--tech-portal] [--all-users <n>]
 *   --uninstall [--install-dir <dir>] [--all-users <n>] [--upgrading-code <code>]
 *   [<deep link>] [--autostart] [-ToastActivated]
 * The deep link is the first positional argument (a protocol handler or a jump-list task passes
 * a URL). Unknown tokens are tolerated; the "/cmd: ..." line that AppMessageSender appends to
 * forwarded arguments is taken by its own option so it is never read as the deep link. A bad
 * value of a known option makes TryParse return false.
 */
using System.CommandLine;
using System.IO;

namespace Portal.Core;

public class AppCommands
{
    private AppCommands(string[] arguments)
    {
        Arguments = arguments;
    }

    public AppInstallCommands? Installation { get; private init; }
    public AppUninstallCommands? Uninstallation { get; private init; }
    public string? DeepLink { get; private init; }
    public bool IsAutoStart { get; private init; }
    public bool IsToastActivated { get; private init; }

    /// <summary>
    /// The raw arguments, forwarded to the running instance.
    /// </summary>
    public string[] Arguments { get; }

    public static bool TryParse(out AppCommands commands, string[] args)
    {
        var install = new Option<bool>("--install");
        var uninstall = new Option<bool>("--uninstall");
        var installDir = new Option<DirectoryInfo?>("--install-dir");
        var appSettings = new Option<FileInfo?>("--appsettings");
        var techPortal = new Option<bool>("--tech-portal");
        var allUsers = new Option<int?>("--all-users");
        var upgradingCode = new Option<string?>("--upgrading-code");
        var deepLink = new Argument<string?>("deeplink") { Arity = ArgumentArity.ZeroOrOne };
        var autoStart = new Option<bool>("--autostart");
        var toastActivated = new Option<bool>("-ToastActivated");
        var windowCommand = new Option<string?>("/cmd");
        var root = new RootCommand
        {
            install, uninstall, installDir, appSettings, techPortal, allUsers, upgradingCode, deepLink, autoStart, toastActivated, windowCommand
        };
        root.TreatUnmatchedTokensAsErrors = false;

        ParseResult result = root.Parse(args);
        if (result.Errors.Count > 0)
        {
            commands = new AppCommands(args);
            return false;
        }

        commands = new AppCommands(args)
        {
            Installation = result.GetValue(install)
                ? new AppInstallCommands(result.GetValue(installDir), result.GetValue(appSettings), result.GetValue(techPortal), result.GetValue(allUsers))
                : null,
            // The uninstaller runs the installed launcher, so the install directory defaults to its own.
            Uninstallation = result.GetValue(uninstall)
                ? new AppUninstallCommands(result.GetValue(installDir) ?? new DirectoryInfo(AppFileSystem.InstallDirectory), result.GetValue(allUsers), result.GetValue(upgradingCode))
                : null,
            DeepLink = result.GetValue(deepLink),
            IsAutoStart = result.GetValue(autoStart),
            IsToastActivated = result.GetValue(toastActivated)
        };
        return true;
    }
}
