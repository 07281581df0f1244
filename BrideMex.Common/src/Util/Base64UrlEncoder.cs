/*
 * Converts between bytes and URL-safe Base64 text. Encoding runs standard Base64, and Cipher then
 * swaps '+' and '/' for '-' and '_' and strips trailing '=' padding. Decoding reverses the swap,
 * restores the padding from the length, and hands the result to Convert.FromBase64String. Both
 * directions build their strings with the per-thread StringBuilderCache.
 */
using System;

namespace BrideMex.Common.Util
{
    public static class Base64UrlEncoder
    {
        private const char Base64PadCharacter = '=';
        private const string DoubleBase64PadCharacter = "==";
        private const char Base64Character62 = '+';
        private const char Base64Character63 = '/';
        private const char Base64UrlCharacter62 = '-';
        private const char Base64UrlCharacter63 = '_';

        public static string Encode(byte[] inArray, int offset, int length)
        {
            if (inArray == null)
            {
                throw new ArgumentNullException(nameof(inArray));
            }

            // Convert.ToBase64String checks offset and length against the array and throws
            // ArgumentOutOfRangeException if they fall outside it.
            return Cipher(Convert.ToBase64String(inArray, offset, length));
        }

        public static string Encode(byte[] inArray)
        {
            if (inArray == null)
            {
                throw new ArgumentNullException(nameof(inArray));
            }

            return Cipher(Convert.ToBase64String(inArray, 0, inArray.Length));
        }

        public static string Cipher(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var builder = StringBuilderCache.Allocate();
            // Padding is dropped before mapping; for example, the single byte 0xFF encodes as
            // "/w==" and leaves here as "_w".
            var span = value.AsSpan().TrimEnd(Base64PadCharacter);
            foreach (var character in span)
            {
                builder.Append(character switch
                {
                    Base64Character62 => Base64UrlCharacter62,
                    Base64Character63 => Base64UrlCharacter63,
                    _ => character
                });
            }

            // Returning the builder to the cache lets the next Cipher or Decipher call on this
            // thread reuse it.
            return StringBuilderCache.ReturnAndFree(builder);
        }

        public static byte[] DecodeBytes(string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }

            // An empty input deciphers to an empty string, which decodes to an empty array.
            return Convert.FromBase64String(Decipher(str));
        }

        private static string Decipher(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            var builder = StringBuilderCache.Allocate();
            foreach (var character in str)
            {
                builder.Append(character switch
                {
                    Base64UrlCharacter62 => Base64Character62,
                    Base64UrlCharacter63 => Base64Character63,
                    _ => character
                });
            }

            // Base64 text without padding has a length whose remainder mod 4 is 0, 2 or 3. For
            // example, "_w" has length 2, gains "==", and becomes "/w==". A remainder of 1 cannot
            // come from any byte count, so it is rejected.
            var i = builder.Length % 4;
            return i switch
            {
                2 => StringBuilderCache.ReturnAndFree(builder.Append(DoubleBase64PadCharacter)),
                3 => StringBuilderCache.ReturnAndFree(builder.Append(Base64PadCharacter)),
                0 => StringBuilderCache.ReturnAndFree(builder),
                _ => throw new FormatException("Given string is not valid Base64 string")
            };
        }
    }
}
