/*
 * String values telling Portal how long a notification keeps the script waiting.
 */
namespace Portal.Services.Models.Notifications;

/// <summary>
/// Controls how one or more actions require Portal to wait for the user to interact.
/// </summary>
public static class NotificationMode
{
    public const string Default = "default";

    /// <summary>
    /// Wait unless the target user has the Portal user interface focused on any window
    /// </summary>
    public const string NotFocused = "not-focused";

    /// <summary>
    /// Wait until the user has explicitly acknowledged our notification, and clicked one
    /// of possibly many actions, before we return to script execution with a response of that one.
    /// </summary>
    public const string RequiredDismiss = "require-dismiss";
}
