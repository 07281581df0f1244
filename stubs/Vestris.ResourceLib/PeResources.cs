/*
 * Stand-in for Vestris.ResourceLib (no package registry here serves it): opens a PE file's
 * resource directory with AsmResolver and writes the file back with the template builder, which
 * keeps the rest of the file as it was.
 */
using AsmResolver.PE;
using AsmResolver.PE.Builder;
using AsmResolver.PE.File;
using AsmResolver.PE.Win32Resources;

namespace Vestris.ResourceLib;

internal static class PeResources
{
    public static PEImage Load(string path)
    {
        // Read the bytes first so the file is not held open when it is written back.
        return PEImage.FromFile(PEFile.FromBytes(File.ReadAllBytes(path)));
    }

    public static ResourceDirectory Root(PEImage image)
    {
        return image.Resources ??= new ResourceDirectory(0u);
    }

    public static void Save(PEImage image, string path)
    {
        PEFile file = new TemplatedPEFileBuilder().CreateFile(image);
        using var stream = new MemoryStream();
        file.Write(stream);
        File.WriteAllBytes(path, stream.ToArray());
    }
}
