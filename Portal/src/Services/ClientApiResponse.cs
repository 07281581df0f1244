/*
 * Wraps an API call's result as a status code with error text. The plain form also holds a raw
 * body string, and the generic form adds a typed payload. Both count success only when the status
 * equals Ok.
 */
using Portal.Core.Ipc;
using System.Text.Json;

namespace Portal.Services;

public class ClientApiResponse<T>(ClientApiResponseStatusCode status, string? error) where T : class
{
    /// <summary>
    /// Copies status and error from the plain response and attaches the payload; its ResponseBody
    /// is not carried over.
    /// </summary>
    public ClientApiResponse(ClientApiResponse res, T? data) : this(res.Status, res.Error)
    {
        Response = data;
    }

    public ClientApiResponseStatusCode Status { get; } = status;

    public string? Error { get; } = error;

    public T? Response { get; }

    public bool IsSuccessfulStatusCode() => Status == ClientApiResponseStatusCode.Ok;
}

public class ClientApiResponse
{
    public ClientApiResponse(ClientApiResponseStatusCode status)
    {
        Status = status;
    }

    public ClientApiResponseStatusCode Status { get; }

    public string Error { get; set; }

    public string ResponseBody { get; set; }

    public bool IsSuccessfulStatusCode() => Status == ClientApiResponseStatusCode.Ok;
}
