/*
 * One file handed to the page: its name, MIME type and content in base64.
 */
namespace Portal.Services.Models.Utilities;

public class FileContentData
{
    public string? Name { get; set; }

    public string? ContentType { get; set; }

    public string? Content { get; set; }
}
