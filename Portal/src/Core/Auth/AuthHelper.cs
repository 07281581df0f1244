/*
 * Finds the signed-in user in the directory for the directory user request. Two lookups race on
 * their own threads, the current principal and a search of the domain by the user's SID; each
 * reports to a UserResult, which answers with the first valid user or with why none was found.
 */
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using Portal.Core.Auth.Models;
using Portal.Core.Auth.Utils;
using Portal.Services.Models.Auth;

namespace Portal.Core.Auth;

public class AuthHelper
{
    private static readonly (string Method, Func<SidInfo> Find)[] Lookups =
    [
        (nameof(FindCurrentPrincipal), FindCurrentPrincipal),
        (nameof(FindInDomain), FindInDomain)
    ];

    public Task<GetSidInfoResponse> GetSidInfoAsync()
    {
        var result = new UserResult(Lookups.Length);

        foreach (var (method, find) in Lookups)
        {
            result.StartThread(new Thread(() => Lookup(result, method, find)));
        }

        return result.GetResponseAsync();
    }

    private static void Lookup(UserResult result, string method, Func<SidInfo> find)
    {
        try
        {
            var user = find();
            if (user.IsValid())
            {
                result.SetUser(method, user, null!);
            }
            else
            {
                result.SetUser(method, null!, "The user has no SID or email");
            }
        }
        catch (Exception e)
        {
            result.SetUser(method, null!, e.Message);
        }
    }

    private static SidInfo FindCurrentPrincipal()
    {
        using var user = UserPrincipal.Current;
        return user.ToUser();
    }

    private static SidInfo FindInDomain()
    {
        var sid = WindowsIdentity.GetCurrent().User?.Value;
        using var context = new PrincipalContext(ContextType.Domain);
        using var user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid);
        return user.ToUser();
    }
}
