/*
 * A URL to open and where to open it: the browser, a tab (in the foreground or the background) or
 * a window. Made from a host API request or from a WebView2 new-window request, where trusted
 * hosts open inside the app and all others in the browser.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Web.WebView2.Core;

namespace Portal.Core;

public class OpenUrl
{
    public OpenUrl(Uri url, OpenUrlTarget target = OpenUrlTarget.Tab, OpenTabMode tabMode = OpenTabMode.ForegroundTab)
    {
        Url = url;
        Target = target;
        TabMode = tabMode;
    }

    public Uri Url { get; }
    public OpenUrlTarget Target { get; }
    public OpenTabMode TabMode { get; }

    public static bool TryCreate(CoreWebView2NewWindowRequestedEventArgs e, AppConfiguration configuration,
        [NotNullWhen(true)] out OpenUrl? result)
    {
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var url))
        {
            result = null;
            return false;
        }

        OpenUrlTarget target;
        if (!configuration.IsTrustedHost(url))
        {
            target = OpenUrlTarget.Browser;
        }
        else if (e.WindowFeatures.HasSize || e.WindowFeatures.HasPosition)
        {
            // A popup asked for with a size or a position (window.open with features)
            target = OpenUrlTarget.Window;
        }
        else
        {
            target = OpenUrlTarget.Tab;
        }

        result = new OpenUrl(url, target);
        return true;
    }
}
