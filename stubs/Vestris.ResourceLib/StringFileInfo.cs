/*
 * Stand-in for Vestris.ResourceLib's StringFileInfo (no package registry here serves it): the
 * version strings (ProductName, FileDescription, ...) of the first string table.
 */
namespace Vestris.ResourceLib;

public class StringFileInfo
{
    private readonly AsmResolver.PE.Win32Resources.Version.StringFileInfo _info;

    internal StringFileInfo(AsmResolver.PE.Win32Resources.Version.StringFileInfo info)
    {
        _info = info;
    }

    public string this[string key]
    {
        get => _info.Tables[0][key];
        set => _info.Tables[0][key] = value;
    }
}
