/*
 * The tray icon with the portal's icon and name. Its menu shows or hides the app, opens the
 * portal's deep links (the tech portal's in tech mode) and exits; a double click activates the
 * app. The main window handles the requests it raises.
 */
using Microsoft.Extensions.Options;

namespace Portal.Core;

public class AppTrayService : IHostedUiService
{
    private readonly AppConfiguration _configuration;
    private System.Windows.Forms.NotifyIcon? _notifyIcon;

    public event EventHandler<object>? ToggleAppVisibilityRequest;
    public event EventHandler<object>? ActivateAppRequest;
    public event EventHandler<object>? ExitRequest;
    public event EventHandler<DeepLink>? NavigateRequest;

    public AppTrayService(IOptions<AppConfiguration> options)
    {
        _configuration = options.Value;
    }

    public void Start()
    {
        var menu = new System.Windows.Forms.ContextMenuStrip();
        _ = menu.Items.Add("Show / Hide", null, (_, _) => ToggleAppVisibilityRequest?.Invoke(this, EventArgs.Empty));
        _ = menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
        if (_configuration.TechMode)
        {
            AddLink(menu, "Tech portal apps", _configuration.TechLinks.Apps);
        }
        else
        {
            AddLink(menu, "Request support", _configuration.PortalLinks.RequestSupport);
            AddLink(menu, "My tickets", _configuration.PortalLinks.MyTickets);
        }
        _ = menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
        _ = menu.Items.Add("Exit", null, (_, _) => ExitRequest?.Invoke(this, EventArgs.Empty));

        _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = new System.Drawing.Icon(_configuration.Branding.Ico),
            Text = _configuration.Branding.PortalName,
            ContextMenuStrip = menu,
            Visible = true
        };
        _notifyIcon.DoubleClick += (_, _) => ActivateAppRequest?.Invoke(this, EventArgs.Empty);
    }

    public void Stop()
    {
        if (_notifyIcon == null)
        {
            return;
        }

        _notifyIcon.Visible = false;
        _notifyIcon.ContextMenuStrip?.Dispose();
        _notifyIcon.Icon?.Dispose();
        _notifyIcon.Dispose();
        _notifyIcon = null;
    }

    private void AddLink(System.Windows.Forms.ContextMenuStrip menu, string text, Uri link)
    {
        _ = menu.Items.Add(text, null, (_, _) =>
        {
            if (DeepLink.TryCreate(_configuration.WebViewSource, link.AbsoluteUri, out var deepLink))
            {
                NavigateRequest?.Invoke(this, deepLink);
            }
        });
    }
}
