using System.Collections.Frozen;

namespace BrideMex.Common.Extensions;

public static class CharExtension
{
    private static readonly FrozenSet<char> SpecialChar = new HashSet<char>
    {
        '~', '`', '@', ' ', '#', '$', '%', '^', '&', '*', '(', ')', '-', '_', '+', '=',
        '[', '{', ']', '}', '\\', '|', ';', ':', '\'', '"', ',', '<', '.', '>', '/', '?', '\t', '\n', '\r'
    }.ToFrozenSet();
    public static bool IsSpecialChar(this char c)
    {
        return SpecialChar.Contains(c);
    }
}
