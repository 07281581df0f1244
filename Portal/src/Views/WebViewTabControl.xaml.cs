/*
 * The tab strip and the tabs' pages of the main window. Created by MainWindow.xaml, so it takes
 * its services from Program.ServiceProvider; the session's tabs are saved through
 * AppUserSettingsService.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Portal.Core;
using Portal.Core.UserSettings;
using Portal.Models;

namespace Portal.Views;

public partial class WebViewTabControl : UserControl
{
    private readonly WebViewTabControlHelper _helper;

    public WebViewTabControlViewModel ViewModel => _helper.ViewModel;

    public WebViewTabControl()
    {
        InitializeComponent();

        var services = Program.ServiceProvider;

        _helper = services.GetRequiredService<WebViewTabControlHelperFactory>().Create(_list, _tabs);
        DataContext = ViewModel;

        services.GetRequiredService<AppUserSettingsService>().Track(ViewModel);
    }

    public void ReloadActiveTab()
    {
        _helper.ReloadActiveTab();
    }

    public void OpenUrl(OpenUrl open)
    {
        switch (open.Target)
        {
            case OpenUrlTarget.Tab when open.TabMode == OpenTabMode.ForegroundTab:
                _helper.OpenForegroundTab(open.Url, open.Url.Host);
                break;
            case OpenUrlTarget.Tab:
                _helper.OpenBackgroundTab(open.Url, open.Url.Host);
                break;
            case OpenUrlTarget.Window:
                _helper.CreateWindow(open.Url);
                break;
            default:
                open.Url.OpenLink();
                break;
        }
    }

    public void MainTabNavigate(Uri source)
    {
        _helper.MainTab.Navigate(source);
        _helper.ActivateTab(_helper.MainTab.ViewModel.Id);
    }

    public void ActivateTab(int tabId)
    {
        _helper.ActivateTab(tabId);
    }
}
