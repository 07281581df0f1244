/*
 * Keeps one running portal per user session and mode. The first launch holds a named mutex
 * (named like the message pipe, so per user, session and mode) for as long as it runs; a later
 * launch forwards its arguments to the running instance and gets no lock.
 */
using System.Threading;
using Microsoft.Extensions.Options;
using Portal.Core.AppIpc;

namespace Portal.Core;

public class AppSingleInstanceHelper
{
    private readonly AppCommands _commands;
    private readonly IOptions<AppSettings> _options;
    private readonly AppMessageSender _sender;

    public AppSingleInstanceHelper(AppCommands commands, IOptions<AppSettings> options, AppMessageSender sender)
    {
        _commands = commands;
        _options = options;
        _sender = sender;
    }

    /// <summary>
    /// The lock to hold while the app runs, or null when another instance runs (the arguments
    /// are then forwarded to it).
    /// </summary>
    public async Task<IDisposable?> TryLaunchAsync()
    {
        var isTechMode = _options.Value.TechPortalMode ?? false;
        var mutex = new Mutex(false, @"Local\" + AppMessageService.GetPipeName(isTechMode), out bool createdNew);
        if (createdNew)
            return mutex;

        mutex.Dispose();
        await _sender.SendToRunningInstanceAsync(_commands.Arguments);
        return null;
    }
}
