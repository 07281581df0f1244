/*
 * Registers endpoint handlers in a dictionary keyed by path, each overload wrapping a typed
 * handler into the untyped ServiceApi form. The typed-request overloads unwrap the incoming
 * request into a HostApiRequest<TReq>. Every overload turns the handler's result into a
 * Task<object?>, which is null when the handler returns no result. Each overload returns the same
 * dictionary, so registrations can be chained.
 */
using Portal.Core.Ipc;
using System.Collections.Generic;

namespace Portal.Services.Utils;

public static class ServiceRepoHelper 
{
    public static Dictionary<string, ServiceApi> AddEndpoint<TReq, TRes>(this Dictionary<string, ServiceApi> collection, string path, Func<HostApiRequest<TReq>, Task<TRes>> taskCreator)
        where TReq : class where TRes : class
    {
        // Indexer assignment: registering the same path a second time replaces the earlier
        // endpoint instead of throwing.
        collection[path] = new ServiceApi(typeof(TReq), typeof(TRes),
            req => {
                if(req == null) {
                    throw new ArgumentNullException(nameof(req));
                }

                // The request must be a HostApiRequest<object> whose Content is a TReq. For
                // example, Content holding a string, passed to a handler expecting OpenUrlRequest,
                // throws ArgumentException; null Content fails this check too.
                if(req is not HostApiRequest<object> reqObject || reqObject.Content is not TReq reqContent) {
                    throw new ArgumentException("Invalid data type specified", nameof(req));
                }

                var newReq = new HostApiRequest<TReq>(reqObject.Context, reqContent);
                // The continuation runs once the handler task ends, and its result is returned as
                // object so that one caller can serve every endpoint the same way.
                return taskCreator(newReq).ContinueWith(
                    t => {
                        EnsureSuccess(t);
                        return (object?)t.Result;
                    });
            });
        return collection;
    }

    public static Dictionary<string, ServiceApi> AddEndpoint<TReq>(this Dictionary<string, ServiceApi> collection, string path, Func<HostApiRequest<TReq>, Task> taskCreator)
        where TReq : class
    {
        collection[path] = new ServiceApi(typeof(TReq), null,
            req => {
                if(req == null) {
                    throw new ArgumentNullException(nameof(req));
                }

                if(req is not HostApiRequest<object> reqObject || reqObject.Content is not TReq reqContent) {
                    throw new ArgumentException("Invalid data type specified", nameof(req));
                }

                var newReq = new HostApiRequest<TReq>(reqObject.Context, reqContent);
                return taskCreator(newReq).ContinueWith(
                    t => {
                        EnsureSuccess(t);
                        return (object?)null;
                    });
            });
        return collection;
    }

    public static Dictionary<string, ServiceApi> AddEndpoint<TRes>(this Dictionary<string, ServiceApi> collection, string path, Func<HostApiRequest, Task<TRes>> taskCreator)
        where TRes : class
    {
        collection[path] = new ServiceApi(null, typeof(TRes),
            req => {
                return taskCreator(req).ContinueWith(
                    t => {
                        EnsureSuccess(t);
                        return (object?)t.Result;
                    });
            });
        return collection;
    }

    public static Dictionary<string, ServiceApi> AddEndpoint(this Dictionary<string, ServiceApi> collection, string path, Func<HostApiRequest, Task> taskCreator)
    {
        collection[path] = new ServiceApi(null, null,
            req => {
                return taskCreator(req).ContinueWith(
                    t => {
                        EnsureSuccess(t);
                        return (object?)null;
                    });
            });
        return collection;
    }

    /// <summary>
    /// Rethrows the first inner exception of a faulted task instead of the wrapping
    /// AggregateException. Because it is thrown inside the continuation, it faults the task
    /// returned to the caller.
    /// </summary>
    private static void EnsureSuccess(Task t)
    {
        if (t.IsFaulted)
        {
            throw (t.Exception?.InnerException ?? t.Exception ?? new Exception("Failed to process request"));
        }
    }
}
