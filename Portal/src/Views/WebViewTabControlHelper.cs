/*
 * Keeps a WPF TabControl and a ListView of tab view models in step with the WebView tabs that
 * WebViewTracker creates and disposes. The constructor creates the main tab first, and that tab
 * can never be closed; tabs from the saved session are then recreated without being selected.
 * New-window requests from any tab are routed to a new tab, a ChildWindow or the external browser.
 * Selection changes in either control are mirrored into the other.
 */
using System.Windows;
using System.Windows.Controls;
using BrideMex.Common.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Portal.Core;
using Portal.Models;

namespace Portal.Views;

public class WebViewTabControlHelper
{
    private readonly ListView _list;
    private readonly TabControl _tabs;
    private readonly WebViewTracker _webViewTracker;
    private readonly AppConfiguration _configuration;
    private readonly ILogger<WebViewTabControlHelperFactory> _logger;

    /// <summary>
    /// Maps tab ids to their TabItems so CloseTab and ActivateTab can find the control item without
    /// scanning the TabControl.
    /// </summary>
    private readonly Dictionary<int, TabItem> _tabItems;

    public WebViewTab MainTab { get; }
    public WebViewTabControlViewModel ViewModel { get; }

    public WebViewTabControlHelper(ListView list, TabControl tabs, WebViewTracker webViewTracker,
        AppConfiguration configuration, ILogger<WebViewTabControlHelperFactory> logger)
    {
        _list = list;
        _tabs = tabs;
        _webViewTracker = webViewTracker;
        _configuration = configuration;
        _logger = logger;

        _tabItems = [];

        // Created before any restored tab, so restored tabs receive later ids from the tracker's
        // counter.
        MainTab = webViewTracker.CreateTab(configuration.WebViewSource, CloseTab, CloseOtherTabs, _configuration.Branding.PortalName);
        ViewModel = new WebViewTabControlViewModel(_configuration.TechMode, MainTab.ViewModel);

        SetupTabItem(MainTab, OpenTabMode.ForegroundTab);

        list.SelectionChanged += ListView_SelectionChanged;
        tabs.SelectionChanged += Tabs_SelectionChanged;

        if (RestoreTabs() is { } initialTab)
        {
            ViewModel.ActiveTab = initialTab.ViewModel;
        }
    }

    public void CreateWindow(Uri source, string? title = null)
    {
        var window = new ChildWindow(_webViewTracker, source, title);
        window.Show();
    }

    public WebViewTab OpenForegroundTab(Uri source, string title)
    {
        return CreateTab(source, title, OpenTabMode.ForegroundTab);
    }

    public WebViewTab OpenBackgroundTab(Uri source, string title)
    {
        return CreateTab(source, title, OpenTabMode.BackgroundTab);
    }

    private WebViewTab CreateTab(Uri source, string? title = null,
        OpenTabMode mode = OpenTabMode.ForegroundTab, DateTime? lastActive = null, NewWindowSourceEvent? sourceEvent = null)
    {
        var tab = _webViewTracker.CreateTab(source, CloseTab, CloseOtherTabs, title, lastActive, sourceEvent);

        SetupTabItem(tab, mode);

        return tab;
    }

    public void CloseTab(int tabId)
    {
        if (tabId == MainTab.ViewModel.Id) return; // Do NOT Close the main window

        // The cleanup runs only if the tracker still holds the tab, and it unhooks this helper's
        // handlers before the tracker disposes the tab.
        _webViewTracker.CloseTab(tabId, tabContent =>
        {
            tabContent.NewTabRequested -= Tab_NewTabRequested;
            tabContent.TabCloseRequested -= Tab_TabCloseRequested;

            ViewModel.Remove(tabContent.ViewModel);
        });

        if (_tabItems.Remove(tabId, out var match))
        {
            _tabs.Items.Remove(match);
        }

        // Selects the remaining tab that was activated most recently; ActivateTab does nothing if
        // that tab is already selected.
        if (ViewModel.Tabs.OrderByDescending(t => t.LastActivatedAt).FirstOrDefault() is { } otherTab)
        {
            ActivateTab(otherTab.Id);
        }
    }

    public void CloseOtherTabs(int tabId)
    {
        // The ids are copied first because CloseTab removes entries from _tabItems, which would
        // break enumeration of the live key collection; the main tab's id reaches CloseTab but is
        // ignored there, so it survives.
        foreach (var otherTabId in _tabItems.Keys.Where(id => id != tabId).ToArray())
        {
            CloseTab(otherTabId);
        }
    }

    public void ReloadActiveTab()
    {
        if (TryGetActiveTabId(out var activeTabId) && _webViewTracker.TryGetTab(activeTabId, out var activeTab))
        {
            activeTab.ReloadWebView();
        }
    }

    internal bool ActivateTab(int tabId)
    {
        if (!_tabItems.TryGetValue(tabId, out var targetTab)) return false;

        var selectedIndex = _tabs.Items.IndexOf(targetTab);

        // Returns false for an unknown id, for an item no longer in the TabControl, or for a tab
        // that is already selected, so repeated calls raise no extra selection events.
        if (selectedIndex < 0 || selectedIndex == _tabs.SelectedIndex) return false;

        _tabs.SelectedIndex = selectedIndex;
        _tabs.UpdateLayout();

        return true;
    }

    internal WebViewTab? RestoreTabs()
    {
        var session = _configuration.UserSettings.Session;

        if (session == null) return null;

        var tabs = session.Tabs;

        if (tabs.IsEmpty()) return null;

        var last = DateTime.MinValue;
        WebViewTab? active = null;

        // Entries that are null or lack a URL are skipped; main-tab entries and non-absolute URLs
        // create no tab but still take part in the LastActive comparison.
        foreach (var t in tabs.Where(t => t?.Url != null))
        {
            WebViewTab? tab = null;

            if (t.IsMainTab != true && Uri.TryCreate(t.Url, UriKind.Absolute, out var uri))
            {
                tab = CreateTab(uri, t.Title, OpenTabMode.BackGroundRestore, t.LastActive ?? session.Timestamp);
            }

            // The entry with the latest LastActive wins: if entry B is later than entry A, B's tab
            // is returned, and if the latest entry is the main tab, active ends up null. Entries
            // without LastActive never win, even though their tab falls back to the session
            // timestamp.
            if (t.LastActive is { } l && l > last)
            {
                last = l;
                active = tab;
            }
        }

        return active;
    }

    private bool TryGetActiveTabId(out int tabId)
    {
        if (_tabs.SelectedItem is TabItem { Content: WebViewTab tab })
        {
            tabId = tab.ViewModel.Id;
            return true;
        }

        tabId = -1;
        return false;
    }

    /// <summary>
    /// Because this method is async void, callers continue at the first await; by then the tab is
    /// already registered in both collections and its handlers are hooked.
    /// </summary>
    private async void SetupTabItem(WebViewTab tab, OpenTabMode mode)
    {
        var tabItem = new TabItem
        {
            Content = tab,
            Header = tab.ViewModel.Title
        };

        ViewModel.Tabs.Add(tab.ViewModel);

        _tabItems[tab.ViewModel.Id] = tabItem;

        var originalIndex = _tabs.SelectedIndex;
        _tabs.Items.Add(tabItem);

        tab.NewTabRequested += Tab_NewTabRequested;
        tab.TabCloseRequested += Tab_TabCloseRequested;

        if (mode == OpenTabMode.BackGroundRestore) return;

        await Task.Delay(200);

        ActivateTab(tab.ViewModel.Id);

        if (mode == OpenTabMode.ForegroundTab) return;

        // A background tab is briefly selected, then the previously selected index is restored;
        // the bounds check covers an original index of -1 (nothing selected) and an index lost to
        // tabs removed during the delay.
        if (originalIndex < 0 || originalIndex >= _tabs.Items.Count) return;

        _tabs.SelectedIndex = originalIndex;
    }

    private void Tab_NewTabRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Returns without acting when no OpenUrl can be built for the request, leaving the event
        // args unchanged.
        if (!OpenUrl.TryCreate(e, _configuration, out var result)) return;

        switch (result.Target)
        {
            case OpenUrlTarget.Tab:
                HandleOpenLinkInTab(result, e);
                break;
            case OpenUrlTarget.Window:
                HandleOpenLinkInWindow(result, e);
                break;
            default:
                HandleOpenLinkInBrowser(result, e);
                break;
        }
    }

    private void HandleOpenLinkInTab(OpenUrl open, CoreWebView2NewWindowRequestedEventArgs e)
    {
        var sourceEvent = new NewWindowSourceEvent(e);

        CreateTab(open.Url, e.Name, open.TabMode, sourceEvent: sourceEvent);
    }

    private void HandleOpenLinkInWindow(OpenUrl open, CoreWebView2NewWindowRequestedEventArgs e)
    {
        var sourceEvent = new NewWindowSourceEvent(e);

        var window = new ChildWindow(_webViewTracker, open.Url, e.Name, sourceEvent);
        window.Show();
    }

    private static void HandleOpenLinkInBrowser(OpenUrl open, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Marking the event handled stops WebView2 from opening its own popup window; the URL is
        // then opened externally.
        e.Handled = true;

        open.Url.OpenLink();
    }

    private void Tab_TabCloseRequested(object? sender, int tabId)
    {
        // Process it after any other handlers with NewTabRequested eventargs which have been Deferred
        // Closing the tab will disposed of the eventargs.

        AppHelper.RunAfterEventHandlerIsCompleted(_ => CloseTab(tabId));
    }

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count != 1) return;

        if (e.AddedItems[0] is not WebViewTabViewModel model) return;

        ActivateTab(model.Id);
    }

    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count != 1) return;

        if (e.AddedItems[0] is not TabItem { Content: WebViewTab tab }) return;

        tab.ViewModel.Activate();

        var selectedIndex = _list.Items.IndexOf(tab.ViewModel);

        // Setting the list index only when it differs ends the loop between the two
        // SelectionChanged handlers: a list click selects the tab, and this handler then finds the
        // list already matching and stops.
        if (selectedIndex < 0 || selectedIndex == _list.SelectedIndex) return;

        _list.SelectedIndex = selectedIndex;
    }
}
