/*
 * Keeps one MsalClientApplication per client ID in a thread-safe map, creating it on first request
 * and initializing its token cache before handing it out.
 */
using Microsoft.Extensions.Options;
using Portal.Core;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Portal.Services;

public class MsalClientApplications
{
    private readonly IOptions<AppConfiguration> _options;
    private readonly ConcurrentDictionary<string, MsalClientApplication> _applications;

    public MsalClientApplications(IOptions<AppConfiguration> options)
    {
        _options = options;
        _applications = new ConcurrentDictionary<string, MsalClientApplication>();
    }

    public async Task<MsalClientApplication> GetOrAddAsync(string clientId)
    {
        if (string.IsNullOrEmpty(clientId))
            throw new ArgumentNullException(nameof(clientId));

        // Under contention GetOrAdd may run the factory more than once, but only one instance is
        // stored and returned; TryInitialize then returns early on repeat calls.
        var application = _applications.GetOrAdd(clientId, key => new MsalClientApplication(key, _options.Value));
        await application.TryInitialize();
        return application;
    }
}
