/*
 * The app's own icons: the icon a tab shows until its page gives a favicon.
 */
using System.IO;

namespace Portal.Core.Branding;

public class AppIcons
{
    public AppIcons(string tabIconFile)
    {
        Tab = new Uri(Path.GetFullPath(tabIconFile));
    }

    public Uri Tab { get; }
}
