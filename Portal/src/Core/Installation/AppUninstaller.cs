/*
 * Undoes an installation: deletes the shortcuts and start-menu folders that installinfo.json in
 * the install directory records and, unless the uninstall is part of an upgrade, the user data
 * folder (web view data, logs, user settings) of the portal's mode.
 */
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Portal.Core.Installation;

public class AppUninstaller
{
    private readonly IOptions<AppSettings> _options;
    private readonly ILogger<AppUninstaller> _logger;

    public AppUninstaller(IOptions<AppSettings> options, ILogger<AppUninstaller> logger)
    {
        _options = options;
        _logger = logger;
    }

    public async Task UninstallAsync(AppUninstallCommands commands)
    {
        await UninstallShortcutsAsync(commands.InstallDirectory);
        if (commands.IsUpgrading)
            return;

        var paths = _options.Value.TechPortalMode == true ? AppFileSystem.TechPortalDirectories : AppFileSystem.ClientPortalDirectories;
        try
        {
            if (Directory.Exists(paths.LocalData))
                Directory.Delete(paths.LocalData, true);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Unable to delete user data " + paths.LocalData);
        }
    }

    public async Task UninstallShortcutsAsync(DirectoryInfo installDir)
    {
        var infoPath = Path.Combine(installDir.FullName, AppFileSystem.FileNames.InstallInfo);
        if (!File.Exists(infoPath))
            return;

        InstallInfoData? info = JsonSerializer.Deserialize<InstallInfoData>(await File.ReadAllTextAsync(infoPath));

        foreach (string shortcut in info?.Shortcuts ?? [])
        {
            try
            {
                File.Delete(shortcut);
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Unable to delete shortcut " + shortcut);
            }
        }

        foreach (string startMenu in info?.StartMenus ?? [])
        {
            try
            {
                if (Directory.Exists(startMenu))
                    Directory.Delete(startMenu);
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Unable to delete start menu folder " + startMenu);
            }
        }
    }
}
