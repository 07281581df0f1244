/*
 * String checks and byte-to-text conversions. Each byte becomes one character of the target
 * alphabet (two hex digits for ToHexString), so the text length follows the byte count.
 */
using System.Diagnostics.CodeAnalysis;

namespace BrideMex.Common.Extensions;

public static class StringExtension
{
    private const string Digits = "0123456789";
    private const string AlphaNumLowerCase = "0123456789abcdefghijklmnopqrstuvwxyz";
    private const string AlphaNum = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? value) => string.IsNullOrEmpty(value);

    public static string ToHexString(this byte[] bytes) => Convert.ToHexStringLower(bytes);

    public static string ToNumStr(this byte[] bytes) => ToAlphabet(bytes, Digits);

    public static string ToAlphaNum(this byte[] bytes) => ToAlphabet(bytes, AlphaNum);

    public static string ToAlphaNumLowerCase(this byte[] bytes) => ToAlphabet(bytes, AlphaNumLowerCase);

    private static string ToAlphabet(byte[] bytes, string alphabet)
    {
        return string.Create(bytes.Length, (bytes, alphabet), static (chars, state) =>
        {
            for (var i = 0; i < chars.Length; i++)
            {
                chars[i] = state.alphabet[state.bytes[i] % state.alphabet.Length];
            }
        });
    }
}
