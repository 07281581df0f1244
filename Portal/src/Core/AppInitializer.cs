/*
 * Builds the app's single AppConfiguration at startup and exposes it through IOptions.
 * InitializeAsync reads app settings and picks the start URL, which a deep link from the command
 * line may replace. It then checks that the branding and tab icon files exist, creates the
 * WebView2 environment in the mode's user data folder, and loads saved user settings. Any missing
 * piece or exception is logged and yields null instead of a configuration.
 */
using System;
using System.IO;
using System.Text.Json;

using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;

using Portal.Core.Branding;
using Portal.Core.UserSettings;

namespace Portal.Core {
  public class AppInitializer : IOptions<AppConfiguration> {
    private readonly AppCommands _commands;
    private readonly IOptions<AppSettings> _options;
    private readonly ILogger<AppInitializer> _logger;

    private bool _initialized;
    private AppConfiguration? _configuration;

    /// <summary>
    /// Throws until InitializeAsync has succeeded, so consumers resolved through IOptions must not
    /// read it earlier.
    /// </summary>
    public AppConfiguration Value => _configuration ?? throw new Exception("App is not initialized");

    public AppInitializer(AppCommands commands, IOptions<AppSettings> options, ILogger<AppInitializer> logger) {
      _commands = commands;
      _options = options;
      _logger = logger;
    }

    internal async Task<AppConfiguration?> InitializeAsync() {
      try {
        // A second call returns null rather than the existing configuration, so later readers
        // should use Value.
        if(_initialized)
          return null;

        _logger.LogInformation("Initialize app with arguments: {Args}", string.Join(separator: "; ", Environment.GetCommandLineArgs()));

        var appSettings = _options.Value;

        // Web view content
        var webView2Source = appSettings.GetWebAppSource();
        if(webView2Source == null) {
          _logger.LogError("App homepage is not set in appsettings");
          return null;
        }

        // Check deeplink
        if(DeepLink.TryCreate(webView2Source, _commands.DeepLink, out var deepLink)) {
          // Only a same-host deep link replaces the start URL; otherwise the configured home page
          // is kept and a warning is logged.
          if(deepLink.IsSameHost) 
            webView2Source = deepLink.AbsoluteUri;
          else
            _logger.LogWarning("The launching deep link '{DeepLink}' is not from the same host", _commands.DeepLink);
        }

        // Branding
        var branding = GetBrandingData();
        if(branding == null) {
          _logger.LogError("Failed to find branding files");
          return null;
        }

        var icons = GetIcons();
        if(icons == null) {
          _logger.LogError("Failed to find icons");
          return null;
        }

        var webView2EnvOptions = new CoreWebView2EnvironmentOptions {
          AllowSingleSignOnUsingOSPrimaryAccount = true
        };

        // TechPortalMode is nullable, so only an explicit true selects the tech folders, while
        // null or false selects the client ones. This matches how TechMode is derived in
        // AppConfiguration.
        var paths = appSettings.TechPortalMode == true ? AppFileSystem.TechPortalDirectories : AppFileSystem.ClientPortalDirectories;
        var webView2Dir = paths.LocalData;
        var webView2Env = await CoreWebView2Environment.CreateAsync(
          userDataFolder: webView2Dir,
          options: webView2EnvOptions);

        var userSettings = await ReadUserSettingsAsync(paths);
        _configuration = new AppConfiguration(webView2Env, webView2Source, branding, appSettings, _commands, icons, userSettings);
        // Set only after every step has succeeded, so a failed attempt can be retried.
        _initialized = true;

        _logger.LogInformation(_configuration.TechMode ? "App (Tech) initialized" : "App initialized");
        return _configuration;
      } catch(Exception ex) {
        _logger.LogError(ex, "Failed to initialize");
        return null;
      }
    }

    /// <summary>
    /// Checks the favicon, logo and icon in that order and stops at the first missing file, logging
    /// its path.
    /// </summary>
    private PortalBrandingData? GetBrandingData() {
      var appSettings = _options.Value;

      var faviconFile = AppFileSystem.Branding.FaviconFile;
      if(!File.Exists(faviconFile)) {
        _logger.LogError("Missing file: " + faviconFile);
        return null;
      }

      var logoFile = AppFileSystem.Branding.LogoFile;
      if(!File.Exists(logoFile)) {
        _logger.LogError("Missing file: " + logoFile);
        return null;
      }

      var icoFile = AppFileSystem.Branding.IcoFile;
      if(!File.Exists(icoFile)) {
        _logger.LogError("Missing file: " + icoFile);
        return null;
      }

      return new PortalBrandingData(appSettings.PortalName, faviconFile, logoFile, icoFile, appSettings.UseDarkTheme, appSettings.AccentColor);
    }

    private AppIcons? GetIcons() {
      var tabIconFile = Path.Combine(AppFileSystem.ResourceDirectory, AppFileSystem.FileNames.TabIcon);
      if(!File.Exists(tabIconFile)) {
        _logger.LogError("Missing file: " + tabIconFile);
        return null;
      }

      return new AppIcons(tabIconFile);
    }

    /// <summary>
    /// Falls back to default settings when the file is missing, empty, holds JSON null, or cannot
    /// be read or parsed.
    /// </summary>
    private async Task<AppUserSettings> ReadUserSettingsAsync(UserDataPaths paths) {
      try {
        if(File.Exists(paths.UserSettingsFile)) {
          var json = await File.ReadAllTextAsync(paths.UserSettingsFile);
          if(!string.IsNullOrEmpty(json)) {
            return JsonSerializer.Deserialize<AppUserSettings>(json) ?? new AppUserSettings();
          }
        }
      } catch(Exception ex) {
        _logger.LogError(ex, "Failed to read user settings");
      }
      return new AppUserSettings();
    }
  }

  public class AppConfiguration {
    public AppConfiguration(CoreWebView2Environment webViewEnv, Uri webViewSource, PortalBrandingData branding, AppSettings appSettings, AppCommands commands, AppIcons icons, AppUserSettings userSettings) {
      WebViewEnvironment = webViewEnv;
      WebViewSource = webViewSource;
      Branding = branding;
      // Built from the final start URL, so a same-host deep link chosen at startup also sets the
      // base of these links. Only its scheme, host and port matter to PortalDeepLinks.
      PortalLinks = new PortalDeepLinks(webViewSource);
      TechLinks = new TechDeepLinks(webViewSource);      
      Icons = icons;
      UserSettings = userSettings;
      TechMode = appSettings.TechPortalMode ?? false;
      IsAutoStart = commands.IsAutoStart;

      Paths = TechMode ? AppFileSystem.TechPortalDirectories : AppFileSystem.ClientPortalDirectories;
    }
    public CoreWebView2Environment WebViewEnvironment { get; }

    public Uri WebViewSource { get; }

    public PortalDeepLinks PortalLinks { get; }
    public TechDeepLinks TechLinks { get; }
    public PortalBrandingData Branding { get; }
    public AppIcons Icons { get; }
    public bool TechMode { get; }
    public bool IsAutoStart { get; }

    public UserDataPaths Paths { get; }
    public AppUserSettings UserSettings { get; }

    public bool IsTrustedHost(Uri? url) {
      if(url == null) return false;
      if(url.Authority.StartsWith(value: "localhost:", comparisonType: StringComparison.OrdinalIgnoreCase))
        return true;
      if(url.Host.EndsWith(value: ".bridemex.com", comparisonType: StringComparison.OrdinalIgnoreCase))
        return true;
      return string.Equals(WebViewSource.Host, url.Host, StringComparison.OrdinalIgnoreCase);
    }
  }

  public class PortalDeepLinks {
    public const string RequestSupportQuery = "name=support_options";
    public const string MyTicketQuery = "name=ticket_list";

    public Uri RequestSupport { get; }
    public Uri MyTickets { get; }

    public PortalDeepLinks(Uri source) {
      var basePath = source.GetLeftPart(UriPartial.Authority);
      RequestSupport = new Uri(basePath + "/portal/deeplink?" + RequestSupportQuery);
      MyTickets = new Uri(basePath + "/portal/deeplink?" + MyTicketQuery);
    }
  }
}
