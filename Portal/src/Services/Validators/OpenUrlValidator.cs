/*
 * Requires an absolute URL and a Target equal to one of the three OpenUrlTarget constants. An
 * empty URL fails both the emptiness rule and the custom-message check.
 */
using FluentValidation;
using Portal.Services.Models;
using Portal.Services.Utils;

namespace Portal.Services.Validators;

internal class OpenUrlValidator : AbstractValidator<OpenUrlRequest>
{
    public OpenUrlValidator()
    {
        RuleFor(r => r.Url)
            .NotEmpty()
            .Must(r => Uri.TryCreate(r, UriKind.Absolute, out var _))
            .WithMessage("The URL must be valid and absolute");
        RuleFor(r => r.Target)
            .IsStringEnum(
                OpenUrlTarget.NewTab,
                OpenUrlTarget.NewWindow,
                OpenUrlTarget.Browser);
    }
}
