/*
 * The page's answer to the update check: whether a newer version of this app is out.
 */
namespace Portal.Services.Models;

public class ClientAppUpdateResponse
{
    public bool HasUpdate { get; set; }
}
