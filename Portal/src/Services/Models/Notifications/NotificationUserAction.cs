/*
 * String values naming which notification button the user clicked, returned to the calling script.
 */
namespace Portal.Services.Models.Notifications;

/// <summary>
/// Action received by Portal to indicate what the user clicked, for script to respond to
/// </summary>
public static class NotificationUserAction
{
    public const string View = "view";
    public const string Acknowledge = "acknowledge";
    public const string Dismiss = "dismiss";
}
