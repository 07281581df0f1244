/*
 * Body of the open URL request: an absolute URL and one of the OpenUrlTarget strings.
 */
namespace Portal.Services.Models;

public class OpenUrlRequest
{
    public string? Url { get; set; }

    public string? Target { get; set; }
}
