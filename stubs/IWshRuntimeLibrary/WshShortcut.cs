/*
 * Stand-in for the Windows Script Host's shortcut object (IWshRuntimeLibrary COM interop; no
 * package registry here serves it). Save writes a shell-link file as [MS-SHLLINK] lays it out:
 * the ShellLinkHeader, a LinkInfo holding the target's local path (ANSI and Unicode), the
 * StringData (description, path relative to the link, working directory) and the terminal block.
 */
using System.Text;

namespace IWshRuntimeLibrary;

internal class WshShortcut : IWshShortcut
{
    private const uint HasLinkInfo = 0x02, HasName = 0x04, HasRelativePath = 0x08, HasWorkingDir = 0x10, IsUnicode = 0x80;
    private static readonly Guid LinkClsid = new("00021401-0000-0000-C000-000000000046");

    private readonly string _pathLink;

    public WshShortcut(string pathLink)
    {
        _pathLink = pathLink;
    }

    public string Description { get; set; } = "";
    public string TargetPath { get; set; } = "";
    public string WorkingDirectory { get; set; } = "";

    public void Save()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        uint flags = HasLinkInfo | IsUnicode
            | (Description.Length > 0 ? HasName : 0)
            | HasRelativePath
            | (WorkingDirectory.Length > 0 ? HasWorkingDir : 0);

        // ShellLinkHeader (76 bytes)
        writer.Write(0x4C);
        writer.Write(LinkClsid.ToByteArray());
        writer.Write(flags);
        writer.Write(0x20u);      // FileAttributes: FILE_ATTRIBUTE_ARCHIVE
        writer.Write(new byte[24]); // creation, access and write times: unset
        writer.Write(0u);         // FileSize
        writer.Write(0);          // IconIndex
        writer.Write(1u);         // ShowCommand: SW_SHOWNORMAL
        writer.Write(new byte[12]); // HotKey, Reserved1-3

        WriteLinkInfo(writer, TargetPath);

        string linkDir = Path.GetDirectoryName(Path.GetFullPath(_pathLink)) ?? "";
        if (Description.Length > 0)
            WriteString(writer, Description);
        WriteString(writer, Path.GetRelativePath(linkDir, TargetPath));
        if (WorkingDirectory.Length > 0)
            WriteString(writer, WorkingDirectory);

        writer.Write(0u); // TerminalBlock
        writer.Flush();
        File.WriteAllBytes(_pathLink, stream.ToArray());
    }

    private static void WriteLinkInfo(BinaryWriter writer, string localBasePath)
    {
        const int headerSize = 0x24;
        byte[] volumeId = [.. BitConverter.GetBytes(0x11), .. BitConverter.GetBytes(3u), .. BitConverter.GetBytes(0u), .. BitConverter.GetBytes(0x10u), 0]; // size, DRIVE_FIXED, serial, label offset, empty label
        byte[] ansiPath = [.. Encoding.Latin1.GetBytes(localBasePath), 0];
        byte[] unicodePath = [.. Encoding.Unicode.GetBytes(localBasePath), 0, 0];

        int volumeIdOffset = headerSize;
        int localBasePathOffset = volumeIdOffset + volumeId.Length;
        int commonPathSuffixOffset = localBasePathOffset + ansiPath.Length;
        int localBasePathUnicodeOffset = commonPathSuffixOffset + 1;
        int commonPathSuffixUnicodeOffset = localBasePathUnicodeOffset + unicodePath.Length;
        int size = commonPathSuffixUnicodeOffset + 2;

        writer.Write(size);
        writer.Write(headerSize);
        writer.Write(1u); // LinkInfoFlags: VolumeIDAndLocalBasePath
        writer.Write(volumeIdOffset);
        writer.Write(localBasePathOffset);
        writer.Write(0); // CommonNetworkRelativeLinkOffset
        writer.Write(commonPathSuffixOffset);
        writer.Write(localBasePathUnicodeOffset);
        writer.Write(commonPathSuffixUnicodeOffset);
        writer.Write(volumeId);
        writer.Write(ansiPath);
        writer.Write((byte)0);    // empty CommonPathSuffix
        writer.Write(unicodePath);
        writer.Write((ushort)0);  // empty CommonPathSuffixUnicode
    }

    private static void WriteString(BinaryWriter writer, string value)
    {
        writer.Write((ushort)value.Length);
        writer.Write(Encoding.Unicode.GetBytes(value));
    }
}
