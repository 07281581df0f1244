/*
 * Cleans and transforms file names. It can URL-encode or decode only the part before the last dot
 * so the extension stays readable, and decode a Base64 MIME encoded-word name wrapped in double
 * quotes. It can also shorten a name to a length limit while keeping the extension, and replace
 * characters the platform forbids in file names. The forbidden set comes from
 * Path.GetInvalidFileNameChars, so it differs between operating systems. Null or empty input gives
 * false or comes back unchanged, and only bad arguments to the truncation helpers throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BrideMex.Common.Extensions;

namespace BrideMex.Common.Util
{
    public class FileNameUtil
    {
        public static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
        public static readonly HashSet<char> InvalidFileNameCharSet = InvalidFileNameChars.AsHashSet();

        public static bool TryUrlEncode(string fileName, [NotNullWhen(true)] out string? encodedName)
        {
            if (fileName == null || string.IsNullOrEmpty(fileName))
            {
                encodedName = null;
                return false;
            }

            int pos = fileName.LastIndexOf('.');

            // No dot (-1) or a leading dot only, as in ".gitignore" (0), leaves nothing to encode,
            // so the method returns false.
            if (pos <= 0)
            {
                encodedName = null;
                return false;
            }

            var name = fileName.Substring(0, pos);
            var extension = fileName[pos..];

            // For example, "my report.pdf" becomes "my+report.pdf", because WebUtility.UrlEncode
            // writes a space as '+'.
            encodedName = WebUtility.UrlEncode(name) + extension;
            return true;
        }

        public static bool TryUrlDecode(string input, [NotNullWhen(true)] out string? output)
        {
            output = null;

            if (input.IsNullOrEmpty())
            {
                return false;
            }

            int pos = input.LastIndexOf('.');

            if (pos <= 0)
            {
                return false;
            }

            var name = input.Substring(0, pos);
            var extension = input[pos..];

            output = WebUtility.UrlDecode(name) + extension;
            return true;
        }

        public static bool TryDecodeMime(string input, [NotNullWhen(true)] out string? output)
        {
            output = null;

            // skip the calculation if not in the format: =?...?=
            var src = input;
            if (src.IsNullOrEmpty() || src.Length < 10)
            {
                return false;
            }

            // The encoded word must be wrapped in double quotes; a bare "=?...?=" is rejected
            // here.
            if (!IsQuoted(input))
            {
                return false;
            }

            src = RemoveQuote(src);

            //=?gbk?B?xxxx?=
            var strArray = src.Split('?');
            if (!IsEncodedMime(strArray))
            {
                return false;
            }

            // An unknown charset name makes Encoding.GetEncoding throw ArgumentException. On .NET
            // this includes many legacy code pages unless an encoding provider is registered. A
            // malformed payload throws FormatException, and both cases end in false.
            try
            {
                // Get encoding for content transfer encoding name.
                Encoding encoding = Encoding.GetEncoding(strArray[1]);

                //decode
                var rawBytes = Convert.FromBase64String(strArray[3]);
                output = encoding.GetString(rawBytes);
                return true;
            }
            catch (ArgumentException)
            {
            }
            catch (FormatException)
            {
            }

            return false;
        }

        public static bool IsQuoted([NotNullWhen(true)] string? input)
        {
            // A length of two or less rules out a lone '"' and the empty pair "\"\"", so a quoted
            // value always has at least one character inside.
            if (input.IsNullOrEmpty() || input.Length <= 2)
            {
                return false;
            }

            return input.StartsWith("\"", StringComparison.Ordinal) && input.EndsWith("\"", StringComparison.Ordinal);
        }

        public static bool TryRemoveQuote(string input, out string output)
        {
            if (!IsQuoted(input))
            {
                output = string.Empty;
                return false;
            }

            // Exactly one quote is stripped from each end; inner quotes are kept.
            output = input.Substring(1, input.Length - 2);
            return true;
        }

        [return: NotNullIfNotNull("input")]
        private static string? RemoveQuote(string? input)
        {
            if (input.IsNullOrEmpty())
            {
                return input;
            }

            // Unquoted input is returned unchanged instead of failing.
            if (!TryRemoveQuote(input, out var val))
            {
                return input;
            }

            return val;
        }

        /// <summary>
        /// The '?'-split must give exactly five parts: "=", charset, encoding letter, payload and
        /// "=". A payload containing '?' therefore fails the count.
        /// </summary>
        private static bool IsEncodedMime(IReadOnlyList<string> strArray)
        {
            if (strArray.Count != 5)
            {
                return false;
            }

            var prefix = strArray[0];
            var suffix = strArray[4];

            // The text must start with exactly "=?" and end with exactly "?=".
            if (prefix != "=" || suffix != "=")
            {
                return false;
            }

            return string.Equals(strArray[2], "B", StringComparison.OrdinalIgnoreCase);

            // Could be Q encoding or whatever, not supported
        }

        [return: NotNullIfNotNull("fileName")]
        public static string? TruncateAndReplaceInvalidChars(string? fileName, int maxLength, string ellipsis = "~", char replaceChar = '_')
        {
            if (fileName == null || string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            // replaceChar is checked first so that replacing can never put a forbidden character
            // back into the result.
            if (InvalidFileNameCharSet.Contains(replaceChar))
            {
                throw new ArgumentException("The specified replace char is invalid", nameof(replaceChar));
            }

            // Truncation happens before replacement. Replacement is one character for one, so the
            // result still fits maxLength.
            var newFileName = Truncate(fileName, maxLength, ellipsis);

            // When nothing needs replacing, the truncated string is returned without building a
            // new one.
            if (!newFileName.Any(InvalidFileNameCharSet.Contains))
            {
                return newFileName;
            }

            return new string(newFileName.Select((c) => InvalidFileNameCharSet.Contains(c) ? replaceChar : c).ToArray());
        }

        [return: NotNullIfNotNull("fileName")]
        public static string? Truncate(string? fileName, int maxLength, string? ellipsis = "~")
        {
            if (ellipsis == null)
            {
                throw new ArgumentNullException(nameof(ellipsis));
            }

            if (fileName == null || string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            // maxLength is only checked for non-empty names, so null or empty input never throws
            // for a small maxLength.
            if (maxLength < 10)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), "The maximum length for file name is at least 10 chars");
            }

            if (fileName.Length <= maxLength)
            {
                return fileName;
            }

            if (ellipsis.Length >= maxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), "The ellipsis length must be smaller than maxLength");
            }

            // The split is at the last dot, and the extension keeps its dot. For ".bashrc", the
            // name is empty and the whole string counts as the extension.
            int index = fileName.LastIndexOf('.');
            var memory = fileName.AsMemory();
            var (name, extension) = index == -1
                ? (memory, ReadOnlyMemory<char>.Empty)
                : (memory[0..index], memory[index..]);

            if (extension.Length >= maxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), "The file extension length must be smaller than maxLength");
            }

            // Minimum length must be:
            // 1 + ellipsis + ext
            // a.~.ext
            const int minimumPossibleFileNameLength = 1;
            // With "~" and ".pdf", the minimum is 1 + 1 + 4 = 6. That is already below the 10
            // enforced above, so this check matters for long ellipses or extensions.
            var minimumRequiredLength = minimumPossibleFileNameLength + ellipsis.Length + extension.Length;
            if (maxLength < minimumRequiredLength)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), $"The specified {nameof(maxLength)}({maxLength}) is smaller than the required minimum value {minimumRequiredLength}");
            }

            // Worked example: "quarterly-financial-report.pdf" has 30 characters. With maxLength
            // 20, "~" and ".pdf", 20 - 1 - 4 = 15 characters are kept, giving
            // "quarterly-finan~.pdf" of length 20. The slice stays in range because reaching this
            // line means the name is longer than maxLength minus the extension.
            var newFileNameLength = maxLength - ellipsis.Length - extension.Length;
            name = name[0..newFileNameLength];
            return $"{name}{ellipsis}{extension}";
        }

        public static bool TryExtractExtension(ReadOnlyMemory<char> fileName, out ReadOnlyMemory<char> extension)
        {
            extension = ReadOnlyMemory<char>.Empty;
            // Empty or whitespace-only input has no extension to find.
            if (fileName.Span.IsWhiteSpace())
            {
                return false;
            }

            int index = fileName.Span.LastIndexOf('.');
            // Rejects no dot, a leading dot only (index 0), and a dot as the last character.
            if (index <= 0 || (index + 1) >= fileName.Length)
            {
                return false;
            }

            extension = fileName[(index + 1)..].Trim();
            // The extension excludes the dot and is trimmed. For example, "photo.jpeg" gives
            // "jpeg" and true, while "data.backup" returns false but still leaves "backup" in
            // extension.
            return extension.Length <= 4;
        }

        public static bool IsValid(char c)
        {
            return !InvalidFileNameCharSet.Contains(c);
        }
    }
}
