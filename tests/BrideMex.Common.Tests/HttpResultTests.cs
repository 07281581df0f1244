/*
 * Tests of HttpResult: success, failure, Map/MapError and the API status code.
 */
using System.Net;
using BrideMex.Common.Http;

namespace BrideMex.Common.Tests;

public class HttpResultTests
{
    private sealed record Error(string Text);

    [Fact]
    public void Success_GivesTheValue()
    {
        HttpResult<string, Error> result = HttpResult<string, Error>.Ok("v");

        Assert.True(result.IsSuccess(out var value, out var error));
        Assert.Equal("v", value);
        Assert.Null(error);
        Assert.False(result.IsFailed());
        Assert.Equal(HttpStatusCode.OK, result.StatusCode);
    }

    [Fact]
    public void Failure_GivesTheErrorAndRewrapsIt()
    {
        var error = new Error("missing");
        HttpResult<string, Error> result = HttpResult<string, Error>.NotFound(error);

        Assert.True(result.IsFailed(out var value, out var got));
        Assert.Null(value);
        Assert.Same(error, got);
        Assert.False(result.IsSuccess<Uri>(out _, out var failed));
        Assert.Equal(HttpStatusCode.NotFound, failed.StatusCode);
        Assert.Same(error, failed.Error);
        HttpFailedResult<Error> plain = (HttpFailedResult<string, Error>)result;
        Assert.Same(error, plain.Error);
    }

    [Fact]
    public void Map_TransformsOnlyTheSideThatIsPresent()
    {
        var created = new HttpSuccessResult<string, Error>(HttpStatusCode.Created, "42");
        var mapped = created.Map(s => new Uri("http://h/" + s)).Map(u => u.AbsolutePath, e => (object)e);
        Assert.True(mapped.IsSuccess(out string? value));
        Assert.Equal("/42", value);
        Assert.Equal(HttpStatusCode.Created, mapped.StatusCode);

        var failed = HttpResult<string, Error>.Failed(HttpStatusCode.Conflict, new Error("x"));
        var mappedFailure = failed.Map<object>(_ => throw new InvalidOperationException()).MapError(e => e.Text + "!");
        Assert.True(mappedFailure.IsFailed(out string? text));
        Assert.Equal("x!", text);
        Assert.Equal(HttpStatusCode.Conflict, mappedFailure.StatusCode);
        Assert.True(created.MapError<string>(_ => throw new InvalidOperationException()).IsSuccess());
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, false, HttpStatusCode.InternalServerError)]
    [InlineData(HttpStatusCode.Unauthorized, true, HttpStatusCode.Unauthorized)]
    [InlineData(HttpStatusCode.NotFound, false, HttpStatusCode.NotFound)]
    public void GetApiStatusCode_HidesOnlyUnintendedUnauthorized(HttpStatusCode status, bool intentional, HttpStatusCode expected)
    {
        var result = HttpResult<Error>.Failed(status, new Error("e"));
        if (intentional) result.StatusCodeIsIntentional();

        Assert.Equal(expected, result.GetApiStatusCode());
    }

    public static TheoryData<Type, Action> BadArguments => new()
    {
        { typeof(ArgumentOutOfRangeException), () => HttpResult<Error>.Failed(HttpStatusCode.OK, new Error("e")) },
        { typeof(ArgumentOutOfRangeException), () => HttpResult<string, Error>.Failed(HttpStatusCode.NoContent, null!) },
        { typeof(ArgumentOutOfRangeException), () => new HttpSuccessResult<Error>(HttpStatusCode.NotFound) },
        { typeof(ArgumentOutOfRangeException), () => new HttpSuccessResult<string, Error>(HttpStatusCode.Found, "v") },
        { typeof(ArgumentNullException), () => HttpResult<string, Error>.Ok(null!) },
        { typeof(ArgumentNullException), () => HttpResult<Error>.BadRequest(null!) },
        { typeof(ArgumentNullException), () => HttpResult<string, Error>.Ok("v").Map<string>(_ => null!) },
        { typeof(ArgumentNullException), () => HttpResult<Error>.Forbidden(new Error("e")).MapError<Error>(null!) },
    };

    [Theory]
    [MemberData(nameof(BadArguments))]
    public void InvalidResults_Throw(Type exception, Action call)
    {
        Assert.Throws(exception, call);
    }
}
