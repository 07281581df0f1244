using Portal.Core.Ipc;
using System.Text.Json;

namespace Portal.Services;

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
