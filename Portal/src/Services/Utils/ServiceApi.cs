/*
 * Holds one endpoint's handler together with its optional request and response types. A null type
 * means the endpoint takes no body or returns no result, and the TryGet methods report that case
 * as false.
 */
using System.Diagnostics.CodeAnalysis;

namespace Portal.Services.Utils;

public class ServiceApi
{
    public ServiceApi(Type? requestType, Type? responseType, Func<HostApiRequest, Task<object?>> handler) {
        // A null handler is rejected at construction, so TaskCreator is never null.
        TaskCreator = handler ?? throw new ArgumentNullException(nameof(handler));
        RequestType = requestType;
        ResponseType = responseType;
    }

    public Func<HostApiRequest, Task<object?>> TaskCreator { get; }

    public Type? RequestType { get; }
    public Type? ResponseType { get; }

    public bool TryGetRequestType([NotNullWhen(returnValue: true)] out Type? type)
    {
        type = RequestType;
        return type != null;
    }

    public bool TryGetResponseType([NotNullWhen(returnValue: true)] out Type? type)
    {
        type = ResponseType;
        return type != null;
    }
}
