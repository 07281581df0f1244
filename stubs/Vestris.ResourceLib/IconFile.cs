/*
 * Stand-in for Vestris.ResourceLib's IconFile (no package registry here serves it): reads the
 * images of an .ico file (ICONDIR header, ICONDIRENTRY list, image data).
 */
namespace Vestris.ResourceLib;

public class IconFile
{
    public IconFile(string path)
    {
        using var reader = new BinaryReader(File.OpenRead(path));
        reader.ReadUInt16(); // reserved
        reader.ReadUInt16(); // type

        int count = reader.ReadUInt16();
        var entries = new (byte Width, byte Height, byte Colors, ushort Planes, ushort Bits, int Size, int Offset)[count];
        for (int i = 0; i < count; i++)
        {
            byte width = reader.ReadByte(), height = reader.ReadByte(), colors = reader.ReadByte();
            reader.ReadByte(); // reserved
            entries[i] = (width, height, colors, reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadInt32(), reader.ReadInt32());
        }

        Icons = entries.Select(e =>
        {
            reader.BaseStream.Position = e.Offset;
            return new IconImage(e.Width, e.Height, e.Colors, e.Planes, e.Bits, reader.ReadBytes(e.Size));
        }).ToList();
    }

    internal IReadOnlyList<IconImage> Icons { get; }

    internal record IconImage(byte Width, byte Height, byte ColorCount, ushort Planes, ushort BitsPerPixel, byte[] Data);
}
