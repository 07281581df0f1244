/*
 * The directory user answer: the user found (Value) or the Error that stopped the lookup, and the
 * lookups that failed on the way.
 */
namespace Portal.Services.Models.Auth;

public class GetSidInfoResponse
{
    public SidInfo? Value { get; set; }

    public GetSidError? Error { get; set; }

    public ResolveSidError[]? Failed { get; set; }
}

public class SidInfo
{
    public string? Sid { get; set; }

    public string? Email { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Title { get; set; }

    public string? Phone { get; set; }
}

public class GetSidError
{
    public string? ErrorCode { get; set; }

    public string? Message { get; set; }
}

public class ResolveSidError
{
    public string? Method { get; set; }

    public string? Message { get; set; }
}
