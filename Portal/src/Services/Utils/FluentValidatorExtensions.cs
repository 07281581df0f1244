/*
 * Bridges FluentValidation to the IPC error format. EnsureValid runs a validator and, on failure,
 * throws the local ValidationException carrying a ProcessErrorResponse built from each failure's
 * property name, code and message. IsStringEnum adds a rule that a string property equals one of a
 * fixed list, with a message naming the allowed values.
 */
using FluentValidation;
using FluentValidation.Results;
using Portal.Core.Ipc;
using System.Collections.Generic;

namespace Portal.Services.Utils;

internal static class FluentValidatorExtensions
{
    public static void EnsureValid<T>(this IValidator<T> validator, T instance)
    {

        var result = validator.Validate(instance);
        if (result.IsValid)
        {
            return;
        }

        // This is the ValidationException declared below: a type in this namespace is found before
        // the FluentValidation type of the same name, and only the local one takes a
        // ProcessErrorResponse.
        throw new ValidationException(ToResponseStatus(result.Errors));
    }

    private static ProcessErrorResponse ToResponseStatus(IList<ValidationFailure>? errors) {
        return new ProcessErrorResponse {
            ResponseStatus = new() {
                ErrorCode = nameof(ValidationException),
                Message = "Bad Request",
                Errors = errors?.Select(e => new ProcessError {
                    FieldName = e.PropertyName,
                    ErrorCode = e.ErrorCode,
                    Message = e.ErrorMessage
                })
                    .ToArray(),
            }
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, and null never matches; with options "a","b" and value
    /// "c", the message reads Invalid 'c' of constant type: a|b.
    /// </summary>
    public static IRuleBuilderOptions<TRequest, string> IsStringEnum<TRequest>(
        this IRuleBuilder<TRequest, string> ruleBuilder,
        params string[] options)
        => ruleBuilder.Must(value => value != null && options.Contains(value))
            .WithStringEnumMessage(options);

    private static IRuleBuilderOptions<T, TProperty> WithStringEnumMessage<T, TProperty>(
        this IRuleBuilderOptions<T, TProperty> rule,
        IEnumerable<string> options) =>
        rule.WithMessage("Invalid '{PropertyValue}' of constant type: " + string.Join("|", options));
}

internal class ValidationException : Exception
{
    public ValidationException(ProcessErrorResponse error)
    {
        Error = error;
    }

    public ProcessErrorResponse Error { get; }
}
