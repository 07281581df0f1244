/*
 * Stand-in for the Windows Script Host's WshShell (IWshRuntimeLibrary COM interop; no package
 * registry here serves it): creates shortcut objects for a .lnk path.
 */
namespace IWshRuntimeLibrary;

public class WshShell
{
    public IWshShortcut CreateShortcut(string pathLink)
    {
        return new WshShortcut(pathLink);
    }
}
