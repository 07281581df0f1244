/*
 * Produces random tokens from one shared cryptographic RandomNumberGenerator. Random fills a byte
 * array of the requested size. The other methods turn those bytes into URL-safe Base64, hex, digit
 * or alphanumeric text, and return an empty string for a length of zero or less.
 */
using System.Security.Cryptography;
using BrideMex.Common.Extensions;

namespace BrideMex.Common.Util
{
    public static class CryptoRandom
    {
        private static readonly RandomNumberGenerator RandomSource = RandomNumberGenerator.Create();

        public static string RandomBase64UrlEncode(int byteLength)
        {
            if (byteLength <= 0)
            {
                return string.Empty;
            }

            // Output is about four characters for every three bytes, without padding; for example,
            // 16 bytes give 22 characters.
            return Base64UrlEncoder.Encode(Random(byteLength));
        }

        public static string RandomHex(int byteLength)
        {
            if (byteLength <= 0)
            {
                return string.Empty;
            }

            return Random(byteLength).ToHexString();
        }

        public static string RandomNumStr(int length)
        {
            if (length <= 0)
            {
                return string.Empty;
            }

            // The byte count equals the requested length, so the result's size is decided by the
            // ToNumStr extension.
            return Random(length).ToNumStr();
        }

        public static string RandomAlphaNumLowerCaseStr(int length)
        {
            if (length <= 0)
            {
                return string.Empty;
            }

            return Random(length).ToAlphaNumLowerCase();
        }

        public static string RandomAlphaNumStr(int length)
        {
            if (length <= 0)
            {
                return string.Empty;
            }

            return Random(length).ToAlphaNum();
        }

        /// <summary>
        /// Unlike the string helpers, there is no guard here: zero gives an empty array, and a
        /// negative count throws OverflowException when the array is allocated.
        /// </summary>
        public static byte[] Random(int bytes)
        {
            var tokenBuffer = new byte[bytes];
            RandomSource.GetBytes(tokenBuffer);
            return tokenBuffer;
        }
    }
}
