/*
 * One browser tab: a WebView2 in the app's WebView2 environment. Messages from the page go to the
 * ApiMessageHandler and outgoing messages are posted to the page; new-window and window.close()
 * requests are raised to the owner, and the page's address, title and favicon flow into the
 * tab's view model.
 */
using System.Reactive.Linq;
using System.Text.Json;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Portal.Core;
using Portal.Core.Ipc;
using Portal.Core.Utils;
using Portal.Models;
using Portal.Services;
using WebView2Control = Microsoft.Web.WebView2.Wpf.WebView2;

namespace Portal.Views;

public class WebViewTab : UserControl, IDisposable
{
    private static readonly TimeSpan FaviconDelay = TimeSpan.FromMilliseconds(500);

    private readonly WebView2Control _webView;
    private readonly ApiMessageHandler _apiHandler;
    private readonly AppEnvironment _environment;
    private readonly AppConfiguration _configuration;
    private readonly ILogger<WebViewTab> _logger;

    private IDisposable? _faviconSubscription;

    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewTabRequested;
    public event EventHandler<int>? TabCloseRequested;

    public WebViewTabViewModel ViewModel { get; }

    /// <summary>
    /// Whether the page shown is on a host the app trusts (its own portal).
    /// </summary>
    public bool IsTrustedPage => _configuration.IsTrustedHost(ViewModel.WebViewSource);

    public WebViewTab(WebViewTabViewModel viewModel, AppJumpList jumpList, ApiMessageHandler apiHandler,
        AppEnvironment environment, AppConfiguration configuration, ILogger<WebViewTab> logger,
        NewWindowSourceEvent? sourceEvent = null)
    {
        ViewModel = viewModel;
        _apiHandler = apiHandler;
        _environment = environment;
        _configuration = configuration;
        _logger = logger;

        Content = _webView = new WebView2Control();

        InitializeWebView(sourceEvent);
    }

    public void Navigate(Uri source)
    {
        if (_webView.CoreWebView2 is { } core)
        {
            core.Navigate(source.ToString());
        }
        else
        {
            // Not started yet: it opens this address when it is
            ViewModel.WebViewSource = source;
        }
    }

    public void ReloadWebView()
    {
        _webView.CoreWebView2?.Reload();
    }

    public Task SafeProcessOutgoingMessageAsync(IpcMessage message)
    {
        return SafeProcessOutgoingMessageAsync(JsonSerializer.Serialize(message, ServiceRepo.Options));
    }

    public async Task SafeProcessOutgoingMessageAsync(string json)
    {
        try
        {
            await this.RunInUiThreadAsync(() =>
            {
                if (_webView.CoreWebView2 is { } core)
                {
                    core.PostWebMessageAsJson(json);
                }
                else
                {
                    _logger.LogWarning("Tab {TabId} is not ready for messages", ViewModel.Id);
                }
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to post message to tab {TabId}", ViewModel.Id);
        }
    }

    private async void InitializeWebView(NewWindowSourceEvent? sourceEvent)
    {
        CoreWebView2? core = null;

        try
        {
            // Completes once the control is shown
            await _webView.EnsureCoreWebView2Async(_configuration.WebViewEnvironment);

            core = _webView.CoreWebView2;

            core.WebMessageReceived += CoreWebView2_WebMessageReceived;
            core.NewWindowRequested += CoreWebView2_NewWindowRequested;
            core.WindowCloseRequested += CoreWebView2_WindowCloseRequested;
            core.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            core.SourceChanged += CoreWebView2_SourceChanged;

            var navigations = Observable
                .FromEventPattern<CoreWebView2NavigationCompletedEventArgs>(
                    h => core.NavigationCompleted += h,
                    h => core.NavigationCompleted -= h)
                .Throttle(FaviconDelay);

            // Back on the UI thread, where the WebView2 may be used
            _faviconSubscription = Concurrency.DispatcherObservable.ObserveOn(navigations, Dispatcher)
                .Subscribe(_ => UpdateFavicon());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to start WebView2 for tab {TabId}", ViewModel.Id);
        }

        try
        {
            if (sourceEvent != null)
            {
                // The new window navigates to the requested page itself
                sourceEvent.Complete(core);
            }
            else
            {
                core?.Navigate(ViewModel.WebViewSource.ToString());
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to open {Source} in tab {TabId}", ViewModel.WebViewSource, ViewModel.Id);
        }
    }

    private async void UpdateFavicon()
    {
        try
        {
            if (_webView.CoreWebView2 is not { } core) return;

            var result = await core.ExecuteScriptAsync(ScriptHelper.GetFaviconUri);
            var favicon = JsonSerializer.Deserialize<string?>(result);

            ViewModel.Icon = Uri.TryCreate(favicon, UriKind.Absolute, out var icon) ? icon : _configuration.Icons.Tab;
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to get the favicon of tab {TabId}", ViewModel.Id);
        }
    }

    private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            if (RawIpcMessage.TryCreate(_environment.CreateApiRequestContext(ViewModel.Id), e) is { } message)
            {
                await _apiHandler.StartProcessAsync(message);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to take message from tab {TabId}", ViewModel.Id);
        }
    }

    private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        NewTabRequested?.Invoke(this, e);
    }

    private void CoreWebView2_WindowCloseRequested(object? sender, object e)
    {
        TabCloseRequested?.Invoke(this, ViewModel.Id);
    }

    private void CoreWebView2_DocumentTitleChanged(object? sender, object e)
    {
        if (sender is CoreWebView2 core)
        {
            ViewModel.Title = core.DocumentTitle;
        }
    }

    private void CoreWebView2_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
    {
        if (sender is CoreWebView2 core && Uri.TryCreate(core.Source, UriKind.Absolute, out var source))
        {
            ViewModel.WebViewSource = source;
        }
    }

    public void Dispose()
    {
        _faviconSubscription?.Dispose();
        _webView.Dispose();
    }
}
