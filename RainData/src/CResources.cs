/*
 * Exposes five bitmaps, each fetched from StreamFileUtils.GetImage by a fixed index, and falls
 * back to a bundled resource whenever that call returns null or useDefault is true.
 */
using System.Drawing;
using RainData;

namespace Rain
{
    public static class CResources
    {
        /// <summary>
        /// Starts as true, so the bundled images are returned until SetDefault(false) is called.
        /// The custom image is still fetched in either case.
        /// </summary>
        public static bool useDefault = true;

        public static void SetDefault(bool defa)
        {
            useDefault = defa;
        }

        public static Bitmap WhiteLogo
        {
            get
            {
                Bitmap bitmap = StreamFileUtils.GetImage(0);
                if (bitmap == null || useDefault)
                {
                    return RainData.Properties.Resources.ykt_white;
                }
                return bitmap;
            }
        }

        public static Bitmap TitleLogo
        {
            get
            {
                Bitmap bitmap = StreamFileUtils.GetImage(2);
                if (bitmap == null || useDefault)
                {
                    return RainData.Properties.Resources.ykt_title;
                }
                return bitmap;
            }
        }

        public static Bitmap NormalLogo
        {
            get
            {
                Bitmap bitmap = StreamFileUtils.GetImage(1);
                if (bitmap == null || useDefault)
                {
                    return RainData.Properties.Resources.RainClassroom_logo;
                }
                return bitmap;
            }
        }

        public static Bitmap Back
        {
            get
            {
                Bitmap bitmap = StreamFileUtils.GetImage(4);
                if (bitmap == null || useDefault)
                {
                    return RainData.Properties.Resources.start_lesson_back;
                }
                return bitmap;
            }
        }

        public static Bitmap Stamp
        {
            get
            {
                Bitmap bitmap = StreamFileUtils.GetImage(3);
                if (bitmap == null || useDefault)
                {
                    // Unlike the other properties, Stamp has no bundled fallback and returns null
                    // in the default case, so callers must handle null.
                    return null;
                }
                return bitmap;
            }
        }
    }
}
