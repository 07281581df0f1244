/*
 * A single failure inside ProcessErrors, such as one invalid field of a request.
 */
namespace Portal.Core.Ipc;

public class ProcessError
{
    public string? ErrorCode { get; set; }

    public string? FieldName { get; set; }

    public string? Message { get; set; }
}
