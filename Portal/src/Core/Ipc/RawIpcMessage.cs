/*
 * Holds a WebView2 web message as raw JSON text, together with the URI of the sending document and
 * the request context, so it can be parsed later.
 */
using Microsoft.Web.WebView2.Core;
using Portal.Services;

namespace Portal.Core.Ipc;

public class RawIpcMessage
{
    public string Source { get; }
    public string Content { get; }
    public ApiRequestContext Context { get; }

    public RawIpcMessage(ApiRequestContext context, string source, string content)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
        Source = source ?? throw new ArgumentNullException(nameof(source));
        Content = content ?? throw new ArgumentNullException(nameof(content));
    }

    public static RawIpcMessage? TryCreate(ApiRequestContext context, CoreWebView2WebMessageReceivedEventArgs args)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Returns null instead of throwing when the JSON or the source is empty or reading the
        // event arguments fails, including when args is null; only a null context throws.
        try
        {
            string messageJson = args.WebMessageAsJson;
            string source = args.Source;

            if (String.IsNullOrEmpty(messageJson))
            {
                return null;
            }

            if (String.IsNullOrEmpty(source))
            {
                return null;
            }

            return new RawIpcMessage(context, source, messageJson);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
