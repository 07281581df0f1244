/*
 * The running portal's branding for the services that take it by injection: the branding data of
 * the configuration and the UI theme it asks for.
 */
using Microsoft.Extensions.Options;

namespace Portal.Core.Branding;

public class BrandingService
{
    private readonly IOptions<AppConfiguration> _options;

    public BrandingService(IOptions<AppConfiguration> options)
    {
        _options = options;
    }

    public PortalBrandingData Branding => _options.Value.Branding;

    public UiTheme Theme => BrandingHelper.GetTheme(Branding);
}
