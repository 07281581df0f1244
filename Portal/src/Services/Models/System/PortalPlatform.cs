/*
 * Runtime platform names; the strings equal ClientAppType.ClientPortal and
 * ClientAppType.TechPortal.
 */
namespace Portal.Services.Models.System;

/// <summary>
/// Portal runtime platform
/// </summary>
public static class PortalPlatform
{
    public const string Client = "client-portal";
    public const string Tech = "tech-portal";
}
