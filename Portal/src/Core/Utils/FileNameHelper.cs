/*
 * Makes a name usable as a file name by removing the characters that file names forbid.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BrideMex.Common.Util;

namespace Portal.Core.Utils;

public static class FileNameHelper
{
    [return: NotNullIfNotNull(nameof(name))]
    public static string? CleanFileName(string? name)
    {
        if (name is null)
            return null;

        return new string(name.Where(FileNameUtil.IsValid).ToArray());
    }
}
