/*
 * Stand-in for the Windows Script Host's IWshShortcut (IWshRuntimeLibrary COM interop; no package
 * registry here serves it): the shortcut's description, target and working directory.
 */
namespace IWshRuntimeLibrary;

public interface IWshShortcut
{
    string Description { get; set; }
    string TargetPath { get; set; }
    string WorkingDirectory { get; set; }
    void Save();
}
