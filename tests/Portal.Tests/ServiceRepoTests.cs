using System.IO.Compression;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Auth;
using Portal.Core.Ipc;
using Portal.Core.Notifications;
using Portal.Services;
using Portal.Services.Models;
using Portal.Services.Models.Auth;
using Portal.Services.Models.Navigation;
using Portal.Services.Models.System;
using Portal.Services.Models.Utilities;
using OpenUrlTarget = Portal.Core.OpenUrlTarget;

namespace Portal.Tests;

/// <summary>
/// The host API and the client API of <see cref="ServiceRepo"/>, reached as a tab reaches them:
/// through <see cref="ApiMessageHandler"/>, with the answers read from NewWebViewMessage.
/// </summary>
public class ServiceRepoTests
{
    private const string Homepage = "https://portal.example.com/";

    private readonly Host _host = new();

    private ServiceRepo Repo => _host.Handler.ServiceRepo;

    /// <summary>The back end as Program joins it, for one configuration.</summary>
    private sealed class Host
    {
        public AppConfiguration Config { get; }
        public ApiMessageHandler Handler { get; }

        public Host(bool techMode = false)
        {
            Config = TestConfiguration.Create(techMode, Homepage);
            Assert.True(AppCommands.TryParse(out var commands, []));
            Handler = new ServiceCollection()
                .AddLogging()
                .AddSingleton(Options.Create(Config))
                .AddSingleton(commands)
                .AddSingleton<AppEnvironment>()
                .AddSingleton<AppNotificationService>()
                .AddSingleton<MsalClientApplications>()
                .AddSingleton<AuthHelper>()
                .AddSingleton<AppJumpList>()
                .AddSingleton<ServiceRepo>()
                .AddSingleton<ApiMessageHandler>()
                .BuildServiceProvider()
                .GetRequiredService<ApiMessageHandler>();
        }

        public Task SendAsync(string content, int tabId = 1, string source = Homepage) =>
            Handler.StartProcessAsync(new RawIpcMessage(new ApiRequestContext(true, tabId, tabId), source, content));

        public async Task<IpcMessage> AskAsync(string content, int tabId = 1, string source = Homepage)
        {
            var answer = new TaskCompletionSource<IpcTabMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            Handler.ServiceRepo.NewWebViewMessage += (_, m) => answer.TrySetResult(m);
            await SendAsync(content, tabId, source);
            var message = await answer.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(tabId, message.TabId);
            return message.Message;
        }
    }

    private static string Message(string? id, string path, object? body = null, int? status = null) =>
        JsonSerializer.Serialize(new IpcMessage
        {
            Id = id,
            Path = path,
            Status = status,
            Body = body is null ? null : JsonSerializer.Serialize(body, ServiceRepo.Options)
        }, ServiceRepo.Options);

    private static T Read<T>(IpcMessage message) => JsonSerializer.Deserialize<T>(message.Body!, ServiceRepo.Options)!;

    [Fact]
    public async Task NetworkInfo_AnswersThisMachinesHostName()
    {
        var answer = await _host.AskAsync(Message("7", "getNetworkInfo"), tabId: 3);

        Assert.Equal(("7", "getNetworkInfo", 200), (answer.Id, answer.Path, answer.Status));
        Assert.Equal(Dns.GetHostName(), Read<NetworkInfoResponse>(answer).Hostname);
    }

    [Fact]
    public async Task Logs_AnswerAZipHoldingTheModesLogFile()
    {
        var tech = new Host(techMode: true);
        Directory.CreateDirectory(tech.Config.Paths.Logging);
        await File.WriteAllTextAsync(Path.Combine(tech.Config.Paths.Logging, "log.txt"), "tech log line");

        var answer = await tech.AskAsync(Message("1", "getLogs"));

        Assert.Equal(200, answer.Status);
        var file = Assert.Single(Read<FileContentResponse>(answer).Value!);
        Assert.Equal(("logs.zip", "application/zip"), (file.Name, file.ContentType));
        using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(file.Content!)));
        using var reader = new StreamReader(Assert.Single(zip.Entries, e => e.Name == "log.txt").Open());
        Assert.Equal("tech log line", await reader.ReadToEndAsync());
    }

    [Theory]
    [InlineData("new-tab", OpenUrlTarget.Tab)]
    [InlineData("new-window", OpenUrlTarget.Window)]
    public async Task OpenUrl_InTabOrWindow_RaisesOpenUrlRequest(string target, OpenUrlTarget expected)
    {
        OpenUrl? opened = null;
        Repo.OpenUrlRequest += (_, e) => opened = e;

        var answer = await _host.AskAsync(Message("1", "openUrl", new { url = "https://portal.example.com/x", target }));

        Assert.Equal(200, answer.Status);
        Assert.Equal(new Uri("https://portal.example.com/x"), opened!.Url);
        Assert.Equal(expected, opened.Target);
    }

    [Fact]
    public async Task OpenUrl_WithBadTarget_AnswersBadRequestNamingTheField()
    {
        var raised = false;
        Repo.OpenUrlRequest += (_, _) => raised = true;

        var answer = await _host.AskAsync(Message("1", "openUrl", new { url = "https://portal.example.com/x", target = "tab" }));

        Assert.Equal(400, answer.Status);
        var error = Assert.Single(Read<ProcessErrorResponse>(answer).ResponseStatus.Errors!);
        Assert.Equal("Target", error.FieldName);
        Assert.False(raised);
    }

    [Fact]
    public async Task UserInfo_CarriesHomepageAndMode()
    {
        var tech = new Host(techMode: true);

        var info = Read<GetUserInfoResponse>(await tech.AskAsync(Message("1", "getUserInfo")));

        Assert.Equal(Homepage, info.Homepage);
        Assert.True(info.IsTechUser);
    }

    [Theory]
    [InlineData("1", "noSuchPath", Homepage, 404)]
    [InlineData("1", "getNetworkInfo", "https://evil.example.org/", 403)]
    [InlineData("", "getNetworkInfo", Homepage, 400)]
    [InlineData("1", "openUrl", Homepage, 500)] // a request endpoint sent no body
    public async Task FaultyMessages_AnswerTheirErrorStatus(string id, string path, string source, int status)
    {
        var answer = await _host.AskAsync(Message(id, path), source: source);

        Assert.Equal(status, answer.Status);
        Assert.False(string.IsNullOrEmpty(Read<ProcessErrorResponse>(answer).ResponseStatus.Message));
    }

    [Fact]
    public async Task LocalhostPageWithAPort_IsAnswered()
    {
        var answer = await _host.AskAsync(Message("1", "getNetworkInfo"), source: "http://localhost:3000/");

        Assert.Equal(200, answer.Status);
    }

    /// <summary>
    /// The main tab's page first talks to the host, then answers each client API request with the
    /// given status.
    /// </summary>
    private async Task<List<IpcMessage>> MainPageAnswersAsync(int status)
    {
        await _host.AskAsync(Message("1", "getNetworkInfo"));
        var requests = new List<IpcMessage>();
        Repo.NewWebViewMessage += async (_, m) =>
        {
            if (m.Message.Status is not null) return;
            requests.Add(m.Message);
            await _host.SendAsync(Message(m.Message.Id, m.Message.Path!, new { done = status == 200 }, status), m.TabId);
        };
        return requests;
    }

    [Theory]
    [InlineData(200, ClientApiResponseStatusCode.Ok)]
    [InlineData(404, ClientApiResponseStatusCode.NotFound)]
    public async Task Navigate_AnsweredByThePage_GivesThePagesStatus(int status, ClientApiResponseStatusCode expected)
    {
        var requests = await MainPageAnswersAsync(status);

        var response = await Repo.NavigateAsync(new NavigationRequest { Query = "name=ticket_list" });

        Assert.Equal(expected, response.Status);
        Assert.Equal(status == 200 ? null : """{"done":false}""", response.Error);
        var request = Assert.Single(requests);
        Assert.Equal("navigate", request.Path);
        Assert.Equal("name=ticket_list", Read<NavigationRequest>(request).Query);
    }

    [Fact]
    public async Task Navigate_Unanswered_GivesTimeout()
    {
        await _host.AskAsync(Message("1", "getNetworkInfo"));
        Repo.ClientApiTimeout = TimeSpan.FromMilliseconds(200);

        var response = await Repo.NavigateAsync(new NavigationRequest { Query = "q" });

        Assert.Equal(ClientApiResponseStatusCode.Timeout, response.Status);
    }

    [Fact]
    public async Task Navigate_WithNoPageInTheMainTab_GivesNotAvailable()
    {
        var sent = false;
        Repo.NewWebViewMessage += (_, _) => sent = true;
        await _host.AskAsync(Message("1", "getNetworkInfo"), tabId: 2);
        sent = false;

        var response = await Repo.NavigateAsync(new NavigationRequest { Query = "q" });

        Assert.Equal(ClientApiResponseStatusCode.NotAvailable, response.Status);
        Assert.False(sent);
    }

    [Fact]
    public async Task UpdateCheck_GivesThePagesAnswer()
    {
        var update = new AppUpdateService(Repo, Options.Create(_host.Config));
        await _host.AskAsync(Message("1", "getNetworkInfo"));

        IpcMessage? seen = null;
        Repo.NewWebViewMessage += async (_, m) =>
        {
            if (m.Message.Status is not null) return;
            seen = m.Message;
            await _host.SendAsync(Message(m.Message.Id, m.Message.Path!, new { hasUpdate = true }, 200));
        };

        Assert.True((await update.CheckForUpdate())!.HasUpdate);
        Assert.Equal("checkForUpdate", seen!.Path);
        Assert.Equal(PortalPlatform.Client, Read<ClientAppInfo>(seen).Platform);
    }
}
