/*
 * Pairs a deserialized IPC message with the context of the tab it came from, and ToIpcTabMessage
 * addresses the same message back to that origin tab.
 */
using Portal.Core.Ipc;

namespace Portal.Services;

public class IpcMessageData
{
    public IpcMessageData(IpcMessage message, ApiRequestContext context)
    {
        Content = message ?? throw new ArgumentNullException(nameof(message));
        Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public IpcMessage Content { get; }

    public ApiRequestContext Context { get; }

    public IpcTabMessage ToIpcTabMessage() => new(Context.FromTabId, Content);
}
