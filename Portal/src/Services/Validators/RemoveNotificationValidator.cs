/*
 * Requires a non-empty Ids collection and also checks every element with NotEmpty, so one empty
 * entry fails the whole request.
 */
using FluentValidation;
using Portal.Services.Models.Notifications;
using Portal.Services.Utils;

namespace Portal.Services.Validators;

internal class RemoveNotificationValidator : AbstractValidator<RemoveNotificationRequest>
{
    public RemoveNotificationValidator()
    {
        RuleFor(r => r.Ids).NotEmpty();
        RuleForEach(r => r.Ids).NotEmpty();
    }
}
