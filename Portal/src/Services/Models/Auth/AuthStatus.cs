/*
 * String constants for sign-in: the common Microsoft identity authority, error codes sent with
 * failed lookups, and the sources a SID can come from. UserResult reports TimedOut when its wait
 * expires and AdUserNotFound when every lookup failed.
 */
namespace Portal.Services.Models.Auth;

public static class MicrosoftOpenId
{
    /// <summary>
    /// The purpose of Microsoft common authority is to issue token to any user
    /// </summary>
    public const string Authority = "https://login.microsoftonline.com/common";
}

public static class ErrorCodes
{
    public const string Unknown = "unknown_error";
    public const string General = "general_error";
    public const string SidNotFound = "sid_not_found";
    public const string AdUserNotFound = "ad_user_not_found";
    public const string TimedOut = "timed_out";
    public const string AzureAdUnauthorized = "azure_ad_unauthorized";
}

public static class SidSource
{
    public const string Registry = "registry";
    public const string CustomAttribute = "custom_attribute";
    public const string System = "system";
    public const string AzureAd = "azure_ad";
}
