/*
 * Packs every .txt file in the configured logging folder into one in-memory zip and returns it
 * base64-encoded as a single logs.zip entry; a missing folder or a folder with no log files yields
 * an empty array instead.
 */
using Portal.Core;
using Portal.Services.Models.Utilities;
using System.IO;
using System.IO.Compression;

namespace Portal.Services.Utils;

internal static class LogFileHelper
{
    public static async Task<FileContentResponse> GetLogsAsync(AppConfiguration config)
    {
        var dir = new DirectoryInfo(config.Paths.Logging);
        if (!dir.Exists)
        {
            return new() { Value = Array.Empty<FileContentData>() };
        }

        var logFiles = dir.EnumerateFiles("*.txt").ToArray();
        if (logFiles.Length < 1)
        {
            return new() { Value = Array.Empty<FileContentData>() };
        }

        using var ms = new MemoryStream();
        // The archive must be disposed before ms.ToArray below, because the zip's closing
        // directory is written on dispose; reading earlier would give an incomplete file.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        {
            foreach (var file in logFiles.Where(f => f.Exists))
            {
                var entry = zip.CreateEntry(file.Name);

                // FileShare.ReadWrite lets files that are still open for writing by the logger be
                // read.
                using (var fileStream = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var entryStream = entry.Open())
                    await fileStream.CopyToAsync(entryStream);
            }
        }

        var data = new FileContentData 
        {
            Name = $"logs.zip",
            ContentType = "application/zip",
            Content = Convert.ToBase64String(ms.ToArray()),
        };

        return new() { Value = new[] { data } };
    }
}
