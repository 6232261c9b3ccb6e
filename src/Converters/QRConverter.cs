/*
 * Turns a string into a frozen WPF image of its QR code, drawn in the application's ColorModalText
 * resource color on a transparent background. QRCoder encodes the text at error-correction level Q
 * and renders PNG bytes. Those bytes are decoded into a BitmapImage, and values that aren't
 * strings give null.
 */
using QRCoder;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;

namespace Draberia.Converters
{
    public class QRConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                // The resource is turned into text and parsed as an HTML color, so it must be
                // present, or the ToString call throws.
                var color = ColorTranslator.FromHtml(Application.Current.Resources["ColorModalText"].ToString());

                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                QRCodeData qrData = qrGenerator.CreateQrCode(str, QRCodeGenerator.ECCLevel.Q);
                PngByteQRCode qrCode = new PngByteQRCode(qrData);
                // 20 is the pixels per module; dark modules take the resource color's RGBA bytes
                // and light modules are fully transparent.
                byte[] BitmapArr = qrCode.GetGraphic(20, new byte[] { color.R, color.G, color.B, color.A }, new byte[] { 0, 0, 0, 0 });
                
                BitmapImage bitmapImage = new BitmapImage();
                using (var ms = new MemoryStream(BitmapArr))
                {
                    ms.Position = 0;
                    bitmapImage.BeginInit();
                    bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole image during EndInit, which is why the stream can
                    // be disposed when the using block ends.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = null;
                    bitmapImage.StreamSource = ms;
                    bitmapImage.EndInit();
                }

                // Freezing makes the image read-only and usable from any thread.
                bitmapImage.Freeze();
                return bitmapImage;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
