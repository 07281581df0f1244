/*
 * Wrapper holding a JSON "value" array of file contents, filled by the log and screenshot helpers.
 */
using System.Text.Json.Serialization;

namespace Portal.Services.Models.Utilities;

public class FileContentResponse
{
    [JsonPropertyName("value")]
    public FileContentData[]? Value { get; set; }
}
