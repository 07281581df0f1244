/*
 * Where a URL opens: the external browser, a tab or a separate window.
 */
namespace Portal.Core;

public enum OpenUrlTarget
{
    Browser,
    Tab,
    Window
}
