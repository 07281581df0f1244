/*
 * Holds the validated inputs of an install command and derives display and file names from them.
 * Its lists collect the shortcuts and Start menu folders the install creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Portal.Core.Utils;

namespace Portal.Core {
  public class AppInstallCommandData {
    public AppInstallCommandData(DirectoryInfo installDir, Uri homepage, FileInfo favicon, FileInfo logo, string portalFileName, string? portalName, string? companyName, bool? isTechMode) {
      // portalFileName is checked first, so an empty one throws even when other arguments are
      // null.
      if(string.IsNullOrEmpty(portalFileName))
        throw new ArgumentException(paramName: nameof(portalFileName), message: $"'{nameof(portalFileName)}' cannot be null or empty.");
      InstallDirectory = installDir ?? throw new ArgumentNullException(nameof(installDir));
      Homepage = homepage ?? throw new ArgumentNullException(nameof(homepage));
      Favicon = favicon ?? throw new ArgumentNullException(nameof(favicon));
      Logo = logo ?? throw new ArgumentNullException(nameof(logo));
      CreatedShortcuts = new List<FileInfo>();
      CreatedStartMenuFolders = new List<DirectoryInfo>();

      // A blank display name falls back to the file name, and a blank company name makes
      // CompanyFileName equal to PortalFileName.
      PortalName = string.IsNullOrWhiteSpace(portalName) ? portalFileName : portalName;
      PortalFileName = portalFileName;

      var companyFileName = FileNameHelper.CleanFileName(companyName);
      if(string.IsNullOrWhiteSpace(companyName)) {
        companyFileName = portalFileName;
      }
      

      CompanyName = companyName;
      CompanyFileName = companyFileName;

      IsTechMode = isTechMode ?? false;
    }

    public DirectoryInfo InstallDirectory { get; }
    public Uri Homepage { get; }
    public FileInfo Favicon { get; }
    public FileInfo Logo { get; }
    public List<FileInfo> CreatedShortcuts { get; }
    public List<DirectoryInfo> CreatedStartMenuFolders { get; }
    public string PortalFileName { get; }
    public string? CompanyFileName { get; }
    public string PortalName { get; }
    public string? CompanyName { get; }
    public bool IsTechMode { get; }

    public bool? UseDarkTheme { get; set; }
    public string? AccentColor { get; set; }

    /// <summary>
    /// For example, file name "Portal" with company file name "Acme" gives "Portal by Acme"; with
    /// no company, both names match and the result is just "Portal".
    /// </summary>
    public string CreateShortcutDescription() {
      return PortalFileName != CompanyFileName ? $"{PortalFileName} by {CompanyFileName}" : PortalFileName;
    }
  }
}
