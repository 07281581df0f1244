/*
 * Defines an exception that carries an HTTP error status and a ProcessErrorResponse body built
 * from either a plain message or a ProcessErrors object. Both constructors and both extension
 * helpers reject status codes below 400 through EnsureErrorStatus.
 */
using Portal.Core.Ipc;
using System;
using System.Net;

namespace Portal.Services;

public class ServiceApiException : Exception
{
    public HttpStatusCode StatusCode { get; }

    public ProcessErrorResponse Response { get; }

    public ServiceApiException(HttpStatusCode statusCode, string message)
        : base(message)
    {
        statusCode.EnsureErrorStatus();
        ArgumentNullException.ThrowIfNull(message);

        StatusCode = statusCode;
        Response = new ProcessErrorResponse()
        {
            ResponseStatus = new ProcessErrors()
            {
                ErrorCode = statusCode.ToString(),
                Message = message
            }
        };
    }

    /// <summary>
    /// With a null error, the exception message and the fallback response share the generated text,
    /// e.g. status 404 gives ErrorCode "NotFound" and "Unknown error with status code of NotFound".
    /// </summary>
    public ServiceApiException(HttpStatusCode statusCode, ProcessErrors? error)
        : base(error?.Message ?? $"Unknown error with status code of {statusCode}")
    {
        statusCode.EnsureErrorStatus();

        StatusCode = statusCode;
        Response = new ProcessErrorResponse() { ResponseStatus = error ?? new ProcessErrors() { ErrorCode = statusCode.ToString(), Message = $"Unknown error with status code of {statusCode}" } };
    }
}

public static class ServiceApiExceptionExtensions
{
    public static ServiceApiException ToException(this HttpStatusCode statusCode, string message)
    {
        statusCode.EnsureErrorStatus();
        return new ServiceApiException(statusCode, message);
    }

    public static ServiceApiException ToException(this HttpStatusCode statusCode, ProcessErrors errors)
    {
        statusCode.EnsureErrorStatus();
        ArgumentNullException.ThrowIfNull(errors);
        // Stricter than the constructor, which accepts any non-null ProcessErrors with a blank
        // Message.
        if (string.IsNullOrWhiteSpace(errors.Message)) throw new ArgumentException("Message of ResponseStatus cannot be empty", nameof(errors));
        return new ServiceApiException(statusCode, errors);
    }

    public static void EnsureErrorStatus(this HttpStatusCode statusCode)
    {
        // Compares the numeric value only, so 399 throws while 400 and every higher value pass,
        // including values that name no defined status.
        if ((int)statusCode < 400) throw new InvalidOperationException($"Status Code {statusCode} is not error code.");
    }
}
