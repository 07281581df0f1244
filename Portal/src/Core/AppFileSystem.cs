/*
 * Resolves, once in a static constructor, the fixed file and folder locations the app uses. These
 * are the install and resource folders beside the running assembly, a per-mode user data tree
 * under the local application data folder, and the branding image paths. UserDataPaths and
 * AppBrandingFiles are immutable holders built from these values.
 */
using System;
using System.IO;
using System.Reflection;

namespace Portal.Core {
  internal static class AppFileSystem {
    internal static class FileNames {
      public const string InstallInfo = "installinfo.json";
      public const string AppSettings = "appsettings.json";
      public const string LauncherExe = "BrideMex Portal.exe";
      public const string LauncherIco = "BrideMex Portal.ico";
      public const string Favicon = "favicon.png";
      public const string Logo = "logo.png";
      public const string TabIcon = "tab_black.png";
      public const string UserSettings = "UserSettings.json";
      public const string MsalCache = ".msalcache.bin3";
    }

    internal static class FolderNames {
      public const string Resources = "Resources";
      public const string ClientPortalLocalData = "BrideMex Portal";
      public const string TechPortalLocalData = "BrideMex Tech";
      public const string Logs = "logs";
      public const string Assets = "assets";
    }

    // install directory is the path where the app is installed
    public static readonly string InstallDirectory;

    // resource directory is the path where the app icons, favicon and logo are stored
    public static readonly string ResourceDirectory;

    public const string TempFolder = @"C:\Temp\BrideMex";

    public static readonly UserDataPaths TechPortalDirectories;
    public static readonly UserDataPaths ClientPortalDirectories;

    public static readonly AppBrandingFiles Branding;

    /// <summary>
    /// Runs once before first use of any static member, so every caller sees the same paths. If the
    /// assembly location has no directory part, the current working directory is used instead.
    /// </summary>
    static AppFileSystem() {
      var assemblyPath = Assembly.GetExecutingAssembly().Location!;
      var assemblyDir = Path.GetDirectoryName(assemblyPath) ?? Environment.CurrentDirectory;
      InstallDirectory = assemblyDir;
      ResourceDirectory = Path.Combine(assemblyDir, FolderNames.Resources);

      var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

      // Tech and client modes get separate roots, so their logs, assets, settings and web view
      // data never share a folder.
      TechPortalDirectories = new UserDataPaths(localAppDataPath, FolderNames.TechPortalLocalData);
      ClientPortalDirectories = new UserDataPaths(localAppDataPath, FolderNames.ClientPortalLocalData);
      // The .ico file lives directly in the install folder, while the favicon and logo sit in its
      // Resources subfolder.
      Branding = new AppBrandingFiles(
        Path.Combine(assemblyDir, FileNames.LauncherIco),
        Path.Combine(ResourceDirectory, FileNames.Favicon),
        Path.Combine(ResourceDirectory, FileNames.Logo)
      );
    }
  }

  public class UserDataPaths {
    public String LocalData { get; }
    public String Logging { get; }
    public String Assets { get; }
    public string UserSettingsFile { get; }

    public UserDataPaths(string localDataRoot, string appFolderName) {
      var root = Path.Combine(localDataRoot, appFolderName);
      LocalData = root;
      Logging = Path.Combine(root, AppFileSystem.FolderNames.Logs);
      Assets = Path.Combine(root, AppFileSystem.FolderNames.Assets);
      UserSettingsFile = Path.Combine(root, AppFileSystem.FileNames.UserSettings);
    }
  }

  internal class AppBrandingFiles {
    public AppBrandingFiles(string icoFile, string faviconFile, string logoFile) {
      IcoFile = icoFile;
      FaviconFile = faviconFile;
      LogoFile = logoFile;
    }

    public string IcoFile { get; }
    public string FaviconFile { get; }
    public string LogoFile { get; }
  }
}
