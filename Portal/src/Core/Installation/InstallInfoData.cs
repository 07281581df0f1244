/*
 * The record of an installation kept in installinfo.json in the install directory: the names
 * used and the shortcuts and start-menu folders created, which the uninstaller removes.
 */
namespace Portal.Core.Installation;

public class InstallInfoData
{
    public string? PortalFileName { get; set; }
    public string? CompanyFileName { get; set; }
    public string[]? Shortcuts { get; set; }
    public string[]? StartMenus { get; set; }
}
