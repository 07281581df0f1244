/*
 * Captures each display as a PNG. It walks display devices through the Win32 enumeration calls in
 * ScreenshotNativeMethods and reads each device's current mode for its size and desktop position.
 * It then copies that screen area into a bitmap and returns the images base64-encoded.
 */
using Portal.Services.Models.Utilities;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Portal.Services.Utils;

internal static class ScreenshotHelper
{
    public static FileContentResponse CaptureScreens()
    {
        var list = new List<FileContentData>();
        CaptureScreens(list);
        return new FileContentResponse {
            Value = list.ToArray(),
        };
    }

    private static void CaptureScreens(List<FileContentData> screenshots) {
        // cb must hold the structure size before the enumeration call, as the Win32 API requires.
        var device = new ScreenshotNativeMethods.DisplayDevice {
            cb = Marshal.SizeOf(typeof(ScreenshotNativeMethods.DisplayDevice))
        };

        var dev = new ScreenshotNativeMethods.DEVMODE();

        int id;
        // Enumeration stops at the first index with no device, and after 200 indexes at most.
        for (id = 0; id < 200; id++)
        {
            if (ScreenshotNativeMethods.EnumDisplayDevices(null, id, ref device, 0) == 0)
            {
                break;
            }

            // Devices with no current display mode are skipped, but names still follow the device
            // index. If index 1 is skipped, the files are Screen 1.png and Screen 3.png.
            if (!ScreenshotNativeMethods.EnumDisplaySettings(device.DeviceName, ScreenshotNativeMethods.ENUM_CURRENT_SETTINGS, ref dev))
            {
                continue;
            }

            using var bitmap = new Bitmap(dev.dmPelsWidth, dev.dmPelsHeight);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(dev.dmPositionX, dev.dmPositionY, 0, 0, bitmap.Size);

                using var ms = new MemoryStream();
                bitmap.Save(ms, ImageFormat.Png);

                screenshots.Add(
                    new FileContentData 
                    {
                        Name = $"Screen {id + 1}.png",
                        ContentType = "image/png",
                        Content = Convert.ToBase64String(ms.ToArray()),
                    });
            }
        }

    }
}
