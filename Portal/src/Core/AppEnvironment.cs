/*
 * Tracks whether the main window is active and which tab is active, by subscribing to the window's
 * activation events and to the tab control's property changes in Setup. It stamps both values into
 * each ApiRequestContext it creates.
 */
using System.ComponentModel;
using System.Windows;
using Portal.Models;
using Portal.Services;
using Portal.Views;

namespace Portal.Core {
  public class AppEnvironment {
    private bool _isActive;
    private int _activeTabId;

    public bool IsActive => _isActive;
    public int ActiveTabId => _activeTabId;

    /// <summary>
    /// Must run before any context is created, since until then IsActive is false and ActiveTabId
    /// is 0. It reads tabControl.ActiveTab.Id directly, so a tab must already be active.
    /// </summary>
    public void Setup(Window window, WebViewTabControlViewModel tabControl) {
      window.Activated += (_, _) => { _isActive = true; };
      window.Deactivated += (_, _) => { _isActive = false; };
      _isActive = window.IsActive;

      tabControl.PropertyChanged += TabControl_PropertyChanged;
      _activeTabId = tabControl.ActiveTab.Id;
    }

    private void TabControl_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
      if(e.PropertyName != nameof(WebViewTabControlViewModel.ActiveTab))
        return;

      if(sender is not WebViewTabControlViewModel tabControl)
        return;

      var next = tabControl.ActiveTab;
      _activeTabId = next.Id;
    }

    public ApiRequestContext CreateApiRequestContext(int tabId) {
      return new ApiRequestContext(IsActive, tabId, ActiveTabId);
    }

    public ApiRequestContext CreateMainTabApiRequestContext() {
      return new ApiRequestContext(IsActive, WebViewTracker.MainTabId, ActiveTabId);
    }
  }
}
