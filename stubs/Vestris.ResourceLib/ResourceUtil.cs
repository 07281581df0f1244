/*
 * Stand-in for Vestris.ResourceLib's ResourceUtil (no package registry here serves it): the
 * language-neutral resource language id.
 */
namespace Vestris.ResourceLib;

public static class ResourceUtil
{
    public const ushort NEUTRALLANGID = 0;
}
