/*
 * Holds JavaScript that runs inside a web page to find its favicon address.
 */
using System;
using System.Linq;

namespace Portal.Core.Utils;

public static class ScriptHelper
{
    /// <summary>
    /// The script returns null when the page has no link elements, and an empty string when no link
    /// has rel "icon" or "shortcut icon". Otherwise each matching link overwrites the result, so
    /// the last one in document order wins. An href that the URL constructor rejects is retried as
    /// origin plus slash plus href, and skipped if that also fails.
    /// </summary>
    public const string GetFaviconUri =
        """

        (() => {
          // Let the UI use a fallback favicon
          let faviconURI = '';
          let links = document.getElementsByTagName('link');
          if(links.length < 1) return null;
          // Test each link for a favicon
          Array.from(links).map((element) => {
            let rel = element.rel;
            // Favicon is declared, try to get the href
            if (rel && (rel == 'shortcut icon' || rel == 'icon')) {
              if (!element.href) {
                return;
              }
              // href to icon found, check it's full URI
              try {
                let urlParser = new URL(element.href);
                faviconURI = urlParser.href;
              } catch (e) {
                // Try prepending origin
                let origin = window.location.origin;
                let faviconLocation = `${origin}/${element.href}`;
                try {
                  urlParser = new URL(faviconLocation);
                  faviconURI = urlParser.href;
                } catch (e2) {
                  return;
                }
              }
            }
          });
          return faviconURI;
        })();
        """;
}
