/*
 * Offers lightweight e-mail address checks on spans. An address is trimmed and split at its first
 * '@', and both the local part and the domain must be nonempty, with no leading, trailing or
 * doubled dot and none of the listed forbidden characters. ExtractEmailDomain applies the same
 * checks, first rejecting a doubled dot anywhere in the address, and hands back the domain as a
 * slice of the input. The string and StringSegment overloads forward to the span versions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Primitives;

namespace BrideMex.Common.Util
{
    public static class EmailUtils
    {
        /// <summary>
        /// The local part is cut off at the first '@', so this list's '@' never matches there. The
        /// other entries reject characters such as spaces, commas and angle brackets.
        /// </summary>
        private static readonly char[] InvalidLocalChars =
        {
            ';',
            ',',
            ':',
            '<',
            '>',
            ' ',
            '(',
            ')',
            '@'
        };

        /// <summary>
        /// Because the split happens at the first '@', a second one lands in the domain and is
        /// rejected here; for example, "a@b@c" fails on the domain "b@c".
        /// </summary>
        private static readonly char[] InvalidDomainChars =
        {
            ' ',
            ';',
            ',',
            '@'
        };

        public static bool ExtractEmailDomain([NotNullWhen(true)] this string? value, out ReadOnlySpan<char> domain)
            => ExtractEmailDomain(value.AsSpan(), out domain);

        public static bool ExtractEmailDomain(this ReadOnlySpan<char> value, out ReadOnlySpan<char> domain)
        {
            domain = ReadOnlySpan<char>.Empty;
            var email = value.IsEmpty ? ReadOnlySpan<char>.Empty : value.Trim();
            if (email.IsEmpty)
            {
                return false;
            }

            if (email.IndexOf("..".AsSpan()) >= 0)
            {
                return false;
            }

            var index = email.IndexOf('@');
            // An index of -1 (no '@') and an index of 0 (empty local part) both fail.
            if (index <= 0)
            {
                return false;
            }

            if (!IsValidLocal(email[..index]))
            {
                return false;
            }

            var domainPart = email[(index + 1)..];
            if (!IsValidDomain(domainPart))
            {
                return false;
            }

            // The domain is a slice of the trimmed input, not a copy, so it stays valid only as
            // long as the caller's text.
            domain = domainPart;
            return true;
        }
        public static bool IsEmail([NotNullWhen(true)] this string? value)
            => IsEmail(value.AsSpan());

        public static bool IsEmail(this StringSegment value)
            => IsEmail(value.AsSpan());

        public static bool IsEmail(this ReadOnlySpan<char> value)
        {
            var email = value.IsEmpty ? ReadOnlySpan<char>.Empty : value.Trim();
            if (email.IsEmpty)
            {
                return false;
            }

            int index = email.IndexOf('@');
            if (index <= 0)
            {
                return false;
            }

            var local = email[..index];
            var domain = email[(index + 1)..];
            return IsValidLocal(local) && IsValidDomain(domain);
        }

        private static bool IsValidLocal(ReadOnlySpan<char> value)
        {
            if (value.IsEmpty)
            {
                return false;
            }

            if (ContainInvalidDot(value))
            {
                return false;
            }

            return value.IndexOfAny(InvalidLocalChars.AsSpan()) < 0;
        }

        private static bool IsValidDomain(ReadOnlySpan<char> value)
        {
            if (value.IsEmpty)
            {
                return false;
            }

            if (ContainInvalidDot(value))
            {
                return false;
            }

            return value.IndexOfAny(InvalidDomainChars.AsSpan()) < 0;
        }

        private static bool ContainInvalidDot(ReadOnlySpan<char> value)
        {
            // A ".." at index 0 would also start with '.', so the "> 0" test misses nothing that
            // the StartsWith check does not already catch.
            return value.StartsWith(".".AsSpan()) ||
                   value.EndsWith(".".AsSpan()) ||
                   value.IndexOf("..".AsSpan()) > 0;
        }
    }
}
