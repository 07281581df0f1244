/*
 * The error part of a failed answer: a code and message, the stack trace when an exception caused
 * it, the failures per field or cause, and extra data by key.
 */
namespace Portal.Core.Ipc;

public class ProcessErrors
{
    public string? ErrorCode { get; set; }

    public string? Message { get; set; }

    public string? StackTrace { get; set; }

    public ProcessError[]? Errors { get; set; }

    public IDictionary<string, string>? Meta { get; set; }
}
