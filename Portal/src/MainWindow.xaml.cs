/*
 * The main window hosts the generated `_tab` web-view tab control and hides instead of closing
 * unless an exit path has set `_isClosing`. The constructor subscribes it to events from the tray
 * service, ServiceRepo and the IPC message receiver. Each handler marshals its work onto the UI
 * thread through AppHelper, and failures are logged rather than thrown. Deep links from IPC or the
 * tray are first offered to ServiceRepo as a navigation query, and if that is not accepted the
 * full URI is loaded in the main tab. With auto-start the window begins minimized and without a
 * taskbar button until it is restored.
 */
using MahApps.Metro.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.Branding;
using Portal.Models;
using Portal.Services;
using Portal.Services.Models.Navigation;
using Portal.Views;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Portal.Core.AppIpc;

namespace Portal;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : MetroWindow
{
    /// <summary>
    /// Set only by the menu Exit item and Exit(); while false, OnClosing cancels the close and
    /// hides the window.
    /// </summary>
    private bool _isClosing;
    private readonly AppConfiguration _configuration;
    private readonly ServiceRepo _serviceRepo;
    private readonly AppUpdateService _updateService;
    private readonly ILogger<MainWindow> _logger;
    /// <summary>
    /// Base URI passed to DeepLink.TryCreate when an IPC message carries a deep link.
    /// </summary>
    private readonly Uri _webViewSource;
    /// <summary>
    /// Set in Loaded for auto-start and cleared by the next StateChanged.
    /// </summary>
    private bool _autoStarted;

    public MainWindowViewModel ViewModel { get; }

    public MainWindow(
        AppTrayService trayService,
        AppMessageReceiver messageReceiver,
        ServiceRepo serviceRepo,
        AppEnvironment environment,
        AppUpdateService updateService,
        IOptions<AppConfiguration> options,
        ILogger<MainWindow> logger)
    {
        _configuration = options.Value;
        _serviceRepo = serviceRepo;
        _updateService = updateService;
        _logger = logger;
        _webViewSource = _configuration.WebViewSource;

        Loaded += MainWindow_Loaded;
        StateChanged += MainWindow_StateChanged;
        DataContext = ViewModel = new MainWindowViewModel(_configuration.TechMode);
        InitializeComponent();
        messageReceiver.MessageReceived += MessageReceiver_MessageReceived;
        SetupBranding();

        serviceRepo.PreTakeScreenshot += ServiceRepo_PreTakeScreenshot;
        serviceRepo.PostTakeScreenshot += ServiceRepo_PostTakeScreenshot;
        serviceRepo.ActivateRequest += ServiceRepo_ActivateRequest;
        serviceRepo.OpenUrlRequest += ServiceRepo_OpenUrlRequest;
        trayService.ToggleAppVisibilityRequest += TrayService_ToggleAppVisibilityRequest;
        trayService.ActivateAppRequest += TrayService_ActivateAppRequest;
        trayService.ExitRequest += TrayService_ExitRequest;
        trayService.NavigateRequest += TrayService_NavigateRequest;
        // `_tab` is created by InitializeComponent, so this call must stay after it.
        environment.Setup(this, _tab.ViewModel);
    }

    private void MenuRefreshClicked(object sender, RoutedEventArgs e)
    {
        _tab.ReloadActiveTab();
    }

    private void MenuExitClicked(object sender, RoutedEventArgs e)
    {
        _isClosing = true;
        Close();
    }

    private async void MenuCheckForUpdateClicked(object sender, RoutedEventArgs e)
    {
        var updateInfo = await _updateService.CheckForUpdate();
        // The message boxes and the tab change run on the UI thread.
        await AppHelper.RunInUiThreadAsync(this, () =>
        {
            var branding = _configuration.Branding.PortalName;
            if (updateInfo == null)
            {
                _ = MessageBox.Show($"Unable to check for updates, please try again later.", branding);
                return;
            }
            if (!updateInfo.HasUpdate)
            {
                _ = MessageBox.Show($"The portal is update-to-date.", branding);
                return;
            }
            var confirmation = MessageBox.Show($"Update found, download it now?", branding, MessageBoxButton.YesNo);
            if (confirmation != MessageBoxResult.Yes)
            {
                return;
            }
            var builder = new UriBuilder(_configuration.WebViewSource)
            {
                Path = "/admin/v2/deeplink",
                Query = "?name=apps_tech_portal"
            };
            _tab.OpenUrl(new OpenUrl(builder.Uri));
        });
    }

    /// <summary>
    /// Without `_isClosing`, the close button only hides the window; base.OnClosing still runs so
    /// Closing subscribers see the cancelled state.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_isClosing)
        {
            e.Cancel = true;
            Hide();
        }
        base.OnClosing(e);
    }

    /// <summary>
    /// The public entry points can be called from any thread because they marshal onto the UI
    /// thread.
    /// </summary>
    public void RestoreWindow()
    {
        AppHelper.RunInUiThread(this, HandleRestoreWindow);
    }

    public void ToggleVisibility()
    {
        AppHelper.RunInUiThread(this, HandleToggleVisibility);
    }

    public void Navigate(Uri uri)
    {
        AppHelper.RunInUiThread(this, () =>
        {
            _tab.MainTabNavigate(uri);
            HandleRestoreWindow();
        });
    }

    /// <summary>
    /// Links to a different host are ignored. A link with a deep-link query whose ServiceRepo
    /// navigation succeeds stops there. In every other case, including a failed status, the full
    /// URI is loaded in the main tab and the window is restored. Exceptions are logged instead of
    /// propagated because the callers are async void handlers.
    /// </summary>
    public async Task NavigateWithDeepLinkAsync(DeepLink deepLink)
    {
        try
        {
            if (!deepLink.IsSameHost)
            {
                return;
            }
            if (deepLink.HasDeepLinkQuery(out var deepLinkQuery))
            {
                var request = new NavigationRequest { Query = deepLinkQuery };
                var result = await _serviceRepo.NavigateAsync(request);
                if (result.IsSuccessfulStatusCode())
                {
                    return;
                }
            }
            await AppHelper.RunInUiThreadAsync(this, () =>
            {
                _tab.MainTabNavigate(deepLink.AbsoluteUri);
                HandleRestoreWindow();
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to navigate");
        }
    }

    /// <summary>
    /// The flag must be set before Close, otherwise OnClosing would cancel the close and hide the
    /// window.
    /// </summary>
    public void Exit()
    {
        _logger.LogInformation("User session is ending");
        _isClosing = true;
        AppHelper.RunInUiThread(this, Close);
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (!_configuration.IsAutoStart)
        {
            return;
        }
        WindowState = WindowState.Minimized;
        _autoStarted = true;
    }

    /// <summary>
    /// The first state change after an auto-start minimize removes the taskbar button and
    /// unsubscribes this handler, so later minimizes keep the button. HandleRestoreWindow brings it
    /// back.
    /// </summary>
    private void MainWindow_StateChanged(object? sender, EventArgs e)
    {
        if (!_autoStarted)
        {
            return;
        }
        StateChanged -= MainWindow_StateChanged;
        _autoStarted = false;
        ShowInTaskbar = false;
    }

    /// <summary>
    /// The main tab is restored and activated even when the message has no valid deep link or
    /// navigation fails.
    /// </summary>
    private async void MessageReceiver_MessageReceived(object sender, AppCommands commands)
    {
        if (DeepLink.TryCreate(_webViewSource, commands.DeepLink, out var deepLink))
        {
            await NavigateWithDeepLinkAsync(deepLink);
        }
        await AppHelper.RunInUiThreadAsync(this, () => HandleRestoreAndActivateTab(WebViewTracker.MainTabId));
    }

    private void SetupBranding()
    {
        Title = _configuration.Branding.PortalName;
        IconScalingMode = MultiFrameImageMode.NoScaleSmallerFrame;
        BrandingHelper.SetIcon(this, _configuration.Branding);
    }

    private void HandleRestoreAndActivateTab(int tabId)
    {
        HandleRestoreWindow();
        _tab.ActivateTab(tabId);
    }

    /// <summary>
    /// Each step runs only when needed: show if hidden, un-minimize, restore the taskbar button,
    /// then bring the window to the front.
    /// </summary>
    private void HandleRestoreWindow()
    {
        if (Visibility != Visibility.Visible)
        {
            ShowWindow();
        }
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }
        if (!ShowInTaskbar)
        {
            ShowInTaskbar = true;
        }
        Activate();
    }

    /// <summary>
    /// The window is hidden only when it is visible and not minimized. A minimized window is
    /// restored rather than hidden, and a hidden window is shown.
    /// </summary>
    private void HandleToggleVisibility()
    {
        if (Visibility == Visibility.Visible && WindowState != WindowState.Minimized)
        {
            Hide();
            return;
        }
        HandleRestoreWindow();
    }

    /// <summary>
    /// Pre and Post screenshot handlers hide the window and then show it again around a ServiceRepo
    /// screenshot. Any exception from the UI-thread task goes to the logging callback.
    /// </summary>
    private void ServiceRepo_PreTakeScreenshot(object? sender, object e)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, () =>
            {
                if (Visibility == Visibility.Visible)
                {
                    Hide();
                }
            }),
            ex => _logger.LogError(ex, $"Pre action on take screenshot failed"));
    }

    private void ServiceRepo_PostTakeScreenshot(object? sender, object e)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, () =>
            {
                // The window reappears without taking focus, unless ShowWindow sees it is
                // maximized.
                ShowActivated = false;
                ShowWindow();
            }),
            ex => _logger.LogError(ex, $"Post action on take screenshot failed"));
    }

    /// <summary>
    /// This does nothing when the window is already visible. A maximized window is always shown
    /// activated, overriding a false ShowActivated.
    /// </summary>
    private void ShowWindow()
    {
        if (Visibility == Visibility.Visible)
        {
            return;
        }
        if (!ShowActivated && WindowState == WindowState.Maximized)
        {
            ShowActivated = true;
        }
        Show();
    }

    /// <summary>
    /// The tab id comes from ServiceRepo and is passed unchanged to the tab control after the
    /// window is restored.
    /// </summary>
    private void ServiceRepo_ActivateRequest(object? sender, int tabId)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, () => HandleRestoreAndActivateTab(tabId)),
            ex => _logger.LogError(ex, $"Activate from service failed"));
    }

    private void ServiceRepo_OpenUrlRequest(object? sender, OpenUrl e)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, () => _tab.OpenUrl(e)),
            ex => _logger.LogError(ex, $"Open URL failed"));
    }

    private void TrayService_ToggleAppVisibilityRequest(object? sender, object e)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, HandleToggleVisibility),
            ex => _logger.LogError(ex, $"Toggle app visibility failed"));
    }

    private void TrayService_ActivateAppRequest(object? sender, object e)
    {
        AppHelper.Catch(
            AppHelper.RunInUiThreadAsync(this, HandleRestoreWindow),
            ex => _logger.LogError(ex, $"Activate app failed"));
    }

    private void TrayService_ExitRequest(object? sender, object e)
    {
        Exit();
    }

    /// <summary>
    /// NavigateWithDeepLinkAsync catches its own exceptions, so this async void handler does not
    /// fault.
    /// </summary>
    private async void TrayService_NavigateRequest(object? sender, DeepLink deepLink)
    {
        await NavigateWithDeepLinkAsync(deepLink);
    }
}
