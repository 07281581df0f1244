/*
 * The host's side of the messages with the tabs' pages. Host API: a page's request is dispatched by
 * its path to an endpoint, and the answer (200, or 400/403/404/500 and a ServiceApiException's
 * status with a ProcessErrorResponse) goes back to the asking tab. Client API: the host sends a page
 * a request with a new id and waits for the answer that carries the same id; a tab whose page has
 * not yet talked to the host is not available. Timeout and NotAvailable come back as statuses.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Auth;
using Portal.Core.Ipc;
using Portal.Core.Notifications;
using Portal.Services.Models;
using Portal.Services.Models.Auth;
using Portal.Services.Models.Navigation;
using Portal.Services.Models.Notifications;
using Portal.Services.Models.System;
using Portal.Services.Models.Utilities;
using Portal.Services.Utils;
using Portal.Services.Validators;
using Portal.Views;
using OpenUrlTarget = Portal.Core.OpenUrlTarget;
using UrlTarget = Portal.Services.Models.OpenUrlTarget;

namespace Portal.Services;

public class ServiceRepo
{
    private const string NavigatePath = "navigate";
    private const string AcquireTokenResultPath = "onAcquireTokenResult";
    private const string NotificationResponsePath = "onNotificationResponse";
    private const string CheckForUpdatePath = "checkForUpdate";
    private const string UserPresencePath = "onUserPresenceChanged";

    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web);

    private readonly AppConfiguration _configuration;
    private readonly AppNotificationService _notifications;
    private readonly MsalClientApplications _msalApplications;
    private readonly AuthHelper _authHelper;
    private readonly AppJumpList _jumpList;
    private readonly ILogger<ServiceRepo> _logger;

    private readonly Dictionary<string, ServiceApi> _endpoints;
    private readonly ConcurrentDictionary<int, bool> _tabsTalked = new();
    private readonly ConcurrentDictionary<string, TaskCompletionSource<ClientApiResponse>> _clientRequests = new();
    private readonly ConcurrentDictionary<int, AcquireTokenInteractiveTask> _tokenTasks = new();

    private readonly DisplayNotificationValidator _displayNotificationValidator = new();
    private readonly RemoveNotificationValidator _removeNotificationValidator = new();
    private readonly OpenUrlValidator _openUrlValidator = new();
    private readonly CreateUserTaskValidator _createUserTaskValidator = new();

    public event EventHandler<object>? PreTakeScreenshot;
    public event EventHandler<object>? PostTakeScreenshot;
    public event EventHandler<int>? ActivateRequest;
    public event EventHandler<OpenUrl>? OpenUrlRequest;
    public event EventHandler<IpcTabMessage>? NewWebViewMessage;
    public event EventHandler<IpcMessage>? NewBroadcastWebViewMessage;

    /// <summary>
    /// How long a client API request waits for the page's answer.
    /// </summary>
    public TimeSpan ClientApiTimeout { get; set; } = TimeSpan.FromSeconds(10);

    public ServiceRepo(IOptions<AppConfiguration> options, AppNotificationService notifications,
        MsalClientApplications msalApplications, AuthHelper authHelper, AppJumpList jumpList, ILogger<ServiceRepo> logger)
    {
        _configuration = options.Value;
        _notifications = notifications;
        _msalApplications = msalApplications;
        _authHelper = authHelper;
        _jumpList = jumpList;
        _logger = logger;

        _endpoints = new Dictionary<string, ServiceApi>()
            .AddEndpoint("getUserInfo", _ => UserHelper.GetUserInfo(_configuration))
            .AddEndpoint("getSidInfo", _ => _authHelper.GetSidInfoAsync())
            .AddEndpoint<AcquireToken>("acquireToken", AcquireTokenAsync)
            .AddEndpoint<DisplayNotificationRequest>("displayNotification", DisplayNotification)
            .AddEndpoint<RemoveNotificationRequest>("removeNotification", RemoveNotification)
            .AddEndpoint<OpenUrlRequest>("openUrl", RequestOpenUrl)
            .AddEndpoint<CreateUserTaskRequest>("createUserTask", CreateUserTask)
            .AddEndpoint("getLogs", _ => LogFileHelper.GetLogsAsync(_configuration))
            .AddEndpoint("takeScreenshots", TakeScreenshotsAsync)
            .AddEndpoint("getNetworkInfo", GetNetworkInfoAsync)
            .AddEndpoint("activate", Activate);

        _notifications.ViewNotificationRequest += Notifications_ViewNotificationRequest;
    }

    public async Task ProcessHostApiRequestAsync(IpcMessageData data)
    {
        TabTalked(data.Context.FromTabId);

        IpcMessageData response;
        try
        {
            if (!_endpoints.TryGetValue(data.Content.Path!, out var api))
            {
                response = data.CreateNotFoundResponse($"No endpoint for '{data.Content.Path}'");
            }
            else
            {
                var request = api.TryGetRequestType(out var type)
                    ? new HostApiRequest<object>(data.Context, JsonSerializer.Deserialize(data.Content.Body ?? "null", type, Options)!)
                    : new HostApiRequest(data.Context);

                response = data.CreateResponse(await api.TaskCreator(request));
            }
        }
        catch (ValidationException e)
        {
            response = data.CreateBadRequestResponse(e.Error);
        }
        catch (ServiceApiException e)
        {
            response = data.CreateResponse(e);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Host API {Path} failed", data.Content.Path);
            response = data.CreateResponse(e);
        }

        NewWebViewMessage?.Invoke(this, response.ToIpcTabMessage());
    }

    public void ProcessBadMessage(IpcMessageData error)
    {
        NewWebViewMessage?.Invoke(this, error.ToIpcTabMessage());
    }

    public void ProcessClientApiResponse(IpcMessageData data)
    {
        var message = data.Content;
        if (!_clientRequests.TryRemove(message.Id!, out var request))
        {
            _logger.LogWarning("No client API request {Id} waits for an answer", message.Id);
            return;
        }

        var status = (ClientApiResponseStatusCode)message.Status!.Value;
        request.TrySetResult(new ClientApiResponse(status)
        {
            ResponseBody = message.Body!,
            Error = status == ClientApiResponseStatusCode.Ok ? null! : message.Body!
        });
    }

    public Task<ClientApiResponse> NavigateAsync(NavigationRequest request) =>
        SendClientApiRequestAsync(WebViewTracker.MainTabId, NavigatePath, request);

    public async Task<ClientApiResponse<ClientAppUpdateResponse>> CheckForUpdateAsync(ClientAppInfo info)
    {
        var response = await SendClientApiRequestAsync(WebViewTracker.MainTabId, CheckForUpdatePath, info);
        if (!response.IsSuccessfulStatusCode())
        {
            return new(response.Status, response.Error);
        }

        return new(response, JsonSerializer.Deserialize<ClientAppUpdateResponse>(response.ResponseBody, Options));
    }

    public async Task SubmitAcquireTokenResultAsync(ApiRequestContext context, object result)
    {
        var response = await SendClientApiRequestAsync(context.FromTabId, AcquireTokenResultPath, result);
        if (!response.IsSuccessfulStatusCode())
        {
            _logger.LogWarning("Tab {TabId} did not take the sign-in result: {Status}", context.FromTabId, response.Status);
        }
    }

    public void Finished(AcquireTokenInteractiveTask task)
    {
        _tokenTasks.TryRemove(new KeyValuePair<int, AcquireTokenInteractiveTask>(task.Context.FromTabId, task));
    }

    public void NotifyUserPresence(bool isPresent)
    {
        NewBroadcastWebViewMessage?.Invoke(this, new IpcMessage
        {
            Id = Guid.NewGuid().ToString(),
            Path = UserPresencePath,
            Body = JsonSerializer.Serialize(new { isPresent }, Options)
        });
    }

    private void TabTalked(int tabId)
    {
        if (!_tabsTalked.TryAdd(tabId, true) || tabId != WebViewTracker.MainTabId)
        {
            return;
        }

        // The toast that launched the app is answered once the main tab's page is there to take it.
        if (_notifications.LaunchingNotification is { } launching)
        {
            _ = SendNotificationResponseAsync(WebViewTracker.MainTabId, launching.Content);
        }
    }

    private async void Notifications_ViewNotificationRequest(object? sender, HostApiRequest<ViewNotificationRequest> e)
    {
        await SendNotificationResponseAsync(e.Context.FromTabId, e.Content);
    }

    private async Task SendNotificationResponseAsync(int tabId, ViewNotificationRequest notification)
    {
        var response = await SendClientApiRequestAsync(tabId, NotificationResponsePath, notification);
        if (!response.IsSuccessfulStatusCode())
        {
            _logger.LogWarning("Tab {TabId} did not take notification {Id}: {Status}", tabId, notification.Id, response.Status);
        }
    }

    private async Task<ClientApiResponse> SendClientApiRequestAsync(int tabId, string path, object body)
    {
        try
        {
            return await RequestClientAsync(tabId, path, body);
        }
        catch (ClientNotAvailableExceptions)
        {
            return new ClientApiResponse(ClientApiResponseStatusCode.NotAvailable);
        }
        catch (ClientApiTimeoutExceptions e)
        {
            _logger.LogWarning("Client API {Path} ({Id}) got no answer in time", e.RequestPath, e.RequestId);
            return new ClientApiResponse(ClientApiResponseStatusCode.Timeout);
        }
    }

    private async Task<ClientApiResponse> RequestClientAsync(int tabId, string path, object body)
    {
        if (!_tabsTalked.ContainsKey(tabId))
        {
            throw new ClientNotAvailableExceptions();
        }

        var message = new IpcMessage
        {
            Id = Guid.NewGuid().ToString(),
            Path = path,
            Body = JsonSerializer.Serialize(body, Options)
        };
        var answer = new TaskCompletionSource<ClientApiResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        _clientRequests[message.Id] = answer;

        try
        {
            NewWebViewMessage?.Invoke(this, new IpcTabMessage(tabId, message));
            return await answer.Task.WaitAsync(ClientApiTimeout);
        }
        catch (TimeoutException)
        {
            throw new ClientApiTimeoutExceptions(message.Id, path);
        }
        finally
        {
            _clientRequests.TryRemove(message.Id, out _);
        }
    }

    private async Task AcquireTokenAsync(HostApiRequest<AcquireToken> request)
    {
        var tabId = request.Context.FromTabId;
        if (_tokenTasks.TryGetValue(tabId, out var running) && running.IsBusy)
        {
            throw HttpStatusCode.Conflict.ToException("A sign-in is already running for this tab");
        }

        var application = await _msalApplications.GetOrAddAsync(request.Content.ClientId!);
        var task = new AcquireTokenInteractiveTask(this, request.Context, application, request.Content);
        _tokenTasks[tabId] = task;
        task.Initialize();
    }

    private Task DisplayNotification(HostApiRequest<DisplayNotificationRequest> request)
    {
        _displayNotificationValidator.EnsureValid(request.Content);
        _notifications.ShowNotification(request);
        return Task.CompletedTask;
    }

    private Task RemoveNotification(HostApiRequest<RemoveNotificationRequest> request)
    {
        _removeNotificationValidator.EnsureValid(request.Content);
        _notifications.RemoveNotification(request.Content);
        return Task.CompletedTask;
    }

    private Task RequestOpenUrl(HostApiRequest<OpenUrlRequest> request)
    {
        _openUrlValidator.EnsureValid(request.Content);

        var url = new Uri(request.Content.Url!);
        switch (request.Content.Target)
        {
            case UrlTarget.Browser:
                url.OpenLink();
                break;
            case UrlTarget.NewWindow:
                OpenUrlRequest?.Invoke(this, new OpenUrl(url, OpenUrlTarget.Window));
                break;
            default:
                OpenUrlRequest?.Invoke(this, new OpenUrl(url, OpenUrlTarget.Tab));
                break;
        }

        return Task.CompletedTask;
    }

    private Task CreateUserTask(HostApiRequest<CreateUserTaskRequest> request)
    {
        _createUserTaskValidator.EnsureValid(request.Content);
        _jumpList.AddUserTask(request.Content.Title!, new Uri(request.Content.Url!));
        return Task.CompletedTask;
    }

    private async Task<FileContentResponse> TakeScreenshotsAsync(HostApiRequest request)
    {
        PreTakeScreenshot?.Invoke(this, EventArgs.Empty);
        try
        {
            // The window hides on the UI thread; give it time to go before the screens are copied.
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            return ScreenshotHelper.CaptureScreens();
        }
        finally
        {
            PostTakeScreenshot?.Invoke(this, EventArgs.Empty);
        }
    }

    private static async Task<NetworkInfoResponse> GetNetworkInfoAsync(HostApiRequest request)
    {
        var hostname = Dns.GetHostName();
        var addresses = await Dns.GetHostAddressesAsync(hostname);
        return new NetworkInfoResponse
        {
            Hostname = hostname,
            AddressList = addresses.Select(a => a.ToString()).ToArray()
        };
    }

    private Task Activate(HostApiRequest request)
    {
        ActivateRequest?.Invoke(this, request.Context.FromTabId);
        return Task.CompletedTask;
    }
}
