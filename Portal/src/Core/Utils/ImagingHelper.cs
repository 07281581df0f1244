/*
 * Builds an .ico file from the portal's images: the logo at the large sizes and the favicon at the
 * small ones, each image stored as PNG (the icon format Windows Vista and later read).
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Portal.Core.Utils;

public static class ImagingHelper
{
    private static readonly int[] LogoSizes = [256, 128, 64, 48];
    private static readonly int[] FaviconSizes = [32, 24, 16];

    public static void ConvertToIcon(Bitmap logo, Bitmap favicon, Stream output)
    {
        var images = LogoSizes.Select(size => (size, Png(logo, size)))
            .Concat(FaviconSizes.Select(size => (size, Png(favicon, size))))
            .ToList();

        using var writer = new BinaryWriter(output, System.Text.Encoding.UTF8, leaveOpen: true);
        writer.Write((ushort)0);            // reserved
        writer.Write((ushort)1);            // type: icon
        writer.Write((ushort)images.Count);

        int offset = 6 + 16 * images.Count;
        foreach (var (size, png) in images)
        {
            writer.Write((byte)(size % 256)); // 0 means 256
            writer.Write((byte)(size % 256));
            writer.Write((byte)0);          // colour count
            writer.Write((byte)0);          // reserved
            writer.Write((ushort)1);        // planes
            writer.Write((ushort)32);       // bits per pixel
            writer.Write(png.Length);
            writer.Write(offset);
            offset += png.Length;
        }
        foreach (var (_, png) in images)
            writer.Write(png);
    }

    private static byte[] Png(Image source, int size)
    {
        using var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(source, 0, 0, size, size);
        }
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }
}
