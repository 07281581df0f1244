/*
 * Receives raw IPC messages and processes them on an ActionBlock that runs up to two at a time, so
 * messages may finish out of order. Each message is deserialized, checked against the trusted-host
 * setting, and checked for a non-empty Id and Path. It is then routed to ServiceRepo: messages
 * without a Status are host API requests, those with one are client responses, and invalid ones go
 * to ProcessBadMessage. Unparseable messages are logged and dropped.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Ipc;
using Portal.Services.Utils;

namespace Portal.Services;

public class ApiMessageHandler
{
    private readonly AppConfiguration _configuration;
    private readonly ILogger<ApiMessageHandler> _logger;
    private readonly ActionBlock<RawIpcMessage> _ipcProcessor;

    public ServiceRepo ServiceRepo { get; }

    public ApiMessageHandler(ServiceRepo serviceRepo, IOptions<AppConfiguration> options, ILogger<ApiMessageHandler> logger)
    {
        ServiceRepo = serviceRepo;
        _logger = logger;
        _configuration = options.Value;

        _ipcProcessor = new ActionBlock<RawIpcMessage>(SafeProcessAsync, new ExecutionDataflowBlockOptions
        {
            MaxDegreeOfParallelism = 2
        });
    }

    public async Task StartProcessAsync(RawIpcMessage message)
    {
        // Completes once the block accepts the message, not once it has been processed.
        await _ipcProcessor.SendAsync(message);
    }

    private async Task SafeProcessAsync(RawIpcMessage data)
    {
        // Catches everything because an exception escaping the ActionBlock delegate would fault
        // the block and stop it accepting further messages.
        try
        {
            _logger.LogDebug("Request from {Source} {Content}", data.Source, data.Content);

            if (TryParseMessage(data) is not { } message)
            {
                return;
            }

            if (!TryValidateMessage(data.Source, message, out var error))
            {
                ServiceRepo.ProcessBadMessage(error);
                return;
            }

            if (message.Content.Status == null)
            {
                await ServiceRepo.ProcessHostApiRequestAsync(message);
            }
            else
            {
                ServiceRepo.ProcessClientApiResponse(message);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to handle message");
        }
    }

    private IpcMessageData? TryParseMessage(RawIpcMessage message)
    {
        try
        {
            // Empty content and a JSON null both yield null, which SafeProcessAsync treats as a
            // message to drop.
            if (string.IsNullOrEmpty(message.Content)) return null;

            var ipc = JsonSerializer.Deserialize<IpcMessage>(message.Content, ServiceRepo.Options);

            return ipc is not null ? new IpcMessageData(ipc, message.Context) : null;
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to deserialize IPC message: {Error}", e.Message);

            return null;
        }
    }

    private bool TryValidateMessage(string source, IpcMessageData data, [NotNullWhen(false)] out IpcMessageData? error)
    {
        // The source is checked first, so a message from an untrusted host gets a forbidden
        // response even if its Id or Path is also empty.
        if (!IsValidIpcSource(source))
        {
            error = ResponseHelper.CreateForbiddenResponse(data,
                "The domain of the host is different from app setting's setting.");

            return false;
        }

        var message = data.Content;

        if (string.IsNullOrEmpty(message.Id))
        {
            error = ResponseHelper.CreateBadRequestResponse(data, "Request ID cannot be empty");

            return false;
        }

        if (string.IsNullOrEmpty(message.Path))
        {
            error = ResponseHelper.CreateBadRequestResponse(data, "Request path cannot be empty");

            return false;
        }

        error = null;

        return true;
    }

    private bool IsValidIpcSource(string source)
    {
        if (string.IsNullOrEmpty(source)) return false;

        // Only absolute URIs qualify; a relative value such as /page fails TryCreate and is
        // rejected before the trusted-host check.
        return Uri.TryCreate(source, UriKind.Absolute, out var uri) && _configuration.IsTrustedHost(uri);
    }
}
