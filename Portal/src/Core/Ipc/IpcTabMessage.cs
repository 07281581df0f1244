/*
 * Pairs an IPC message with the id of the tab it belongs to.
 */
namespace Portal.Core.Ipc;

public class IpcTabMessage
{
    public int TabId { get; }
    public IpcMessage Message { get; }

    public IpcTabMessage(int tabId, IpcMessage message)
    {
        TabId = tabId;
        Message = message;
    }
}
