/*
 * Converts a GDI+ Bitmap into a WPF BitmapImage by round-tripping it through BMP bytes in memory.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Passwarden.App.Helpers
{
    internal class BitmapToBitmapImageConvertor
    {
        public class ConvertBitmapToBitmapImage
        {
            public BitmapImage Convert(Bitmap src)
            {
                MemoryStream ms = new MemoryStream();
                src.Save(ms, ImageFormat.Bmp);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // Save leaves the stream at its end; rewinding lets the decoder read the image
                // from the start.
                ms.Seek(0, SeekOrigin.Begin);
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }

        }
    }
}
