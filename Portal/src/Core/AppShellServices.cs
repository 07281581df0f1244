/*
 * Starts the shell's UI services (the tray icon and the jump list) before the app runs, and stops
 * them when the program disposes it at the end.
 */
namespace Portal.Core;

public sealed class AppShellServices : IDisposable
{
    private readonly IHostedUiService[] _services;

    public AppShellServices(AppTrayService trayService, AppJumpList jumpList)
    {
        _services = [trayService, jumpList];
    }

    public void Start()
    {
        foreach (var service in _services)
        {
            service.Start();
        }
    }

    public void Dispose()
    {
        foreach (var service in _services)
        {
            service.Stop();
        }
    }
}
