/*
 * Creates the WebViewTabControlHelper that drives a tab control's list and tabs.
 */
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Portal.Core;

namespace Portal.Views;

public class WebViewTabControlHelperFactory(
    WebViewTracker webViewTracker,
    IOptions<AppConfiguration> options,
    ILogger<WebViewTabControlHelperFactory> logger)
{
    public WebViewTabControlHelper Create(ListView list, TabControl tabs)
    {
        return new WebViewTabControlHelper(list, tabs, webViewTracker, options.Value, logger);
    }
}
