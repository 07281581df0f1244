/*
 * Holds a process error status read from the JSON "responseStatus" property.
 */
using System.Text.Json.Serialization;

namespace Portal.Core.Ipc;

public class ProcessErrorResponse
{
    [JsonPropertyName("responseStatus")]
    public ProcessErrors ResponseStatus { get; set; }
}
