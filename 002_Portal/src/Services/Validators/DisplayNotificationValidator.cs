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
            .IsStringEnum(DisplayNotificationRequest.DisplayNotificationType.Default, DisplayNotificationRequest.DisplayNotificationType.Good, DisplayNotificationRequest.DisplayNotificationType.Warning, DisplayNotificationRequest.DisplayNotificationType.Attention);

        RuleFor(r => r.Title).NotEmpty();

        RuleFor(r => r.Mode)
            .IsStringEnum(
                DisplayNotificationRequest.DisplayNotificationMode.Default,
                DisplayNotificationRequest.DisplayNotificationMode.NotFocused,
                DisplayNotificationRequest.DisplayNotificationMode.RequireDismiss);
    }
}
