namespace Portal.Services;

public class ClientApiResponse<T>(ClientApiResponseStatusCode status, string? error) where T : class
{
    public ClientApiResponse(ClientApiResponse res, T? data) : this(res.Status, res.Error)
    {
        Status = res.Status;
        Error = res.Error;
        Response = data;
    }

    public ClientApiResponseStatusCode Status { get; } = status;

    public string? Error { get; } = error;

    public T? Response { get; }

    public bool IsSuccessfulStatusCode() => Status == ClientApiResponseStatusCode.Ok;
}
