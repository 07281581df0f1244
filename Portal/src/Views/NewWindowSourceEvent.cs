/*
 * A page's request for a new window that a tab of the app takes over: the request is marked
 * handled and its deferral kept until the new tab's WebView2 is ready to be handed back.
 */
using Microsoft.Web.WebView2.Core;

namespace Portal.Views;

public class NewWindowSourceEvent
{
    private readonly CoreWebView2NewWindowRequestedEventArgs _args;
    private readonly CoreWebView2Deferral _deferral;

    public NewWindowSourceEvent(CoreWebView2NewWindowRequestedEventArgs args)
    {
        _args = args;
        _deferral = args.GetDeferral();
        args.Handled = true;
    }

    /// <summary>
    /// Hands the new tab's WebView2 (none when it failed to start) to the page that opened it.
    /// </summary>
    public void Complete(CoreWebView2? newWindow)
    {
        try
        {
            if (newWindow != null)
            {
                _args.NewWindow = newWindow;
            }
        }
        finally
        {
            _deferral.Complete();
        }
    }
}
