/*
 * Body of the display notification request: the toast's id (its tag), NotificationType, texts, an
 * optional web link, NotificationMode, time stamp and meta values that come back with the response.
 */
namespace Portal.Services.Models.Notifications;

public class DisplayNotificationRequest
{
    public string? Id { get; set; }

    public string? Type { get; set; }

    public string? Title { get; set; }

    public string? Description { get; set; }

    public string? Link { get; set; }

    public string? Mode { get; set; }

    public DateTime? Timestamp { get; set; }

    public Dictionary<string, string>? Meta { get; set; }
}
