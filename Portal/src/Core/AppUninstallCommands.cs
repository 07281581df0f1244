/*
 * Carries uninstall arguments: a null allUsers becomes 0, and only exactly 1 sets
 * InstallForAllUsers (2 stays 2 and false). Any non-empty upgrading code marks the run as an
 * upgrade.
 */
using System.CommandLine;
using System.IO;

namespace Portal.Core {
  public class AppUninstallCommands {
    public AppUninstallCommands(DirectoryInfo installDirectory, int? allUsers, string? upgradingCode) {
      InstallDirectory = installDirectory;
      AllUsers = allUsers ?? 0;
      InstallForAllUsers = allUsers == 1;
      UpgradingCode = upgradingCode;
      IsUpgrading = !string.IsNullOrEmpty(upgradingCode);
    }

    public DirectoryInfo InstallDirectory { get; }
    public int AllUsers { get; }
    public string? UpgradingCode { get; }
    public bool InstallForAllUsers { get; }
    public bool IsUpgrading { get; }
  }
}
