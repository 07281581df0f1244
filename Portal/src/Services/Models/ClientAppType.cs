/*
 * String identifiers for the kinds of client app: client portal, tech portal and login page.
 */
namespace Portal.Services.Models;

/// <summary>
/// ClientApp types
/// </summary>
public static class ClientAppType
{
    public const string ClientPortal = "client-portal";
    public const string TechPortal = "tech-portal";
    public const string LoginPage = "auth-page";
}
