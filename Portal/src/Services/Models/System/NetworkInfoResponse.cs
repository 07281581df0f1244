/*
 * JSON shape for a host name and its address list; either may be absent and then deserializes to
 * null.
 */
using System.Text.Json.Serialization;

namespace Portal.Services.Models.System;

public class NetworkInfoResponse {
    [JsonPropertyName("hostname")]
    public string? Hostname { get; set; }
    [JsonPropertyName("addressList")]
    public string[]? AddressList { get; set; }
}
