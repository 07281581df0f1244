/*
 * The values of the install command line: where the app is installed, the appsettings.json to
 * brand it from, tech portal mode and whether shortcuts go to all users (--all-users 1).
 */
using System.IO;

namespace Portal.Core {
  public class AppInstallCommands {
    public AppInstallCommands(DirectoryInfo? installDirectory, FileInfo? appSettings, bool techPortal, int? allUsers) {
      InstallDirectory = installDirectory;
      AppSettings = appSettings;
      TechPortal = techPortal;
      InstallForAllUsers = allUsers == 1;
    }

    public DirectoryInfo? InstallDirectory { get; }
    public FileInfo? AppSettings { get; }
    public bool TechPortal { get; }
    public bool InstallForAllUsers { get; }
  }
}
