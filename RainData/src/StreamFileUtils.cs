using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Rain
{
    /// <summary>
    /// Reads the branding file "custom" of the install folder. It holds the logo images in the
    /// order 0 white logo, 1 normal logo, 2 title logo, 3 stamp, 4 start-lesson background; each
    /// is a 4-byte little-endian length followed by the image bytes, and a length of 0 leaves that
    /// image out.
    /// </summary>
    public static class StreamFileUtils
    {
        private static List<byte[]> _files = new List<byte[]>();

        /// <summary>
        /// Loads the file's images for GetImage and returns the file's contents, or null when it
        /// cannot be read.
        /// </summary>
        public static Stream GetStream(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                List<byte[]> files = new List<byte[]>();
                int pos = 0;
                while (pos + 4 <= data.Length)
                {
                    int length = BitConverter.ToInt32(data, pos);
                    pos += 4;
                    if (length < 0 || pos + length > data.Length)
                    {
                        break;
                    }
                    byte[] file = new byte[length];
                    Array.Copy(data, pos, file, 0, length);
                    files.Add(file);
                    pos += length;
                }
                _files = files;
                return new MemoryStream(data, false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The image at index in the loaded file, or null when it is absent or not an image.
        /// </summary>
        public static Bitmap GetImage(int index)
        {
            List<byte[]> files = _files;
            if (index < 0 || index >= files.Count || files[index].Length == 0)
            {
                return null;
            }
            try
            {
                return new Bitmap(new MemoryStream(files[index]));
            }
            catch
            {
                return null;
            }
        }
    }
}
