/*
 * Snapshots focus and tab state for one request; IsFromFocusTab needs app focus and the origin tab
 * being active, e.g. a request from tab 3 while tab 3 is active.
 */
using Portal.Views;

namespace Portal.Services;

public class ApiRequestContext(bool isAppFocused, int fromTabId, int activeTabId)
{
    public bool IsAppFocused { get; } = isAppFocused;

    public int FromTabId { get; } = fromTabId;

    public int ActiveTabId { get; } = activeTabId;

    public bool IsFromFocusTab { get; } = isAppFocused && activeTabId == fromTabId;

    public bool IsFromMainTab { get; } = fromTabId == WebViewTracker.MainTabId;
}
