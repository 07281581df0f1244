/*
 * Requires a non-blank title and a URL that parses as absolute; a relative value such as tasks/1
 * fails with the custom message.
 */
using FluentValidation;
using Portal.Services.Models;

namespace Portal.Services.Validators;

internal class CreateUserTaskValidator : AbstractValidator<CreateUserTaskRequest>
{
    public CreateUserTaskValidator()
    {
        RuleFor(r => r.Url)
            .NotEmpty()
            .Must(r => Uri.TryCreate(r, UriKind.Absolute, out var _))
            .WithMessage("The URL must be valid and absolute");
        RuleFor(r => r.Title).NotEmpty();
    }
}
