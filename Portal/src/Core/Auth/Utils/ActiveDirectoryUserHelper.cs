/*
 * Maps a directory UserPrincipal to a SidInfo and checks that the result is usable. Extra
 * attributes are read through the principal's underlying DirectoryEntry.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.AccountManagement;
using Portal.Services.Models.Auth;

namespace Portal.Core.Auth.Utils;

internal static class ActiveDirectoryUserHelper
{
    public static SidInfo ToUser(this UserPrincipal user)
    {
        if (user == null)
        {
            throw new ArgumentNullException(nameof(user));
        }

        // Phone falls back to mobile when telephoneNumber is absent or blank, because GetProperty
        // turns both cases into null.
        return new SidInfo
        {
            Sid = user.Sid.ToString(),
            Email = user.EmailAddress,
            FirstName = user.GivenName,
            LastName = user.Surname,
            Title = GetProperty(user, "title"),
            Phone = GetProperty(user, "telephoneNumber") ?? GetProperty(user, "mobile")
        };
    }

    /// <summary>
    /// Returns null for an empty attribute name, a principal not backed by a DirectoryEntry, a
    /// missing attribute or a whitespace value, so callers can chain ?? across attributes.
    /// </summary>
    private static string GetProperty(this UserPrincipal user, string property)
    {
        if (string.IsNullOrEmpty(property))
        {
            return null;
        }

        if (user.GetUnderlyingObject() is not System.DirectoryServices.DirectoryEntry directoryEntry)
        {
            return null;
        }

        if (!directoryEntry.Properties.Contains(property))
        {
            return null;
        }

        var value = directoryEntry.Properties[property].Value?.ToString();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// A record is valid only when both Sid and Email are non-empty, and a null record is invalid.
    /// When this returns true, the compiler treats user as non-null.
    /// </summary>
    public static bool IsValid([NotNullWhen(true)] this SidInfo user)
    {
        return !string.IsNullOrEmpty(user?.Sid) && !string.IsNullOrEmpty(user.Email);
    }
}
