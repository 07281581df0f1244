/*
 * Owns every WebViewTab by id, assigning ids from a counter and disposing tabs when they close. It
 * subscribes to ServiceRepo's events to deliver outgoing IPC messages. A message goes either to
 * the single tab it is addressed to or, for broadcasts, to every tab whose page is trusted.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Ipc;
using Portal.Models;
using Portal.Services;

namespace Portal.Views;

public class WebViewTracker
{
    public const int MainTabId = 1;

    private readonly Dictionary<int, WebViewTab> _tabContents;
    private readonly AppJumpList _jumpList;
    private readonly ApiMessageHandler _apiHandler;
    private readonly AppEnvironment _environment;
    private readonly ILogger<WebViewTracker> _logger;
    private readonly ILogger<WebViewTab> _webViewTabLogger;

    public AppConfiguration Configuration { get; }

    /// <summary>
    /// NewTabId post-increments, so the first tab created gets 1, the next 2, and so on; ids are
    /// not reused after a tab closes.
    /// </summary>
    private int _idCounter = MainTabId;

    public WebViewTracker(IOptions<AppConfiguration> configuration,
        AppJumpList jumpList,
        ApiMessageHandler apiHandler, AppEnvironment environment, ILoggerFactory loggerFactory)
    {
        Configuration = configuration.Value;

        _jumpList = jumpList;
        _apiHandler = apiHandler;
        _environment = environment;

        _logger = loggerFactory.CreateLogger<WebViewTracker>();
        _webViewTabLogger = loggerFactory.CreateLogger<WebViewTab>();

        _tabContents = [];

        apiHandler.ServiceRepo.NewWebViewMessage += ServiceRepo_NewWebViewMessage;
        apiHandler.ServiceRepo.NewBroadcastWebViewMessage += ServiceRepo_NewBroadcastWebViewMessage;
    }

    private int NewTabId() => _idCounter++;

    public WebViewTab CreateTab(Uri source, Action<int> closeTab, Action<int> closeOtherTabs, string? title = null, DateTime? lastActive = null,
        NewWindowSourceEvent? sourceEvent = null)
    {
        var icon = Configuration.Icons.Tab;

        var tab = new WebViewTab(new WebViewTabViewModel(NewTabId(), closeTab, closeOtherTabs, source, icon, title, lastActive), _jumpList,
            _apiHandler, _environment, Configuration, _webViewTabLogger, sourceEvent);

        AddTab(tab);

        return tab;
    }

    public bool CloseTab(int tabId, Action<WebViewTab> cleanup)
    {
        // An unknown id returns false without calling cleanup; the tab is removed first, so it is
        // gone from the map even if Dispose throws.
        if (!_tabContents.Remove(tabId, out var tab)) return false;

        try
        {
            // A failing cleanup is logged and does not stop the tab from being disposed.
            cleanup(tab);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Failed to clean up tab {TabId}", tabId);
        }

        tab.Dispose();

        return true;
    }

    public bool TryGetTab(int tabId, [NotNullWhen(true)] out WebViewTab? tab) => _tabContents.TryGetValue(tabId, out tab);

    private void AddTab(WebViewTab tab)
    {
        _tabContents[tab.ViewModel.Id] = tab;
    }

    private bool TryGetTabForMessage(int tabId, [NotNullWhen(true)] out WebViewTab? tab)
    {
        var exists = _tabContents.TryGetValue(tabId, out tab);

        if (!exists)
        {
            _logger.LogWarning("Tab {TabId} doesn't exist or has been closed", tabId);
        }

        return exists;
    }

    private async void ServiceRepo_NewWebViewMessage(object? sender, IpcTabMessage message)
    {
        // Messages for a closed or unknown tab are logged as a warning and dropped.
        if (TryGetTabForMessage(message.TabId, out var tabContent))
        {
            await tabContent.SafeProcessOutgoingMessageAsync(message.Message);
        }
    }

    private async void ServiceRepo_NewBroadcastWebViewMessage(object? sender, IpcMessage message)
    {
        // Serialized once, and the same payload is sent to each tab.
        var payload = JsonSerializer.Serialize(message, ServiceRepo.Options);

        // Copied to an array because each send awaits, and tabs may be added or closed before the
        // loop finishes.
        var tabs = _tabContents.Values.Where(t => t.IsTrustedPage).ToArray();

        foreach (var tab in tabs)
        {
            // A failure for one tab is logged, and the broadcast continues with the rest.
            try
            {
                await tab.SafeProcessOutgoingMessageAsync(payload);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to broadcast message to WebView tab {TabSource}", tab.ViewModel.WebViewSource);
            }
        }
    }
}
