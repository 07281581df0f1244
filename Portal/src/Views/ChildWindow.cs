/*
 * A window of its own holding one tab, for pages that open in a new window. Closing the window,
 * or the page calling window.close(), closes the tab.
 */
using System.Windows.Data;
using MahApps.Metro.Controls;
using Portal.Core;
using Portal.Core.Branding;
using Portal.Models;

namespace Portal.Views;

public class ChildWindow : MetroWindow
{
    private readonly WebViewTracker _webViewTracker;
    private readonly WebViewTab _tab;

    public ChildWindow(WebViewTracker webViewTracker, Uri source, string? title = null, NewWindowSourceEvent? sourceEvent = null)
    {
        _webViewTracker = webViewTracker;
        _tab = webViewTracker.CreateTab(source, _ => Close(), _ => { }, title, sourceEvent: sourceEvent);
        _tab.TabCloseRequested += Tab_TabCloseRequested;

        Content = _tab;
        DataContext = _tab.ViewModel;
        SetBinding(TitleProperty, new Binding(nameof(WebViewTabViewModel.Title)));
        BrandingHelper.SetIcon(this, webViewTracker.Configuration.Branding);

        Closed += ChildWindow_Closed;
    }

    private void Tab_TabCloseRequested(object? sender, int tabId)
    {
        AppHelper.RunAfterEventHandlerIsCompleted(_ => Close());
    }

    private void ChildWindow_Closed(object? sender, EventArgs e)
    {
        _webViewTracker.CloseTab(_tab.ViewModel.Id, tab => tab.TabCloseRequested -= Tab_TabCloseRequested);
    }
}
