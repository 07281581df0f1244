/*
 * Forwards this launch's arguments to the running instance over the named pipe that
 * AppMessageService listens on, one argument per line. It then sends a command that restores the
 * window. Pipe errors, including having no running instance, are logged as warnings and never
 * thrown.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Portal.Core.AppIpc;

public class AppMessageSender
{
    private readonly IOptions<AppSettings> _options;
    private readonly ILogger<AppMessageSender> _logger;

    public AppMessageSender(IOptions<AppSettings> options, ILogger<AppMessageSender> logger)
    {
        _options = options;
        _logger = logger;
    }

    public async Task SendToRunningInstanceAsync(string[] args)
    {
        try
        {
            var isTechMode = _options.Value.TechPortalMode ?? false;
            // The pipe name must be computed with the same mode default as the listener, or the
            // two instances will not meet.
            var pipeName = AppMessageService.GetPipeName(isTechMode);
            _logger.LogDebug($"Try to send argument through pipe: {pipeName}");
            using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            using var writer = new System.IO.StreamWriter(client);
            // If no server accepts within 1000 ms, a TimeoutException is thrown and ends up in the
            // warning log.
            await client.ConnectAsync(1000); // Wait until we connect the server.

            //Append the incoming args to the current instance
            if (args is not null && args.Any())
            {
                foreach (var arg in args)
                {
                    await writer.WriteLineAsync(arg);
                }
            }

            // Restore the focus from the process we have received
            await writer.WriteLineAsync("/cmd: ChangeViewState=Normal");
            await writer.FlushAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Send arguments through pipe line failed.");
        }
    }
}
