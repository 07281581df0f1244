/*
 * Wraps a request's origin context and, in the generic form, its typed payload, rejecting a null
 * for either with ArgumentNullException at construction.
 */
using System;

namespace Portal.Services;

public class HostApiRequest(ApiRequestContext context)
{
    public ApiRequestContext Context { get; } = context ?? throw new ArgumentNullException(nameof(context));
}

public class HostApiRequest<T>(ApiRequestContext context, T req) : HostApiRequest(context)
    where T : class
{
    public T Content { get; set; } = req ?? throw new ArgumentNullException(nameof(req));
}
