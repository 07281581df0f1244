/*
 * Runs the listening side of the single-instance channel. Each ListenAsync call opens a fresh pipe
 * server, waits for one client, reads its lines until it disconnects and passes them to
 * AppMessageReceiver. ExecuteAsync repeats this until a listen reports it should stop. GetPipeName
 * combines the mode with a per-user, per-session name, so instances in different modes or sessions
 * never receive each other's arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Portal.Core.AppIpc;

public class AppMessageService : BackgroundService
{
    private readonly AppMessageReceiver _receiver;
    private readonly IOptions<AppSettings> _options;
    private readonly ILogger<AppMessageService> _logger;
    private static string _uniqueSessionName;
    private const string ProcessPipeName = "BrideMexMsgPipe";

    public AppMessageService(
        AppMessageReceiver receiver,
        IOptions<AppSettings> options,
        ILogger<AppMessageService> logger)
    {
        _receiver = receiver;
        _options = options;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // ListenAsync returns false on cancellation or an unexpected error, which ends the
        // service. An IOException leaves it true, so a broken connection costs only that one
        // message.
        while (await ListenAsync(cancellationToken))
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
        }
    }

    private async Task<bool> ListenAsync(CancellationToken cancellationToken)
    {
        try
        {
            var isTechMode = _options.Value.TechPortalMode ?? false;
            var pipeName = GetPipeName(isTechMode);
            _logger.LogDebug($"Try to open pipe server: {pipeName}");
            // Up to 10 server instances may share this pipe name.
            var server = new NamedPipeServerStream(
                pipeName,
                PipeDirection.InOut,
                10,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                10,
                10);
            await using (server)
            using (var reader = new StreamReader(server))
            {
                await server.WaitForConnectionAsync(cancellationToken);
                _logger.LogDebug("Argument Received");
                var arguments = new List<string>();
                // The sender writes its lines and then disposes its end, so reading continues
                // until the client disconnects. ReadLineAsync gives null at end of stream, and
                // null or empty lines are skipped.
                while (server.IsConnected)
                {
                    var input = await reader.ReadLineAsync();
                    if (!string.IsNullOrEmpty(input))
                    {
                        arguments.Add(input);
                    }
                }
                _receiver.AddNewMessage(arguments);
            }
        }
        catch (TaskCanceledException e)
        {
            _logger.LogInformation($"Message service stopping: {e.Message}");
            return false;
        }
        catch (OperationCanceledException e)
        {
            _logger.LogInformation($"Message service stopping: {e.Message}");
            return false;
        }
        catch (IOException e)
        {
            _logger.LogError(e, "IOException occurred in message pipe");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception occurred in message pipe");
            return false;
        }

        return true;
    }

    public static string UniqueSessionName
    {
        get
        {
            // The value is cached in a static field. GetUserUniqueId never returns a blank value,
            // so it is computed on first read.
            if (string.IsNullOrWhiteSpace(_uniqueSessionName))
            {
                _uniqueSessionName = GetUserUniqueId();
            }
            return _uniqueSessionName;
        }
    }

    private static string GetUserUniqueId()
    {
        // Example: user name "Admin " in session 2 gives "admin~2", and an empty user name gives
        // "unknown~2".
        var current = Environment.UserName;
        current = string.IsNullOrEmpty(current) ? "unknown" : current.Trim().ToLowerInvariant();

        var process = Process.GetCurrentProcess();
        //need the session id to support remote desktop and known users
        current = string.Join("~", new[] { current, process.SessionId.ToString() });
        return current;
    }

    #region Public Methods

    /// <summary>
    /// Returns the name of the pipe that the secondary application will use
    /// when it pipes its command line arguments to the running instance,
    /// and the running instance is listening for them.
    /// </summary>
    public static string GetPipeName(bool isTechMode)
    {
        // Tech mode with session name "admin~1" gives the constant prefix followed by
        // "tech-admin~1". The bare prefix is used only for a blank session name, which
        // GetUserUniqueId does not produce.
        var processMode = isTechMode ? "tech" : "portal";
        if (!string.IsNullOrWhiteSpace(UniqueSessionName))
        {
            return $"{ProcessPipeName}{processMode}-{UniqueSessionName}";
        }
        return ProcessPipeName;
    }

    #endregion
}
