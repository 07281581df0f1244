/*
 * Result codes for the installer. Members have no explicit values, so Ok is 0 and each later
 * member counts up by one in declaration order; for example, InvalidArguments is 1 and
 * SourceDirNotSpecified is 4. Inserting a member anywhere but the end renumbers every code after
 * it.
 */
namespace Portal.Core.Installation;

public enum AppInstallerExitCode
{
    Ok,
    InvalidArguments,
    InvalidConfiguration,
    Exception,

    SourceDirNotSpecified,
    SourceDirNotFound,

    InstallDirNotSpecified,
    InstallDirNotFound,

    AppSettingsNotSpecified,
    AppSettingsNotFound,
    AppSettingsNotInstalled,

    HomepageNotSpecified,
    HomepageNotFound,

    FaviconNotSpecified,
    FaviconNotFound,

    LogoNotSpecified,
    LogoNotFound,

    IcoNotSpecified,
    IcoNotFound,

    PortalNameNotSpecified,
    PortalNameInvalid,

    LauncherNotFound,

    //Update exe icon failure
    UpdateExeIconFailure,

    //Update exe description failure
    UpdateExeDescFailure,

    ReadAppSettingsFailure,
    UpdateAppSettingsFailure,
    CreateDesktopShortcutFailure,

    UninstallFileNotInstalled,
    UpdateUninstallFileFailure
}
