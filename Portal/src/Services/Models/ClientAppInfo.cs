/*
 * JSON shape for a client app's platform, version and timestamp, with the JSON property names set
 * explicitly.
 */
using System.Text.Json.Serialization;

namespace Portal.Services.Models;

public class ClientAppInfo {
    [JsonPropertyName("platform")]
    public string Platform { get; set; }

    [JsonPropertyName("version")]
    public string Version { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; }
}
