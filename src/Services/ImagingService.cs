/*
 * Turns a file's associated icon into a frozen WPF BitmapSource by way of a GDI bitmap handle that
 * is freed after copying. A missing file or a missing icon yields a packaged image instead, while
 * any exception yields null. The other method wraps a resource URI in a BitmapImage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Draberia.Services
{
    internal class ImagingService
    {
        /// <summary>
        /// Frees the GDI handle made by GetHbitmap, which the managed Bitmap does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        internal static BitmapSource LoadIconFromAssembly(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    using (Icon executableIcon = Icon.ExtractAssociatedIcon(path))
                    {
                        if (executableIcon != null)
                        {
                            using (var bitmap = executableIcon?.ToBitmap())
                            {
                                // The GDI bitmap is copied into the source, then freed.
                                var hBitmap = bitmap.GetHbitmap();
                                var source = Imaging.CreateBitmapSourceFromHBitmap(
                                        hBitmap,
                                        IntPtr.Zero,
                                        Int32Rect.Empty,
                                        BitmapSizeOptions.FromEmptyOptions());
                                DeleteObject(hBitmap);

                                // Freezing makes the image read-only and usable from other
                                // threads.
                                source.Freeze();
                                return source;
                            }
                        }
                    }
                }
                catch
                {
                    // Failures return null rather than the fallback image, so callers must handle
                    // null.
                    return null;
                }
            }

            return new BitmapImage(new Uri("/Resources/ConnectionRules/ipicon.png", UriKind.Relative));
        }

        internal static BitmapSource LoadIconFromResource(Uri uri)
        {
            return new BitmapImage(uri);
        }
    }
}
