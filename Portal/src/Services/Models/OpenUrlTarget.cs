/*
 * String forms of URL targets, separate from the Portal.Core OpenUrlTarget enum.
 */
namespace Portal.Services.Models;

/// <summary>
/// Targets to open a url
/// </summary>
public static class OpenUrlTarget
{
    public const string NewTab = "new-tab";
    public const string NewWindow = "new-window";
    public const string Browser = "browser";
}
