/*
 * Wraps an MSAL public client application for one client ID and attaches a file-backed user token
 * cache to it. The constructor builds the client against the Microsoft OpenId authority and picks
 * the cache folder from the configuration's TechMode flag. TryInitialize must run before tokens
 * are persisted; it creates the cache helper once and registers the client's token cache with it.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Portal.Core;
using Portal.Services.Models.Auth;
using static Portal.Core.AppFileSystem;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Portal.Services;

public class MsalClientApplication
{
    private readonly StorageCreationProperties _properties;
    /// <summary>
    /// Admits one initializer at a time, and a caller gives up with an exception after waiting two
    /// seconds.
    /// </summary>
    private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
    private MsalCacheHelper? _msalCache;

    public string ClientId { get; }

    public IPublicClientApplication Value { get; }

    public MsalClientApplication(string clientId, AppConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (string.IsNullOrEmpty(clientId))
            throw new ArgumentNullException(nameof(clientId));

        ClientId = clientId;

        //create core authentication object 
        Value = PublicClientApplicationBuilder.Create(clientId)
            .WithAuthority(MicrosoftOpenId.Authority, true)
            .WithDefaultRedirectUri()
            .Build();

        // save cache in protected (by DPAPI) file
        _properties = configuration.TechMode ?
            new StorageCreationPropertiesBuilder(FileNames.MsalCache, TechPortalDirectories.LocalData).Build() :
            new StorageCreationPropertiesBuilder(FileNames.MsalCache, ClientPortalDirectories.LocalData).Build();
    }

    public async Task TryInitialize()
    {
        // Fast path without taking the lock once the cache has been created.
        if (_msalCache is not null)
            return;

        if (!await _lock.WaitAsync(TimeSpan.FromSeconds(2)))
            throw new InvalidOperationException("Unable retrieve lock to initialize MSAL client.");

        try
        {
            // Checked again under the lock because another caller may have finished initialization
            // while this one waited.
            if (_msalCache is not null)
                return;

            (_msalCache = await MsalCacheHelper.CreateAsync(_properties)).RegisterCache(Value.UserTokenCache);
        }
        finally
        {
            // Released in finally so a failed cache creation still lets later callers retry.
            _lock.Release();
        }
    }
}
