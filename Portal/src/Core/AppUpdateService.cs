/*
 * Checks for a newer version of this app by asking the main tab's page, which knows the releases:
 * it is sent this app's platform, version and the time, and answers whether there is an update.
 * Null means the page did not answer.
 */
using Microsoft.Extensions.Options;
using Portal.Services;
using Portal.Services.Models;
using Portal.Services.Models.System;

namespace Portal.Core;

public class AppUpdateService(ServiceRepo serviceRepo, IOptions<AppConfiguration> options)
{
    public async Task<ClientAppUpdateResponse?> CheckForUpdate()
    {
        var info = new ClientAppInfo
        {
            Platform = options.Value.TechMode ? PortalPlatform.Tech : PortalPlatform.Client,
            Version = Program.Version.ToString(),
            Timestamp = DateTime.UtcNow
        };

        var response = await serviceRepo.CheckForUpdateAsync(info);
        return response.IsSuccessfulStatusCode() ? response.Response : null;
    }
}
