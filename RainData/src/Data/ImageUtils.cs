/*
 * Moves images between GDI+ bitmaps and WPF image sources by writing them as PNG into a memory
 * stream and decoding those bytes on the other side. It also resizes, merges, crops and builds
 * icons with GDI+ drawing. The methods with a try block return null on any failure.
 * BitmapToImageBrush, the two RenderTargetBitmap converters, MergeBitmaps, GenerateIconImage and
 * ClipImage let exceptions reach the caller. DrawImageS disposes its source bitmap when it
 * succeeds, so callers must not use that bitmap afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace Rain.Data
{
    public class ImageUtils
    {
        public static System.Windows.Media.ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            try
            {
                // The PNG bytes are written into this stream and the converter decodes the WPF
                // image from it; any failure while saving or decoding is swallowed and the method
                // returns null.
                MemoryStream ms = new MemoryStream();
                bitmap.Save(ms, ImageFormat.Png);

                ImageSourceConverter converter = new ImageSourceConverter();
                return (ImageSource)converter.ConvertFrom(ms);
            }catch(Exception e)
            {
                return null;
            }
        }
        public static System.Windows.Media.ImageSource ImageToImageSource(System.Drawing.Image image)
        {
            try
            {
                // Drawing the input into a new Bitmap first means the PNG is saved from a fresh
                // copy rather than from the caller's image object.
                using (Bitmap bitmap = new Bitmap(image))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Save(ms, ImageFormat.Png);

                        // The frame may still read from its source after this returns, so it gets
                        // its own copy of the bytes rather than the stream disposed here.
                        ImageSourceConverter converter = new ImageSourceConverter();
                        return (ImageSource)converter.ConvertFrom(ms.ToArray());
                    }
                }
            }catch(Exception e)
            {
                string s = e.Message;
                return null;
            }
        }
        public static System.Drawing.Bitmap ImageSourceToBitmap(ImageSource source)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                BitmapEncoder enc = new PngBitmapEncoder();
                // Only a BitmapSource can be encoded. For any other ImageSource the cast yields
                // null, BitmapFrame.Create throws, and the catch returns null.
                enc.Frames.Add(BitmapFrame.Create(source as BitmapSource));
                enc.Save(ms);
                ms.Flush();
                // The stream is not disposed here; a GDI+ image loaded with FromStream reads from
                // its stream for as long as the image is in use.
                return (Bitmap)(System.Drawing.Image.FromStream(ms));
            }
            catch
            {
                return null;
            }
        }
        public static System.Windows.Media.ImageBrush BitmapToImageBrush(System.Drawing.Bitmap bitmap)
        {
            // Uses the same PNG round trip as BitmapToImageSource and sets the decoded image as
            // the brush's source, but has no try block, so a save or decode error propagates.
            ImageBrush ib = new ImageBrush();
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

            System.Windows.Media.ImageSourceConverter converter = new System.Windows.Media.ImageSourceConverter();
            ib.ImageSource = (System.Windows.Media.ImageSource)converter.ConvertFrom(ms);
            return ib;
        }

        public static System.Drawing.Bitmap RTB2Bitmap(RenderTargetBitmap rtb)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(rtb as BitmapSource));
                enc.Save(ms);
                using (Bitmap b = new Bitmap(ms))
                {
                    // Only pixels whose colour is exactly alpha 1 with full red, green and blue
                    // become fully transparent; every other pixel keeps its value.
                    b.MakeTransparent(System.Drawing.Color.FromArgb(1, 255, 255, 255));
                    // Copying detaches the result from the stream and from b, which are disposed
                    // when the using blocks end.
                    return new Bitmap(b);
                }
            }
        }
        public static System.Drawing.Bitmap RTB2Bitmap2(RenderTargetBitmap rtb)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(rtb as BitmapSource));
                enc.Save(ms);
                using (Bitmap b = new Bitmap(ms))
                {
                    // Uses the same PNG round trip as RTB2Bitmap but skips the transparency step.
                    return new Bitmap(b);
                }
            }
        }
        /// <summary>
        /// Fits sourceImage into a targetWidth × targetHeight canvas on a white background, keeping
        /// its aspect ratio and centring it. An image that already fits is drawn at its own size
        /// and is never enlarged.
        /// </summary>
        public static Bitmap DrawImageS(Bitmap sourceImage, int targetWidth, int targetHeight)
        {
            Bitmap bmpout = null;
            try
            {
                bmpout = new Bitmap(targetWidth, targetHeight);
                //创建画板
                Graphics g = Graphics.FromImage(bmpout);
                //背景为白色
                g.Clear(System.Drawing.Color.White);
                // Each branch sets the drawn size. Only the side that is too large is set to the
                // target, the other side follows the ratio, and integer division truncates.
                // Example: a 100×300 source in a 200×200 target gets height 200 and width
                // 200*100/300 = 66, and is drawn at x = (200-66)/2 = 67, y = 0.
                int width, height;

                //如果原图宽大于目标宽，高不大于目标高
                if (sourceImage.Width > targetWidth && sourceImage.Height <= targetHeight)
                {
                    width = targetWidth;
                    height = (width * sourceImage.Height) / sourceImage.Width;
                }
                //如果原图宽小于目标宽，高大于目标高
                else if (sourceImage.Width <= targetWidth && sourceImage.Height > targetHeight)
                {
                    height = targetHeight;
                    width = (height * sourceImage.Width) / sourceImage.Height;
                }



                else if (sourceImage.Width <= targetWidth && sourceImage.Height <= targetHeight)
                {
                    width = sourceImage.Width;
                    height = sourceImage.Height;


                }
                else
                {
                    // When both sides are too large, the width is scaled first and the height
                    // after it if the image is still too tall. Example: an 800×400 source in a
                    // 200×200 target gets width 200 and height 200*400/800 = 100, which fits, so
                    // it is drawn at (0, 50).
                    width = targetWidth;
                    height = (width * sourceImage.Height) / sourceImage.Width;
                    if (height > targetHeight)
                    {
                        height = targetHeight;
                        width = (height * sourceImage.Width) / sourceImage.Height;

                    }
                }

                g.DrawImage(sourceImage, (targetWidth - width) / 2, (targetHeight - height) / 2, width, height);
                g.Dispose();
                // The source is disposed only on success; on an exception it stays alive and only
                // the new canvas is disposed.
                sourceImage.Dispose();
                return bmpout;

            }
            catch (System.Exception ex)
            {
                if (bmpout != null) bmpout.Dispose();
            }
            return null;
        }
        public static Bitmap MergeBitmaps(Bitmap bitmap1, Bitmap bitmap2)
        {
            // The canvas takes the larger width and the larger height of the two inputs. bitmap2
            // is drawn over bitmap1, both anchored at the top-left, and any area neither one
            // covers keeps the new bitmap's initial transparent pixels.
            var bitmap = new Bitmap(Math.Max(bitmap1.Width, bitmap2.Width), Math.Max(bitmap1.Height, bitmap2.Height));

            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(bitmap1, Point.Empty);
                graphics.DrawImage(bitmap2, Point.Empty);
            }
            return bitmap;
        }
        /// <summary>
        /// Scales image to exactly width × height with high-quality settings. With drawBluetooth it
        /// instead shrinks the image into the lower-left three quarters and lays the bluetoothmask
        /// resource over the whole bitmap. The result carries the source's DPI.
        /// </summary>
        public static System.Drawing.Image GenerateIconImage(System.Drawing.Image image, int width, int height, bool drawBluetooth = false)
        {
            //解决图片模糊问题
            System.Drawing.Rectangle rectDest;
            // Example with a 64×64 target and drawBluetooth set: the image goes into the rectangle
            // at (0, 16) that measures 48×48.
            if (drawBluetooth)
                rectDest = new System.Drawing.Rectangle(0, height / 4, width * 6 / 8, height * 6 / 8);
            else
                rectDest = new System.Drawing.Rectangle(0, 0, width, height);

            Bitmap bit = new Bitmap(width, height);
            bit.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit))
            {
                // SourceCopy writes the scaled pixels, alpha included, straight into the bitmap
                // instead of blending them with its empty background.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling gives the bicubic filter real pixels to sample past the
                    // image edges, which keeps a faint border from appearing around the scaled
                    // result.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    g.DrawImage(image, rectDest, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }
            if (drawBluetooth)  //绘制蓝牙
            {
                rectDest = new System.Drawing.Rectangle(0, 0, width, height);
                // After the shrunken image is drawn, MakeTransparent() with no argument applies
                // the bitmap's default transparent colour; then the mask is stretched over the
                // full width × height.
                bit.MakeTransparent();
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit))
                {
                    System.Drawing.Image img = RainData.Properties.Resources.bluetoothmask;
                    g.DrawImage(img, rectDest, 0, 0, img.Width, img.Height, System.Drawing.GraphicsUnit.Pixel, null);
                }
            }
            return bit;
        }

        /// <summary>
        /// 从图片中截取一块指定的区域
        /// </summary>
        /// <param name="image"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static System.Drawing.Image ClipImage(System.Drawing.Image image, int x, int y, int width, int height)
        {
            // Copies the source rectangle at (x, y) of size width × height one to one into a new
            // bitmap of that size, using the same quality settings and DPI handling as
            // GenerateIconImage.
            System.Drawing.Rectangle rectDest = new System.Drawing.Rectangle(0, 0, width, height);
            Bitmap bit = new Bitmap(width, height);
            bit.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    g.DrawImage(image, rectDest, x, y, width, height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
                }
            }
            return bit;
        }
    }
}
