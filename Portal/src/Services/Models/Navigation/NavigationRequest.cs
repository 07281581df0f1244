/*
 * Sent to the main tab's page to navigate within the web app: the deep link's query.
 */
namespace Portal.Services.Models.Navigation;

public class NavigationRequest
{
    public string? Query { get; set; }
}
