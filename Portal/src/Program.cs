using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Auth;
using Portal.Core.Branding;
using Portal.Core.Installation;
using Portal.Core.Notifications;
using Portal.Core.UserSettings;
using Portal.Services;
using Portal.Views;
using Serilog;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Portal.Core.AppIpc;

namespace Portal;

public static class Program
{
    public static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(5, 0);
    public static readonly DateTime LaunchTime = DateTime.UtcNow;
    public const bool IsDebug =
#if DEBUG
        true;
#else
        false;
#endif
    private static IHost? _host;

    public static IServiceProvider ServiceProvider => _host?.Services ??
        throw new ArgumentNullException(nameof(_host), "Host is not initialized");

    [STAThread]
    public static int Main(string[] args)
    {
        // Parse command
        if (!AppCommands.TryParse(out var commands, args))
        {
            return 1;
        }

        // Build host
        var host = _host = BuildHost(args, commands);

        if (commands.Installation != null)
        {
            return InstallAsync(host, commands.Installation).GetAwaiter().GetResult();
        }
        if (commands.Uninstallation != null)
        {
            return UninstallAsync(host, commands.Uninstallation).GetAwaiter().GetResult();
        }

        // Check single instance
        var singleInstanceHelper = host.Services.GetRequiredService<AppSingleInstanceHelper>();
        var singleInstanceLock = singleInstanceHelper.TryLaunchAsync().GetAwaiter().GetResult();
        if (singleInstanceLock == null)
        {
            return 0;
        }

        // Initialize app
        var appInitializer = host.Services.GetRequiredService<AppInitializer>();
        var appInitialized = appInitializer.InitializeAsync().GetAwaiter().GetResult();
        if (appInitialized == null)
        {
            return 2;
        }

        // Run app
        var logger = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(Program));
        var shellServices = host.Services.GetRequiredService<AppShellServices>();
        using (host)
        using (shellServices)
        using (singleInstanceLock)
        {
            try
            {
                host.StartAsync().GetAwaiter().GetResult();
                shellServices.Start();
                var app = host.Services.GetRequiredService<App>();
                app.InitializeComponent();
                var exitStatus = app.Run();
                host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
                return exitStatus;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Failed to start app");
                return 3;
            }
        }
    }

    private static IHost BuildHost(string[] args, AppCommands commands) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureHostConfiguration(ConfigureHostConfiguration)
            .ConfigureLogging((ctx, builder) => ConfigureAppLogging(ctx, builder, commands))
            .ConfigureServices((ctx, services) => ConfigureAppServices(ctx, services, commands))
            .Build();

    private static void ConfigureHostConfiguration(IConfigurationBuilder config)
    {
        config.SetBasePath(AppFileSystem.InstallDirectory).AddJsonFile("appsettings.json", optional: true);
    }
    private static void ConfigureAppLogging(
        HostBuilderContext context,
        ILoggingBuilder builder,
        AppCommands appCmds)
    {
        context.HostingEnvironment.ContentRootPath = AppFileSystem.InstallDirectory;
        if (appCmds.Uninstallation != null && !appCmds.Uninstallation.IsUpgrading)
        {
            return;
        }

        var isTechPortal = context.Configuration.GetValue<bool?>("TechPortalMode") == true;
        string loggingDir;
        if (isTechPortal)
        {
            loggingDir = AppFileSystem.TechPortalDirectories.Logging;
        }
        else
        {
            loggingDir = AppFileSystem.ClientPortalDirectories.Logging;
        }
        var loggerConfig = new LoggerConfiguration()
            .WriteTo.File(
                Path.Combine(loggingDir, "log.txt"),
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 1024 * 1024 * 1024,
                shared: true,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 28);
        var logger = loggerConfig.CreateLogger();
        _ = builder.AddSerilog(logger);
    }

    private static void ConfigureAppServices(
        HostBuilderContext context,
        IServiceCollection services,
        AppCommands appCmds)
    {
        // Options
        _ = services.Configure<AppSettings>(context.Configuration);

        // Background services
        _ = services
            .AddHostedService<AppMessageService>()
            .AddHostedService<AppUserPresenceService>()
            // Services
            .AddSingleton<AppNotificationService>()
            .AddHostedService(s => s.GetRequiredService<AppNotificationService>())
            .AddSingleton<AppUserSettingsService>()
            .AddHostedService(s => s.GetRequiredService<AppUserSettingsService>())
            .AddSingleton<AppShellServices>()
            .AddSingleton<AppTrayService>()
            .AddSingleton<AppJumpList>();

        // Dependency injection
        _ = services
            .AddSingleton<App>()
            .AddSingleton<MainWindow>()
            .AddSingleton<WebViewTracker>()
            .AddSingleton<AppCommands>(appCmds)
            .AddTransient<AppInstaller>()
            .AddTransient<AppUninstaller>()
            .AddSingleton<BrandingService>()
            .AddSingleton<HttpClient>()
            .AddSingleton<AppInitializer>()
            .AddSingleton<Microsoft.Extensions.Options.IOptions<AppConfiguration>, AppInitializer>(s => s.GetRequiredService<AppInitializer>())
            .AddSingleton<AppSingleInstanceHelper>()
            .AddSingleton<AppMessageReceiver>()
            .AddSingleton<AppMessageSender>()
            .AddSingleton<ApiMessageHandler>()
            .AddSingleton<ServiceRepo>()
            .AddSingleton<MsalClientApplications>()
            .AddSingleton<AuthHelper>()
            .AddSingleton<WebViewTabControlHelperFactory>()
            .AddSingleton<AppUpdateService>()
            .AddSingleton<AppEnvironment>();
    }

    private static async Task<int> InstallAsync(IHost host, AppInstallCommands commands)
    {
        var installer = host.Services.GetRequiredService<AppInstaller>();
        var result = await installer.InstallAsync(commands);
        return (int)result;
    }

    private static async Task<int> UninstallAsync(IHost host, AppUninstallCommands commands)
    {
        var uninstaller = host.Services.GetRequiredService<AppUninstaller>();
        await uninstaller.UninstallAsync(commands);
        return 0;
    }
}
