using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelviLix.Plugins.Application.Converters
{
    /// <summary>
    /// Converts a System.Drawing bitmap to a WPF image source.
    /// </summary>
    public static class BitmapToImageSource
    {
        /// <summary>
        /// The bitmap is copied through a PNG stream into a frozen image, so the result does not
        /// depend on the bitmap afterwards.
        /// </summary>
        public static ImageSource Convert(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
