/*
 * Stand-in for Vestris.ResourceLib's VersionResource (no package registry here serves it): loads
 * the VS_VERSIONINFO resource of a PE file, gives its StringFileInfo block, and saves it back
 * under the chosen language in place of the file's version resources.
 */
using AsmResolver.PE.Win32Resources;
using AsmResolver.PE.Win32Resources.Version;

namespace Vestris.ResourceLib;

public class VersionResource
{
    private VersionInfoResource _resource = new();

    public ushort Language { get; set; }

    public object? this[string key] => _resource[key] switch
    {
        AsmResolver.PE.Win32Resources.Version.StringFileInfo info => new StringFileInfo(info),
        var entry => entry
    };

    public void LoadFrom(string path)
    {
        _resource = VersionInfoResource.FromDirectory(PeResources.Root(PeResources.Load(path)))
            ?? throw new InvalidOperationException($"{path} has no version resource");
        Language = (ushort)_resource.Lcid;
    }

    public void SaveTo(string path)
    {
        VersionInfoResource resource = new(Language) { FixedVersionInfo = _resource.FixedVersionInfo };
        foreach (VersionTableEntry entry in _resource.GetChildren())
            resource.AddEntry(entry);

        var image = PeResources.Load(path);
        ResourceDirectory root = PeResources.Root(image);
        root.RemoveEntry(ResourceType.Version);
        resource.InsertIntoDirectory(root);
        PeResources.Save(image, path);
    }
}
