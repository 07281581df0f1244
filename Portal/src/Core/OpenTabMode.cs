/*
 * Chooses how a newly opened tab is shown. The values are set explicitly, so stored or passed
 * numbers keep their meaning if members are reordered.
 */
namespace Portal.Core;

public enum OpenTabMode
{
    /// <summary>
    /// Add the tab to the foreground.
    /// </summary>
    ForegroundTab = 0,

    /// <summary>
    /// Open the tab in the background and continue to work in the foreground tab.
    /// This makes a sound if the background tab loads.
    /// </summary>
    BackgroundTab = 1,

    /// <summary>
    /// This option adds a tab in the background but will not notify the user with a sound.
    /// </summary>
    BackGroundRestore = 2
}
