/*
 * Light or dark UI theme; Light is the default value, 0.
 */
namespace Portal.Core.Branding;

public enum UiTheme
{
    Light,
    Dark
}
