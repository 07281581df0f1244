/*
 * The tech portal's deep links (its deep link path is /admin/v2/deeplink), as PortalDeepLinks
 * holds the client portal's.
 */
namespace Portal.Core;

public class TechDeepLinks
{
    public const string AppsQuery = "name=apps_tech_portal";

    public Uri Apps { get; }

    public TechDeepLinks(Uri source)
    {
        var basePath = source.GetLeftPart(UriPartial.Authority);
        Apps = new Uri(basePath + "/admin/v2/deeplink?" + AppsQuery);
    }
}
