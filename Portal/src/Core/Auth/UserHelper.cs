/*
 * Builds the identity record used at sign-in. GetUserInfo first gets the UPN by running whoami
 * with /upn. GetBasicInfo then fills the response from configuration and adds the current Windows
 * identity's name, authentication state, SIDs and authentication type. Every failure is absorbed,
 * so callers get null fields rather than an exception. System tools are found through
 * GetSystem32DirectoryPath, so a 32-bit process still reaches the native binaries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using Portal.Services.Models.Auth;
namespace Portal.Core.Auth;

public static class UserHelper
{
    public static async Task<GetUserInfoResponse> GetUserInfo(AppConfiguration config)
    {
        var upn = await GetUpnAsync();
        return GetBasicInfo(upn, config);
    }

    /// <summary>
    /// Configuration fields are set before the try, so if reading the Windows identity throws, the
    /// returned response still carries the UPN, modes and homepage.
    /// </summary>
    private static GetUserInfoResponse GetBasicInfo(string upn, AppConfiguration config)
    {
        var response = new GetUserInfoResponse
        {
            Upn = upn,
            IsTechUser = config.TechMode,
            IsAutoStart = config.IsAutoStart,
            Homepage = config.WebViewSource.ToString(),
            AppLaunchTime = Program.LaunchTime
        };

        try
        {
            using var user = WindowsIdentity.GetCurrent();
            response.Name = user.Name;
            response.IsAuthenticated = user.IsAuthenticated;
            var sid = user.User;
            if (sid != null)
            {
                // AccountDomainSid is null for SIDs that are not Windows account SIDs, such as
                // well-known ones, so the null-conditional leaves that field null instead of
                // throwing.
                response.User = new UserSecurityIdentifier
                {
                    UserSid = sid.Value,
                    AccountDomainSid = sid.AccountDomainSid?.Value
                };
            }
            response.AuthenticationType = user.AuthenticationType;

            return response;
        }
        catch (Exception)
        {
            return response;
        }
    }

    public static async Task<string> GetUpnAsync()
    {
        try
        {
            var filePath = Path.Combine(GetSystem32DirectoryPath(), "whoami.exe");

            using var proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = "/upn",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            proc.Start();
            // Standard output is read to the end before waiting for exit, because a child blocked
            // on a full output pipe would never exit.
            var output = await proc.StandardOutput.ReadToEndAsync();
            await proc.WaitForExitAsync();
            if (proc.ExitCode != 0)
            {
                return null;
            }
            var upn = output.Trim(' ', '\t', '\n', '\r');
            if (upn.Contains("@"))
            {
                return upn;
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string GetDsregcmdPath()
    {
        return Path.Combine(GetSystem32DirectoryPath(), "dsregcmd.exe");
    }

    /// <summary>
    /// Gets the absolute path to the system32 directory. Handles the case where .NET
    /// is an x86 application and is running on a 64-bit Windows OS.
    /// </summary>
    private static string GetSystem32DirectoryPath()
    {
        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
        {
            // Sysnative lets a 32-bit process on 64-bit Windows bypass file-system redirection,
            // which would otherwise send System32 paths to the 32-bit SysWOW64 folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
        }
        return Environment.SystemDirectory;
    }
}
