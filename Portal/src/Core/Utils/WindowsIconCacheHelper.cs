/*
 * Tells the Windows shell that file associations and icons changed, so Explorer redraws the
 * launcher and shortcut icons.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Core.Utils;

public static class WindowsIconCacheHelper
{
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0x0000;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    public static void Refresh()
    {
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
    }
}
