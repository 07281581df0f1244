/*
 * Shows Windows toast notifications on behalf of tabs and turns the user's responses into
 * view-notification requests addressed back to the tab that raised them. ShowNotification puts the
 * notification id, the tab id and prefixed metadata on each toast, both as activation arguments
 * and in the toast's data. Clicks arrive through the compat OnActivated hook attached in
 * StartAsync, and user dismissals arrive through a per-toast Dismissed handler. Both paths rebuild
 * a request through CreateNotificationResponseRequest and raise ViewNotificationRequest, except
 * that an activation which launched the app is held in LaunchingNotification.
 */
using BrideMex.Common.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using Portal.Services;
using Portal.Services.Models.Notifications;
using Windows.UI.Notifications;

namespace Portal.Core.Notifications;

public class AppNotificationService : IHostedService
{
    /// <summary>
    /// Raised with the tab-addressed response when a user views, acknowledges or dismisses a toast;
    /// the subscribers present when a toast is shown also decide whether its dismissal is tracked.
    /// </summary>
    public event EventHandler<HostApiRequest<ViewNotificationRequest>>? ViewNotificationRequest;

    /// <summary>
    /// Holds the first activation received after a toast-launched start, so it can be picked up
    /// later instead of being raised; once it is set, later activations go to the event.
    /// </summary>
    public HostApiRequest<ViewNotificationRequest>? LaunchingNotification { get; private set; }

    public AppNotificationService(AppCommands commands, AppEnvironment environment, ILogger<AppNotificationService> logger)
    {
        _commands = commands;
        _environment = environment;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // StopAsync detaches this same handler.
        return Task.Run(() => ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() => ToastNotificationManagerCompat.OnActivated -= ToastNotificationManagerCompat_OnActivated);
    }

    public void ShowNotification(HostApiRequest<DisplayNotificationRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Focus view is only displayed on toast popup
        if (request.Context.IsFromFocusTab && request.Content.Mode == NotificationMode.NotFocused)
        {
            return;
        }

        DisplayNotificationRequest req = request.Content;
        ToastContentBuilder builder = CreateBuilder(req, request);

        builder.Show(toast =>
        {
            // The tag is the notification id, which RemoveNotification passes to the history to
            // take the toast down.
            toast.Tag = req.Id;

            // Track which tab the notification triggered from so we know where to call the onNotificationResponse API
            toast.Data ??= new();
            toast.Data.Values[TabIdParam] = request.Context.FromTabId.ToString();

            // Meta is written into the toast data as well as into the arguments, because
            // Toast_Dismissed only sees the data and not the activation arguments.
            foreach ((string k, string v) in GetValidMetaValues(req.Meta))
            {
                toast.Data.Values.Add(MetaArgPrefix + k, v);
            }

            // Dismissals are tracked only if someone is subscribed at the moment the toast is
            // shown; a subscriber added later gets no dismiss response for this toast.
            if (ViewNotificationRequest is not null)
            {
                toast.Dismissed += Toast_Dismissed;
            }
        });
    }

    private static ToastContentBuilder CreateBuilder(DisplayNotificationRequest req, HostApiRequest<DisplayNotificationRequest> request)
    {
        // Every toast carries its id and source tab id as arguments, which the OnActivated handler
        // parses back out.
        ToastContentBuilder builder = new ToastContentBuilder()
            .AddArgument(NotificationParam, req.Id)
            .AddArgument(TabIdParam, request.Context.FromTabId)
            .AddAppLogoOverride(new Uri(AppFileSystem.Branding.LogoFile))
            .AddText(req.Title);

        if (!String.IsNullOrEmpty(req.Description))
        {
            builder = builder
                .AddText(req.Description);
        }

        if (!String.IsNullOrEmpty(req.Link))
        {
            builder = TryAddViewLinkButton(builder, req.Link);
        }

        // RequiredDismiss uses the Reminder scenario to keep the toast on screen until the user
        // acts, and adds a View button.
        if (req.Mode == NotificationMode.RequiredDismiss)
        {
            builder = builder.SetToastScenario(ToastScenario.Reminder);
            builder = AddDismissButton(builder);
        }

        if (req.Timestamp is not null)
        {
            builder = builder.AddCustomTimeStamp(req.Timestamp.Value);
        }

        // Example: meta {"order":"42"} adds the argument "_metaorder"="42";
        // CreateNotificationResponseRequest strips the five-character prefix to give back "order".
        foreach ((string k, string v) in GetValidMetaValues(req.Meta))
        {
            builder = builder.AddArgument(MetaArgPrefix + k, v);
        }

        return builder;
    }

    /// <summary>
    /// Yields only pairs whose key and value are both non-empty, and nothing when the dictionary is
    /// empty.
    /// </summary>
    private static IEnumerable<(string key, string value)> GetValidMetaValues(Dictionary<string, string>? meta)
    {
        if (meta.IsEmpty())
        {
            yield break;
        }

        foreach ((string k, string v) in meta)
        {
            // We prefix the key so we know exactly what to look for
            // in Toast_Dismissed or else we'd have to duplicate the meta
            // dictionary and ensure both keys/values are valid
            if (!String.IsNullOrEmpty(k) && !String.IsNullOrEmpty(v))
            {
                yield return (k, v);
            }
        }
    }

    public void RemoveNotification(RemoveNotificationRequest req)
    {
        // A null id list does nothing and empty ids are skipped; ids match the Tag set in
        // ShowNotification.
        if (req.Ids is null)
        {
            return;
        }

        foreach (string id in req.Ids.Where(id => !String.IsNullOrEmpty(id)))
        {
            ToastNotificationManagerCompat.History.Remove(id);
        }
    }

    private static ToastContentBuilder TryAddViewLinkButton(ToastContentBuilder builder, string link)
    {
        // A link that is not an absolute http or https URI gets no button, without any error.
        if (!IsWebLink(link))
        {
            return builder;
        }

        // GetAction later reads the action and link arguments back and opens the link itself.
        ToastButton btn = new ToastButton()
            .SetContent("Open Link")
            .AddArgument(ActionParam, OpenLinkAction)
            .AddArgument(OpenLinkParam, link)
            .SetBackgroundActivation();

        builder = builder.AddButton(btn);

        return builder;
    }

    private static bool IsWebLink(string? link)
    {
        return Uri.TryCreate(link, UriKind.Absolute, out Uri? uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private static ToastContentBuilder AddDismissButton(ToastContentBuilder builder)
    {
        // This button has no action argument, so GetAction maps its click to View.
        ToastButton viewBtn = new ToastButton()
            .SetContent("View")
            .SetBackgroundActivation();

        builder = builder
            .AddButton(viewBtn);

        return builder;
    }

    private void Toast_Dismissed(ToastNotification toast, ToastDismissedEventArgs args)
    {
        // Only toasts the user closes are reported; timed-out or app-hidden toasts are ignored and
        // keep the handler attached.
        if (args.Reason != ToastDismissalReason.UserCanceled)
        {
            return;
        }

        // Detached here so that one toast reports at most one dismissal.
        toast.Dismissed -= Toast_Dismissed;

        // The event is copied to a local so an unsubscribe between the null check and the call
        // can't leave it null.
        EventHandler<HostApiRequest<ViewNotificationRequest>>? request = ViewNotificationRequest;

        if (request is null)
        {
            return;
        }

        if (toast.Data?.Values is null)
        {
            return;
        }

        // ShowNotification stored the tab id as a string; without a parsable one there is no tab
        // to address, so nothing is raised.
        if (!toast.Data.Values.TryGetValue(TabIdParam, out string? tabIdStr))
        {
            return;
        }

        if (!int.TryParse(tabIdStr, out int tabId))
        {
            return;
        }

        // Passing the whole data dictionary lets the "_meta" keys be picked out; the tabId entry
        // lacks the prefix and is ignored.
        HostApiRequest<ViewNotificationRequest>? req = CreateNotificationResponseRequest(toast.Tag, tabId, DismissAction, toast.Data?.Values);

        if (req is null)
        {
            return;
        }

        request(this, req);
    }

    private bool IsLaunchingToastActivation()
    {
        // True only for the first activation after a toast-launched start, since that activation
        // sets LaunchingNotification.
        return _commands.IsToastActivated && LaunchingNotification is null;
    }

    private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat toastArgs)
    {
        // Early exit if we aren't going to do anything
        EventHandler<HostApiRequest<ViewNotificationRequest>>? request = ViewNotificationRequest;
        bool isLaunching = IsLaunchingToastActivation();

        // With no subscriber and no launch to capture, the arguments are not even parsed.
        if (request is null && !isLaunching)
        {
            return;
        }

        ToastArguments args = ToastArguments.Parse(toastArgs.Argument);

        // Activations without a notification id argument are ignored.
        if (!args.TryGetValue(NotificationParam, out string? id))
        {
            return;
        }

        string action = GetAction(args);
        int tabId = args.GetInt(TabIdParam);
        HostApiRequest<ViewNotificationRequest>? req = CreateNotificationResponseRequest(id, tabId, action, args);

        if (req?.Content is null)
        {
            return;
        }

        // A launching activation is stored rather than raised, even when subscribers exist.
        if (isLaunching)
        {
            LaunchingNotification = req;
            return;
        }

        if (request is not null)
        {
            request(this, req);
        }
    }

    private static string GetAction(ToastArguments args)
    {
        string action;

        // Only an Open Link click with a valid web link counts: the link is opened here and
        // Acknowledge is reported, while body clicks and the View button report View.
        if (args.TryGetValue(ActionParam, out string? actionStr) && actionStr == OpenLinkAction
            && args.TryGetValue(OpenLinkParam, out string? link) && IsWebLink(link))
        {
            AppHelper.OpenLink(link);

            action = NotificationUserAction.Acknowledge;
        }
        else
        {
            action = NotificationUserAction.View;
        }

        return action;
    }

    private HostApiRequest<ViewNotificationRequest>? CreateNotificationResponseRequest(string id, int tabId, string action, IEnumerable<KeyValuePair<string, string>>? data)
    {
        try
        {
            // Builds the response for the given tab from the id, the action and any prefixed
            // entries; it returns null for an empty id, or on any exception, which is logged.
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }

            ApiRequestContext ctx = _environment.CreateApiRequestContext(tabId);

            ViewNotificationRequest req = new ViewNotificationRequest()
            {
                Id = id,
                Action = action,
                Meta = new Dictionary<string, string>()
            };

            HostApiRequest<ViewNotificationRequest> request = new HostApiRequest<ViewNotificationRequest>(ctx, req);

            if (data is null)
            {
                return request;
            }

            int prefixLen = MetaArgPrefix.Length;

            // Keys must be longer than the prefix, so a bare "_meta" key is skipped rather than
            // giving an empty meta key.
            foreach (KeyValuePair<string, string> item in data.Where(p => p.Key.Length > prefixLen && p.Key.StartsWith(MetaArgPrefix)))
            {
                req.Meta[item.Key[prefixLen..]] = item.Value;
            }

            return request;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to handle notification callback");
            return null;
        }
    }

    private const string NotificationParam = "notificationId";
    private const string TabIdParam = "tabId";
    /// <summary>
    /// The prefix keeps metadata keys apart from fixed argument names such as tabId and
    /// notificationId.
    /// </summary>
    private const string MetaArgPrefix = "_meta";
    private const string ActionParam = "action";
    /// <summary>
    /// Only Toast_Dismissed uses this action; activations report View or Acknowledge.
    /// </summary>
    private const string DismissAction = "dismiss";
    private const string OpenLinkAction = "open_link";
    private const string OpenLinkParam = "link";

    private readonly AppCommands _commands;
    private readonly AppEnvironment _environment;
    private readonly ILogger<AppNotificationService> _logger;
}
