using System.Drawing;
using System.Windows.Media;

namespace Rain.Extensions
{
    public static class BitmapExtensions
    {
        public static ImageSource BitmapToImageSource(this Bitmap bitmap)
        {
            return Rain.Data.ImageUtils.BitmapToImageSource(bitmap);
        }
    }
}
