/*
 * A link into the portal (from the command line, another instance or the tray menu), resolved
 * against the page source: whether it is on the source's host, and the query of the
 * "/portal/deeplink?..." form that PortalDeepLinks builds, which the page can route itself.
 */
using System.Diagnostics.CodeAnalysis;

namespace Portal.Core;

public class DeepLink
{
    private const string DeepLinkPath = "/portal/deeplink";

    private DeepLink(Uri absoluteUri, bool isSameHost)
    {
        AbsoluteUri = absoluteUri;
        IsSameHost = isSameHost;
    }

    public Uri AbsoluteUri { get; }
    public bool IsSameHost { get; }

    public static bool TryCreate(Uri source, string? link, [NotNullWhen(true)] out DeepLink? deepLink)
    {
        if (string.IsNullOrEmpty(link) || !Uri.TryCreate(source, link, out var absoluteUri))
        {
            deepLink = null;
            return false;
        }

        deepLink = new DeepLink(absoluteUri, source.IsSameHost(absoluteUri));
        return true;
    }

    public bool HasDeepLinkQuery([NotNullWhen(true)] out string? query)
    {
        if (string.Equals(AbsoluteUri.AbsolutePath, DeepLinkPath, StringComparison.OrdinalIgnoreCase)
            && AbsoluteUri.Query.Length > 1)
        {
            query = AbsoluteUri.Query[1..];
            return true;
        }

        query = null;
        return false;
    }
}
