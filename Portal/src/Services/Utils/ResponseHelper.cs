/*
 * Builds IPC replies to a received request. Every variant copies the request's Id and Path into a
 * new IpcMessage, sets an HTTP-style status and a JSON body serialized with ServiceRepo.Options,
 * and wraps the message with the original Context so the reply is tied to the same caller. Success
 * replies carry the result object, and error replies carry a ProcessErrorResponse whose
 * ResponseStatus holds an error code and message. The string-message helpers funnel into one
 * private builder and use the HttpStatusCode name as the error code; for example, a not-found
 * reply has status 404 and code "NotFound".
 */
using Portal.Core.Ipc;
using System;
using System.Net;
using System.Text.Json;

namespace Portal.Services.Utils;

public static class ResponseHelper 
{

    /// <summary>
    /// Status is always 200, and a null responseData gives a null Body rather than the JSON text
    /// null.
    /// </summary>
    public static IpcMessageData CreateResponse(this IpcMessageData data, object? responseData)
    {
        ArgumentNullException.ThrowIfNull(data);

        var content = data.Content;
        var result = new IpcMessage {
            Id = content.Id,
            Path = content.Path,
            Status = 200,
            Body = responseData != null
                ? JsonSerializer.Serialize(responseData, ServiceRepo.Options)
                : null,
        };
        return new IpcMessageData(result, data.Context);
    }

    public static IpcMessageData CreateBadRequestResponse(this IpcMessageData request, string message)
    {
        ArgumentNullException.ThrowIfNull(request);

        return request.CreateErrorResponse(400, HttpStatusCode.BadRequest.ToString(), message);
    }

    /// <summary>
    /// Unlike the other error helpers, this one allows a null error and then produces a 400 with no
    /// body.
    /// </summary>
    public static IpcMessageData CreateBadRequestResponse(this IpcMessageData data, ProcessErrorResponse error)
    {
        ArgumentNullException.ThrowIfNull(data);

        var content = data.Content;
        var result = new IpcMessage {
            Id = content.Id,
            Path = content.Path,
            Status = 400,
            Body = error != null
                ? JsonSerializer.Serialize(error, ServiceRepo.Options)
                : null,
        };
        return new IpcMessageData(result, data.Context);
    }

    public static IpcMessageData CreateNotFoundResponse(this IpcMessageData request, string message)
    {
        ArgumentNullException.ThrowIfNull(request);

        return request.CreateErrorResponse(404, HttpStatusCode.NotFound.ToString(), message);
    }

    public static IpcMessageData CreateForbiddenResponse(this IpcMessageData request, string message)
    {
        ArgumentNullException.ThrowIfNull(request);

        return request.CreateErrorResponse(403, HttpStatusCode.Forbidden.ToString(), message);
    }

    /// <summary>
    /// Uses the status code and response already held by the exception instead of building new
    /// ones.
    /// </summary>
    public static IpcMessageData CreateResponse(this IpcMessageData request, ServiceApiException e)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(e);

        return request.CreateErrorResponse(e.StatusCode, e.Response);
    }

    /// <summary>
    /// Any other exception becomes a 500 whose body reports the exception's type name as the error
    /// code, along with its message and stack trace.
    /// </summary>
    public static IpcMessageData CreateResponse(this IpcMessageData request, Exception e)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(e);

        var response = new ProcessErrorResponse
        {
            ResponseStatus = new ProcessErrors {
                ErrorCode = e.GetType().Name,
                Message = e.Message,
                StackTrace = e.StackTrace,
            },
        };

        return request.CreateErrorResponse(HttpStatusCode.InternalServerError, response);
    }

    public static IpcMessageData CreateInternalErrorResponse(this IpcMessageData request, string message)
    {
        ArgumentNullException.ThrowIfNull(request);

        return request.CreateErrorResponse(500, HttpStatusCode.InternalServerError.ToString(), message);
    }

    /// <summary>
    /// Shared by the string-message helpers. The body here is never null, and the Errors list stays
    /// unset.
    /// </summary>
    private static IpcMessageData CreateErrorResponse(this IpcMessageData data, int statusCode, string errorCode, string message)
    {
        ArgumentNullException.ThrowIfNull(data);

        var response = new ProcessErrorResponse {
            ResponseStatus = new ProcessErrors {
                ErrorCode = errorCode,
                Message = message,
            },
        };

        var content = data.Content;
        var result = new IpcMessage
        {
            Id = content.Id,
            Path = content.Path,
            Status = statusCode,
            Body = JsonSerializer.Serialize(
                response,
                ServiceRepo.Options),
        };
        return new IpcMessageData(result, data.Context);
    }

    /// <summary>
    /// Serializes a ready-made ProcessErrorResponse; the enum status is cast to its numeric value,
    /// so InternalServerError becomes 500.
    /// </summary>
    private static IpcMessageData CreateErrorResponse(this IpcMessageData data, HttpStatusCode statusCode, ProcessErrorResponse response)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(response);

        var content = data.Content;
        var result = new IpcMessage
        {
            Id = content.Id,
            Path = content.Path,
            Status = (int)statusCode,
            Body = JsonSerializer.Serialize(response, ServiceRepo.Options),
        };
        return new IpcMessageData(result, data.Context);
    }
}
