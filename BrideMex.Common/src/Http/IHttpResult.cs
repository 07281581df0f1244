/*
 * The members that every HttpResult has in common, for callers that only need to read a result.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace BrideMex.Common.Http
{
    public interface IHttpResult<TError> where TError : class
    {
        HttpStatusCode StatusCode { get; }

        bool IsStatusCodeIntentional { get; set; }

        bool IsSuccessStatusCode { get; }

        HttpStatusCode GetApiStatusCode();

        bool IsSuccess();

        bool IsSuccess([NotNullWhen(false)] out TError? status);

        bool IsFailed();

        bool IsFailed([NotNullWhen(true)] out TError? status);
    }

    public interface IHttpResult<TValue, TError> : IHttpResult<TError> where TValue : class where TError : class
    {
        bool IsSuccess([NotNullWhen(true)] out TValue? result);

        bool IsSuccess([NotNullWhen(true)] out TValue? result, [NotNullWhen(false)] out TError? error);

        bool IsFailed([NotNullWhen(false)] out TValue? result, [NotNullWhen(true)] out TError? error);
    }
}
