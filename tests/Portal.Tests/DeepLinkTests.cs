/*
 * DeepLink: a launch or tray link resolved against the portal's source, as AppInitializer and
 * MainWindow use it.
 */
using Portal.Core;

namespace Portal.Tests;

public class DeepLinkTests
{
    private static readonly Uri Source = new("https://portal.example.com/home/");

    [Theory]
    [InlineData("https://portal.example.com/tickets/7", true, "https://portal.example.com/tickets/7")]
    [InlineData("https://other.example.org/tickets/7", false, "https://other.example.org/tickets/7")]
    [InlineData("/portal/deeplink", true, "https://portal.example.com/portal/deeplink")]
    [InlineData("ddportal://open/tickets", true, "ddportal://open/tickets")]
    public void ResolvesLinkAgainstSource(string link, bool sameHost, string absoluteUri)
    {
        Assert.True(DeepLink.TryCreate(Source, link, out var deepLink));
        Assert.Equal(sameHost, deepLink.IsSameHost);
        Assert.Equal(absoluteUri, deepLink.AbsoluteUri.AbsoluteUri);
        Assert.False(deepLink.HasDeepLinkQuery(out _));
    }

    [Fact]
    public void PortalDeepLinkOnCommandLineGivesItsQuery()
    {
        var link = new PortalDeepLinks(Source).MyTickets;
        Assert.True(AppCommands.TryParse(out var commands, [link.AbsoluteUri]));

        Assert.True(DeepLink.TryCreate(Source, commands.DeepLink, out var deepLink));
        Assert.True(deepLink.IsSameHost);
        Assert.True(deepLink.HasDeepLinkQuery(out var query));
        Assert.Equal(PortalDeepLinks.MyTicketQuery, query);
    }

    [Fact]
    public void NoLinkOnCommandLineMakesNoDeepLink()
    {
        Assert.True(AppCommands.TryParse(out var commands, []));

        Assert.False(DeepLink.TryCreate(Source, commands.DeepLink, out _));
    }
}
