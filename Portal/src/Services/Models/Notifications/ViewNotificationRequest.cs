/*
 * Sent to the page when the user acts on a toast: the toast's id, the NotificationUserAction and
 * the meta values the display request carried.
 */
namespace Portal.Services.Models.Notifications;

public class ViewNotificationRequest
{
    public string? Id { get; set; }

    public string? Action { get; set; }

    public Dictionary<string, string>? Meta { get; set; }
}
