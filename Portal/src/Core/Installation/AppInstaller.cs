/*
 * Brands a launcher that is already in the install folder, adds desktop and Start Menu shortcuts,
 * and returns an exit code for each outcome. The public InstallAsync first builds
 * AppInstallCommandData from the command options and an app settings JSON file. It then runs the
 * private InstallAsync steps in a fixed order and stops at the first code that is not Ok. The
 * shortcut steps record each .lnk and each newly made Start Menu folder on that shared data
 * object. Those lists are written into the install info file, and RollBackChanges uses them to
 * delete the items when the result is not Ok.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Portal.Core.Branding;
using Portal.Core.Utils;
using Vestris.ResourceLib;

namespace Portal.Core.Installation;

public class AppInstaller
{
    /// <summary>
    /// Portal name used when tech mode is on and the settings give a blank name. It still goes
    /// through file name cleaning like any other name.
    /// </summary>
    private const string DefaultTechPortalName = "BrideMex Tech";

    private readonly AppUninstaller _uninstaller;
    private readonly ILogger<AppInstaller> _logger;

    public AppInstaller(AppUninstaller uninstaller, ILogger<AppInstaller> logger)
    {
        _uninstaller = uninstaller;
        _logger = logger;
    }

    /// <summary>
    /// When no command data can be built, this returns the validation code early: nothing has been
    /// created yet, so no rollback runs. After that, any code other than Ok from the install steps
    /// triggers RollBackChanges, including the code for a caught exception. RollBackChanges touches
    /// only the shortcuts and Start Menu folders recorded on data, not the icon, resource or
    /// executable edits.
    /// </summary>
    public async Task<AppInstallerExitCode> InstallAsync(AppInstallCommands commands)
    {
        AppInstallCommandData? data;
        
        // 1. Get Command Data
        try
        {
            _logger.LogInformation("Installing app with arguments: " + string.Join("; ", Environment.GetCommandLineArgs()));
            (AppInstallerExitCode commandCode, data) = await EnsureCommandDataAsync(commands);
            // A null data means a check failed, and commandCode holds the reason for it.
            if (data is null)
                return commandCode;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to initialize app");
            return AppInstallerExitCode.Exception;
        }

        // 2. Perform install
        AppInstallerExitCode code;
        try
        {
            code = await InstallAsync(commands, data);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to initialize app");
            code = AppInstallerExitCode.Exception;
        }

        // 3. Perform Rollback
        if (code != AppInstallerExitCode.Ok)
            RollBackChanges(data);

        // 4. Print Result
        _logger.LogInformation($"Initialization finished with code {code}");
        return code;
    }

    /// <summary>
    /// Runs the branding steps in order and returns the first code that is not Ok. The .ico must be
    /// written before UpdateBrandedExecutableIcon reads it. The uninstall records must come after
    /// both shortcut steps, because they serialize the shortcut and folder lists those steps fill.
    /// </summary>
    private async Task<AppInstallerExitCode> InstallAsync(AppInstallCommands commands, AppInstallCommandData data)
    {
        string launcherPath = Path.Combine(data.InstallDirectory.FullName, AppFileSystem.FileNames.LauncherExe);
        // The launcher must already be in the install directory, because the later steps edit it
        // in place.
        if (!File.Exists(launcherPath))
        {
            _logger.LogError("File not found: " + launcherPath);
            return AppInstallerExitCode.LauncherNotFound;
        }

        string ico = Path.Combine(data.InstallDirectory.FullName, AppFileSystem.FileNames.LauncherIco);
        // In tech mode the favicon or logo may be missing. UpdateIcoAsync then leaves the .ico
        // alone and still returns Ok.
        AppInstallerExitCode code = await UpdateIcoAsync(ico, data.Favicon, data.Logo);
        if (code != AppInstallerExitCode.Ok)
            return code;

        string resourceDir = Path.Combine(data.InstallDirectory.FullName, AppFileSystem.FolderNames.Resources);
        // CreateDirectory does nothing when the folder already exists, so a repeat install reuses
        // it.
        Directory.CreateDirectory(resourceDir);

        // A missing source image is skipped with Ok. In tech mode the resources folder may
        // therefore keep older copies or hold none.
        code = UpdateResource(resourceDir, AppFileSystem.FileNames.Favicon, data.Favicon);
        if (code != AppInstallerExitCode.Ok)
            return code;

        code = UpdateResource(resourceDir, AppFileSystem.FileNames.Logo, data.Logo);
        if (code != AppInstallerExitCode.Ok)
            return code;

        code = UpdateBrandedExecutableDescription(launcherPath, data.PortalFileName);
        if (code != AppInstallerExitCode.Ok)
            return code;

        // Example: in tech mode with a logo but no favicon, no .ico is written. If none is left
        // from an earlier run, this step returns IcoNotFound and the install stops before any
        // shortcut exists.
        code = UpdateBrandedExecutableIcon(launcherPath, ico, data.Logo);
        if (code != AppInstallerExitCode.Ok)
            return code;

        // Runs before any new shortcut is made and gets only the install directory. Its result is
        // not checked, and an exception from it reaches the outer catch as Exception.
        await _uninstaller.UninstallShortcutsAsync(data.InstallDirectory);

        code = CreateDesktopShortcut(commands, data, launcherPath);
        if (code != AppInstallerExitCode.Ok)
            return code;

        code = CreateStartMenuShortcut(commands, data, launcherPath);
        if (code != AppInstallerExitCode.Ok)
            return code;

        // A failed icon cache refresh is only logged, so it never changes the result.
        RefreshIconCache();

        code = await CreateUninstallRecordsAsync(data);
        if (code != AppInstallerExitCode.Ok)
            return code;

        // Settings are written last, so a failure here still rolls back the shortcuts recorded
        // earlier.
        return await UpdateAppSettingsAsync(data);
    }

    /// <summary>
    /// Prefers an explicit settings path that exists. If that path is null or missing, it falls
    /// back to a fixed file name under a folder in the current user's temp directory, and it
    /// returns null when neither exists. The chosen file's folder later serves as the source of the
    /// favicon and logo.
    /// </summary>
    private static FileInfo? ResolveAppSettingsLocation(AppInstallCommands commands)
    {
        FileInfo? appSettings = commands.AppSettings;
        if (appSettings is not null && appSettings.Exists)
            return appSettings;

        // When installed from branded launcher CLI, the branded launcher can leave
        // a temporary appsettings.json in the user's own temporary folder.
        string brandedTemporaryAppSettingsPath = Path.Combine(Path.GetTempPath(), "BrideMex", AppFileSystem.FileNames.AppSettings);
        if (File.Exists(brandedTemporaryAppSettingsPath))
            return new FileInfo(brandedTemporaryAppSettingsPath);

        return null;
    }

    /// <summary>
    /// Checks inputs in a fixed order and returns the first failing code with null data, or Ok with
    /// a filled data object. Tech mode is on when either the command flag or the settings flag is
    /// true, and a missing settings flag counts as false. Tech mode relaxes two rules: the favicon
    /// and logo may be absent, and a blank portal name falls back to the default.
    /// </summary>
    private async Task<(AppInstallerExitCode, AppInstallCommandData?)> EnsureCommandDataAsync(AppInstallCommands commands)
    {
        FileInfo? settings = ResolveAppSettingsLocation(commands);
        if (settings is null)
        {
            _logger.LogError("AppSettings is not specified");
            return (AppInstallerExitCode.AppSettingsNotSpecified, null);
        }

        if (!settings.Exists)
        {
            _logger.LogError($"AppSettings {settings} doesn't exist");
            return (AppInstallerExitCode.AppSettingsNotFound, null);
        }

        var (settingsReadCode, appsettings) = await ReadAppSettingsAsync(settings);
        if (appsettings is null)
            return (settingsReadCode, null);

        bool isTechMode = commands.TechPortal || (appsettings.TechPortalMode ?? false);
        
        DirectoryInfo? installDir = commands.InstallDirectory;
        if (installDir is null)
        {
            _logger.LogError("Installation directory is not specified");
            return (AppInstallerExitCode.InstallDirNotSpecified, null);
        }
        if (!installDir.Exists)
        {
            _logger.LogError($"Installation directory {installDir} doesn't exist");
            return (AppInstallerExitCode.InstallDirNotFound, null);
        }

        // The favicon and logo are read from the folder that holds the settings file. With the
        // temp fallback, they come from that temp folder.
        DirectoryInfo? sourceDir = settings.Directory;
        if (sourceDir is null)
            return (AppInstallerExitCode.SourceDirNotSpecified, null);
        if (!sourceDir.Exists)
            return (AppInstallerExitCode.SourceDirNotFound, null);

        // The FileInfo objects are kept even when their files are missing. Later steps check
        // Exists again and skip the missing ones.
        FileInfo favicon = new(Path.Combine(sourceDir.FullName, AppFileSystem.FileNames.Favicon));
        if (!isTechMode && !favicon.Exists)
        {
            _logger.LogError($"Favicon {favicon} doesn't exist");
            return (AppInstallerExitCode.FaviconNotFound, null);
        }

        FileInfo logo = new(Path.Combine(sourceDir.FullName, AppFileSystem.FileNames.Logo));
        if (!isTechMode && !logo.Exists)
        {
            _logger.LogError($"Logo {logo} doesn't exist");
            return (AppInstallerExitCode.LogoNotFound, null);
        }

        string? homepage = appsettings.Homepage;
        if (string.IsNullOrWhiteSpace(homepage))
        {
            _logger.LogError("App homepage is not specified");
            return (AppInstallerExitCode.HomepageNotSpecified, null);
        }

        // The homepage must be an absolute URI. A value with a scheme passes, while a bare host
        // name with no scheme fails and gives HomepageNotFound.
        if (!Uri.TryCreate(homepage, UriKind.Absolute, out Uri? uri))
        {
            _logger.LogError("App homepage is invalid");
            return (AppInstallerExitCode.HomepageNotFound, null);
        }

        string? portalName = appsettings.PortalName;
        if (string.IsNullOrWhiteSpace(portalName))
        {
            if (isTechMode)
            {
                portalName = DefaultTechPortalName;
            }
            else
            {
                _logger.LogError("Portal name is not specified");
                return (AppInstallerExitCode.PortalNameNotSpecified, null);
            }
        }
        // The cleaned name is checked again, and a name that is blank after cleaning is rejected
        // as PortalNameInvalid.
        portalName = FileNameHelper.CleanFileName(portalName);
        if (string.IsNullOrWhiteSpace(portalName))
        {
            _logger.LogError("Portal name is invalid");
            return (AppInstallerExitCode.PortalNameInvalid, null);
        }

        // The comparison is case-sensitive: a cleaned name of exactly "Portal" becomes "Support
        // Portal", while "portal" is left as it is.
        if (portalName == "Portal")
            portalName = "Support Portal";

        // The cleaned name and the raw settings name are both passed, along with the raw company
        // name. Theme and accent color are copied unchanged from the settings.
        AppInstallCommandData data = new(installDir,
            uri,
            favicon,
            logo,
            portalName,
            appsettings.PortalName,
            appsettings.CompanyName,
            isTechMode)
        {
            UseDarkTheme = appsettings.UseDarkTheme,
            AccentColor = appsettings.AccentColor
        };
        
        return (AppInstallerExitCode.Ok, data);
    }

    /// <summary>
    /// Builds the .ico only when both logo and favicon exist, combining them through ImagingHelper
    /// into one icon file. Otherwise it writes nothing and returns Ok, leaving any existing .ico as
    /// it was.
    /// </summary>
    private async ValueTask<AppInstallerExitCode> UpdateIcoAsync(string filePath, FileInfo favicon, FileInfo logo)
    {
        try
        {
            if (logo.Exists && favicon.Exists)
            {
                // File.Create replaces the contents of any existing .ico at this path.
                await using FileStream fs = File.Create(filePath);
                using Bitmap logoBitmap = new(logo.FullName), faviconBitmap = new(favicon.FullName);
                ImagingHelper.ConvertToIcon(logoBitmap, faviconBitmap, fs);
                await fs.FlushAsync();
            }
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed convert ico file");
            return AppInstallerExitCode.Exception;
        }
    }

    /// <summary>
    /// Copies source into the resources folder under the target name and overwrites an older copy.
    /// A missing source counts as success.
    /// </summary>
    private AppInstallerExitCode UpdateResource(string resourceDir, string target, FileInfo source)
    {
        try
        {
            if (!source.Exists)
                return AppInstallerExitCode.Ok;
            
            string targetFilePath = Path.Combine(resourceDir, target);
            source.CopyTo(targetFilePath, true);
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, $"Failed update file '{target}'");
            return AppInstallerExitCode.Exception;
        }
    }

    /// <summary>
    /// Writes the .ico into the launcher executable as its icon directory resource. A missing logo
    /// skips the step with Ok, while a present logo with no .ico on disk gives IcoNotFound.
    /// </summary>
    private AppInstallerExitCode UpdateBrandedExecutableIcon(string brandedLauncherPath, string ico, FileInfo logo)
    {
        try
        {
            if (!logo.Exists)
                return AppInstallerExitCode.Ok;

            if (!File.Exists(ico))
                return AppInstallerExitCode.IcoNotFound;

            var icoFile = new IconFile(ico);
            var resource = new IconDirectoryResource(icoFile);
            resource.SaveTo(brandedLauncherPath);
            
            _logger.LogInformation("App icon updated");
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, $"Failed to brand executable icon. From <{logo.FullName}> to <{brandedLauncherPath}>");
            return AppInstallerExitCode.UpdateExeIconFailure;
        }
    }

    /// <summary>
    /// Loads the launcher's version resource, sets ProductName and FileDescription to the cleaned
    /// portal name, and saves it back under the neutral language ID. A version resource without a
    /// StringFileInfo block counts as a failure and is not skipped.
    /// </summary>
    private AppInstallerExitCode UpdateBrandedExecutableDescription(string brandedLauncherPath, string brandedPortalName)
    {
        try
        {
            VersionResource versionResource = new();
            versionResource.LoadFrom(brandedLauncherPath);

            if (versionResource["StringFileInfo"] is not StringFileInfo stringFileInfo)
            {
                _logger.LogWarning("Unable to update product name or file description");
                return AppInstallerExitCode.UpdateExeDescFailure;
            }

            stringFileInfo["ProductName"] = brandedPortalName;
            stringFileInfo["FileDescription"] = brandedPortalName;
            versionResource.Language = ResourceUtil.NEUTRALLANGID;
            versionResource.SaveTo(brandedLauncherPath);
            
            _logger.LogInformation("App product name updated");
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to brand executable description");
            return AppInstallerExitCode.UpdateExeDescFailure;
        }
    }

    private void RefreshIconCache()
    {
        try
        {
            WindowsIconCacheHelper.Refresh();
        }
        catch (Exception err)
        {
            _logger.LogWarning(err, "Failed to refresh icon cache");
        }
    }

    /// <summary>
    /// Rewrites the install info file as indented JSON. It holds the portal and company file names
    /// and the full path of every shortcut and Start Menu folder recorded so far. The file must
    /// already exist in the install directory; otherwise UninstallFileNotInstalled is returned and
    /// nothing is written.
    /// </summary>
    private async Task<AppInstallerExitCode> CreateUninstallRecordsAsync(AppInstallCommandData data)
    {
        try
        {
            InstallInfoData installInfo = new()
            {
                PortalFileName = data.PortalFileName,
                CompanyFileName = data.CompanyFileName,
                Shortcuts = data.CreatedShortcuts.Select(i => i.FullName).ToArray(),
                StartMenus = data.CreatedStartMenuFolders.Select(i => i.FullName).ToArray()
            };

            var infoPath = Path.Combine(data.InstallDirectory.FullName, AppFileSystem.FileNames.InstallInfo);
            if (!File.Exists(infoPath))
                return AppInstallerExitCode.UninstallFileNotInstalled;
            
            string brandedInfoJson = JsonSerializer.Serialize(installInfo, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            await File.WriteAllTextAsync(infoPath, brandedInfoJson);
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to update appsettings");
            return AppInstallerExitCode.UpdateUninstallFileFailure;
        }
    }

    /// <summary>
    /// An empty file, or JSON that deserializes to null such as the literal null, returns
    /// ReadAppSettingsFailure without logging. Malformed JSON and read errors throw, are logged,
    /// and give the same code.
    /// </summary>
    private async Task<(AppInstallerExitCode, AppSettings?)> ReadAppSettingsAsync(FileInfo file)
    {
        try
        {
            string appSettingsJson = await File.ReadAllTextAsync(file.FullName);
            if (string.IsNullOrEmpty(appSettingsJson))
                return (AppInstallerExitCode.ReadAppSettingsFailure, null);

            AppSettings? appSettings = JsonSerializer.Deserialize<AppSettings>(appSettingsJson);
            return appSettings is null
                ? (AppInstallerExitCode.ReadAppSettingsFailure, null)
                : (AppInstallerExitCode.Ok, appSettings);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to read appsettings");
            return (AppInstallerExitCode.ReadAppSettingsFailure, null);
        }
    }

    private async Task<AppInstallerExitCode> UpdateAppSettingsAsync(AppInstallCommandData data)
    {
        try
        {
            AppSettings appSettings = new()
            {
                PortalName = data.PortalName,
                CompanyName = data.CompanyName,
                Homepage = data.Homepage.ToString(),
                TechPortalMode = data.IsTechMode,
                UseDarkTheme = data.UseDarkTheme,
                AccentColor = data.AccentColor
            };

            var infoPath = Path.Combine(data.InstallDirectory.FullName, AppFileSystem.FileNames.AppSettings);
            if (!File.Exists(infoPath))
                return AppInstallerExitCode.AppSettingsNotInstalled;
            
            string brandedInfoJson = JsonSerializer.Serialize(appSettings, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            await File.WriteAllTextAsync(infoPath, brandedInfoJson);
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to update appsettings file");
            return AppInstallerExitCode.UpdateAppSettingsFailure;
        }
    }

    /// <summary>
    /// Places the shortcut on the common desktop when installing for all users, or else on the
    /// current user's desktop, named after the portal file name. The path is added to
    /// CreatedShortcuts only after Save succeeds, so rollback skips a link this run failed to
    /// create.
    /// </summary>
    private AppInstallerExitCode CreateDesktopShortcut(AppInstallCommands commands, AppInstallCommandData data, string launcherPath)
    {
        var desktopPath =
            commands.InstallForAllUsers
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
                    $"{data.PortalFileName}.lnk")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    $"{data.PortalFileName}.lnk");

        try
        {
            CreateShortcut(launcherPath, desktopPath, data.InstallDirectory.FullName, data.CreateShortcutDescription());
            data.CreatedShortcuts.Add(new(desktopPath));
            _logger.LogInformation("App shortcut: " + desktopPath);
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to shortcut file " + desktopPath);
            return AppInstallerExitCode.CreateDesktopShortcutFailure;
        }
    }

    /// <summary>
    /// Uses a company-named subfolder of the common or per-user Start Menu. A null company file
    /// name becomes an empty string, which puts the shortcut directly in the Start Menu root. That
    /// folder already exists, so nothing is recorded for folder rollback, and rollback never
    /// removes a folder that was there before.
    /// </summary>
    private AppInstallerExitCode CreateStartMenuShortcut(AppInstallCommands commands, AppInstallCommandData data, string launcherPath)
    {
        var startMenusPath =
            commands.InstallForAllUsers
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), data.CompanyFileName ?? "")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), data.CompanyFileName ?? "");
        
        var shortcutPath =
            Path.Combine(startMenusPath, $"{data.PortalFileName}.lnk");

        try
        {
            DirectoryInfo startMenuDir = new(startMenusPath);
            if (!startMenuDir.Exists)
            {
                startMenuDir.Create();
                data.CreatedStartMenuFolders.Add(startMenuDir);
            }
            
            CreateShortcut(launcherPath, shortcutPath, data.InstallDirectory.FullName, data.CreateShortcutDescription());
            data.CreatedShortcuts.Add(new(shortcutPath));
            _logger.LogInformation("App shortcut: " + shortcutPath);
            return AppInstallerExitCode.Ok;
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to shortcut file " + shortcutPath);
            return AppInstallerExitCode.CreateDesktopShortcutFailure;
        }
    }

    /// <summary>
    /// Creates the .lnk through the Windows Script Host COM object, which writes the link only when
    /// Save is called. COM errors come up as exceptions to the calling step's catch.
    /// </summary>
    private void CreateShortcut(
        string targetPath, 
        string linkPath, 
        string workingDirectory, 
        string description)
    {
        var shell = new IWshRuntimeLibrary.WshShell();
        var ws = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkPath);
        ws.Description = description;
        ws.TargetPath = targetPath;
        ws.WorkingDirectory = workingDirectory;
        ws.Save();
    }

    /// <summary>
    /// Deletes the recorded shortcuts first and the recorded folders after, because the
    /// non-recursive Delete throws on a folder that still holds files. Each item is tried on its
    /// own and failures are only logged, so one failure does not stop the rest.
    /// </summary>
    private void RollBackChanges(AppInstallCommandData data)
    {
        foreach (FileInfo file in data.CreatedShortcuts)
        {
            try
            {
                if (file.Exists)
                    file.Delete();
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Unable to delete shortcut " + file.Name);
            }
        }
        
        foreach (DirectoryInfo dir in data.CreatedStartMenuFolders)
        {
            try
            {
                if (dir.Exists)
                    dir.Delete();
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Unable to delete start menu folder " + dir.FullName);
            }
        }
    }
}
