/*
 * The user info answer: the signed-in Windows user (UPN, name, SIDs, authentication) and this app's
 * mode, auto start, homepage and launch time.
 */
namespace Portal.Services.Models.Auth;

public class GetUserInfoResponse
{
    public string? Upn { get; set; }

    public string? Name { get; set; }

    public bool IsAuthenticated { get; set; }

    public string? AuthenticationType { get; set; }

    public UserSecurityIdentifier? User { get; set; }

    public bool IsTechUser { get; set; }

    public bool IsAutoStart { get; set; }

    public string? Homepage { get; set; }

    public DateTime AppLaunchTime { get; set; }
}

public class UserSecurityIdentifier
{
    public string? UserSid { get; set; }

    public string? AccountDomainSid { get; set; }
}
