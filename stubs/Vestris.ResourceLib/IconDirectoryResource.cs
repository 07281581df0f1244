/*
 * Stand-in for Vestris.ResourceLib's IconDirectoryResource (no package registry here serves it):
 * writes the images of an .ico file into a PE file as its first icon group (RT_GROUP_ICON with
 * its RT_ICON entries), which Windows shows as the file's icon.
 */
using AsmResolver;
using AsmResolver.PE.Win32Resources;
using AsmResolver.PE.Win32Resources.Icon;

namespace Vestris.ResourceLib;

public class IconDirectoryResource
{
    private readonly IconFile _iconFile;

    public IconDirectoryResource(IconFile iconFile)
    {
        _iconFile = iconFile;
    }

    public void SaveTo(string path)
    {
        var image = PeResources.Load(path);
        ResourceDirectory root = PeResources.Root(image);
        IconResource icons = IconResource.FromDirectory(root, IconType.Icon) ?? new IconResource(IconType.Icon);

        // The new group takes the place (id and language) of the first one.
        IconGroup? first = icons.Groups.FirstOrDefault();
        IconGroup group = first is null ? new IconGroup(1u, ResourceUtil.NEUTRALLANGID)
            : first.Name is null ? new IconGroup(first.Id, first.Lcid) : new IconGroup(first.Name, first.Lcid);
        if (first is not null)
            icons.Groups.Remove(first);

        int nextId = icons.Groups.SelectMany(g => g.Icons).Select(i => (int)i.Id).DefaultIfEmpty(0).Max() + 1;
        foreach (IconFile.IconImage icon in _iconFile.Icons)
        {
            group.Icons.Add(new IconEntry((ushort)nextId++, group.Lcid)
            {
                Width = icon.Width,
                Height = icon.Height,
                ColorCount = icon.ColorCount,
                Planes = icon.Planes,
                BitsPerPixel = icon.BitsPerPixel,
                PixelData = new DataSegment(icon.Data)
            });
        }
        icons.Groups.Insert(0, group);

        root.RemoveEntry(ResourceType.Icon);
        root.RemoveEntry(ResourceType.GroupIcon);
        icons.InsertIntoDirectory(root);
        PeResources.Save(image, path);
    }
}
