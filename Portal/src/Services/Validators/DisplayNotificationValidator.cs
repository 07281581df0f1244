/*
 * Checks a notification request. Id and Title must be non-blank, and Type and Mode must each
 * exactly equal one of their listed constants, so a null or differently cased value fails.
 */
using FluentValidation;
using Portal.Services.Models.Notifications;
using Portal.Services.Utils;

namespace Portal.Services.Validators;

internal class DisplayNotificationValidator : AbstractValidator<DisplayNotificationRequest>
{
    public DisplayNotificationValidator()
    {
        RuleFor(r => r.Id).NotEmpty();

        RuleFor(r => r.Type)
            .IsStringEnum(NotificationType.Default, NotificationType.Good, NotificationType.Warning, NotificationType.Attention);

        RuleFor(r => r.Title).NotEmpty();

        RuleFor(r => r.Mode)
            .IsStringEnum(
                NotificationMode.Default,
                NotificationMode.NotFocused,
                NotificationMode.RequiredDismiss);
    }
}
