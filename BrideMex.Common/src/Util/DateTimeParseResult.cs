/*
 * Which value DateTimeStringParser.TryParseDateTime filled, if any.
 */
namespace BrideMex.Common.Util
{
    public enum DateTimeParseResult
    {
        Failed,
        DateTime,
        DateTimeOffset
    }
}
