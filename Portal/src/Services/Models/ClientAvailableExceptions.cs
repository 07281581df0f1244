/*
 * Exception types; the timeout one keeps the request id and path it was built with.
 */
namespace Portal.Services.Models;

public class ClientNotAvailableExceptions : Exception { }
public class ClientApiTimeoutExceptions(string id, string path) : Exception {
    public string RequestId { get; } = id;
    public string RequestPath { get; } = path;
}
