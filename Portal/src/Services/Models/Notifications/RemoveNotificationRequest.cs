/*
 * Body of the remove notification request: the ids of the toasts to take away.
 */
namespace Portal.Services.Models.Notifications;

public class RemoveNotificationRequest
{
    public string[]? Ids { get; set; }
}
