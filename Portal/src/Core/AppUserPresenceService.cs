/*
 * Tells the trusted tabs' pages when the user leaves (the Windows session is locked) and comes
 * back (it is unlocked).
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Portal.Services;

namespace Portal.Core;

public class AppUserPresenceService(ServiceRepo serviceRepo) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        return Task.CompletedTask;
    }

    private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
        if (e.Reason == SessionSwitchReason.SessionLock)
        {
            serviceRepo.NotifyUserPresence(false);
        }
        else if (e.Reason == SessionSwitchReason.SessionUnlock)
        {
            serviceRepo.NotifyUserPresence(true);
        }
    }
}
