/*
 * The acquire token request: the app registration's client id, the scopes to ask for and an
 * optional login hint; and the answer sent back once the sign-in is done.
 */
namespace Portal.Services.Models.Auth;

public class AcquireToken
{
    public string? ClientId { get; set; }

    public string[]? Scopes { get; set; }

    public string? LoginHint { get; set; }

    public string[] GetScopes() => Scopes ?? [];
}

public record AcquireTokenResponse(string IdToken, bool AuthenticationCurrentUser);
