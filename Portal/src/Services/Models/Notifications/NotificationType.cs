/*
 * String values selecting a notification's visual style: default, good, warning or attention.
 */
namespace Portal.Services.Models.Notifications;

/// <summary>
/// Controls Portal's style of notification
/// </summary>
public static class NotificationType
{
    public const string Default = "default";

    /// <summary>
    /// User will have some successful action to take
    /// </summary>
    public const string Good = "good";

    public const string Warning = "warning";

    /// <summary>
    /// User will have dropdown enabled and take some kind of action
    /// </summary>
    public const string Attention = "attention";
}
