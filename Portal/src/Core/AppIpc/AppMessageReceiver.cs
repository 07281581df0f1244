/*
 * Turns argument lines received from another instance into AppCommands and raises MessageReceived.
 * Null lists, a missing subscriber, and arguments that AppCommands.TryParse rejects are all
 * dropped silently.
 */
using System.Collections.Generic;

namespace Portal.Core.AppIpc;

public class AppMessageReceiver
{
    public delegate void MessageEventHandler(object sender, AppCommands commands);
    public event MessageEventHandler MessageReceived;

    internal void AddNewMessage(List<string> arguments)
    {
        if (arguments is null)
        {
            return;
        }

        var handler = MessageReceived;
        if (handler is null)
        {
            return;
        }

        if (!AppCommands.TryParse(out var commands, arguments.ToArray()))
        {
            return;
        }

        handler.Invoke(this, commands);
    }
}
