/*
 * One WebView2 message between a tab's page and the host. A request has an Id and a Path; the
 * answer repeats them and adds the Status (an HTTP number). Body holds the payload as JSON text.
 */
namespace Portal.Core.Ipc;

public class IpcMessage
{
    public string? Id { get; set; }

    public string? Path { get; set; }

    public int? Status { get; set; }

    public string? Body { get; set; }
}
