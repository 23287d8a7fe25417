/*
 * Tests culture switching and branding images. The first two tests change ResourcesManager's
 * culture, watch its CultureChanged event and OnWriteLanguageConfig callback, and check which
 * culture the resources end up with. The third writes a branding file of length-prefixed images
 * and checks which CResources images SetDefault(false) takes from it and which keep their
 * defaults. Each test saves the static values it touches and puts them back in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Rain;
using Xunit;

namespace RainData.Tests
{
    /// <summary>Culture change (ResourcesManager) and the install folder's branding file (CResources).</summary>
    public class ResourcesTests
    {
        [Fact]
        public void ChangeCultureSwitchesResourcesOnceAndSavesTheSetting()
        {
            // The resource culture and the saved culture name are static, so they are saved here
            // and restored in finally.
            CultureInfo savedCulture = RainData.Properties.Resources.Culture;
            string savedName = ResourcesManager.ConfigCultureName;
            int changed = 0;
            var written = new List<string>();
            EventHandler onChanged = (s, e) => changed++;
            // Records each culture name that ChangeCulture hands to the configuration writer.
            ResourcesManager.WriteLanguageConfigHandler onWrite = written.Add;
            ResourcesManager.CultureChanged += onChanged;
            ResourcesManager.OnWriteLanguageConfig += onWrite;
            try
            {
                // Per the assertion, "zh-CHS" resolves to the culture name "zh-CN".
                ResourcesManager.ChangeCulture("zh-CHS");
                Assert.Equal("zh-CN", ResourcesManager.CurrentUsedCultureName);
                Assert.NotNull(RainData.Properties.Resources.String_GENERAL_ERROR); // falls back to the neutral strings

                ResourcesManager.ChangeCulture("zh-cn"); // same culture: no event, nothing written
                ResourcesManager.ChangeCulture("fr-FR"); // anything else is English
                Assert.Equal("en-US", ResourcesManager.CurrentUsedCultureName);
                // Only the switch to zh-CN and the switch to en-US count. The "zh-cn" call matches
                // the current culture whatever its letter case, so it raises no event and writes
                // nothing.
                Assert.Equal(2, changed);
                Assert.Equal(new[] { "zh-CN", "en-US" }, written);
            }
            finally
            {
                ResourcesManager.CultureChanged -= onChanged;
                ResourcesManager.OnWriteLanguageConfig -= onWrite;
                RainData.Properties.Resources.Culture = savedCulture;
                ResourcesManager.ConfigCultureName = savedName;
            }
        }

        [Theory]
        [InlineData(2052, "zh-CN")]
        [InlineData(1036, "en-US")]
        [InlineData(-1, null)] // no setting and no host language: back to the system culture
        public void ApplyCultureWithoutSettingFollowsTheHostLanguage(int lcid, string expected)
        {
            CultureInfo savedCulture = RainData.Properties.Resources.Culture;
            string savedName = ResourcesManager.ConfigCultureName;
            try
            {
                // The culture starts at en-GB, which no case expects, so each result shows what
                // ApplyCulture chose.
                RainData.Properties.Resources.Culture = CultureInfo.GetCultureInfo("en-GB");
                // An empty name stands for "no saved setting", so ApplyCulture falls back on the
                // lcid argument.
                ResourcesManager.ConfigCultureName = "";
                // As the inline data shows, 2052 gives zh-CN, 1036 gives en-US, and -1 clears the
                // culture to null.
                ResourcesManager.ApplyCulture(lcid);
                Assert.Equal(expected, RainData.Properties.Resources.Culture?.Name);
            }
            finally
            {
                RainData.Properties.Resources.Culture = savedCulture;
                ResourcesManager.ConfigCultureName = savedName;
            }
        }

        [Fact]
        public void BrandingFileReplacesTheLogosItHolds()
        {
            // Format (StreamFileUtils.cs): per image a 4-byte little-endian length, then the bytes.
            // 0 white logo, 1 normal logo (left out), 2 title logo, 3 stamp, 4 back (cut short).
            byte[] png = Png();
            // Parts 0, 2 and 3 hold a real image, and part 1 has length 0.
            string file = Path.GetTempFileName();
            using (var w = new BinaryWriter(File.Create(file)))
            {
                foreach (byte[] part in new[] { png, new byte[0], png, png })
                {
                    w.Write(part.Length);
                    w.Write(part);
                }
                // The last part claims 1000 bytes but only the PNG's few bytes follow, so the back
                // image is truncated.
                w.Write(1000);
                w.Write(png);
            }
            try
            {
                // GetStream returns a stream as long as the whole file.
                using (Stream s = StreamFileUtils.GetStream(file))
                    Assert.Equal(new FileInfo(file).Length, s.Length);

                // Images whose parts hold data (width 3) replace the defaults. The empty normal
                // logo and the truncated back keep their defaults.
                CResources.SetDefault(false);
                Assert.Equal(3, CResources.WhiteLogo.Width);
                Assert.Equal(3, CResources.TitleLogo.Width);
                Assert.Equal(3, CResources.Stamp.Width);
                Assert.NotEqual(3, CResources.NormalLogo.Width);
                Assert.NotEqual(3, CResources.Back.Width);
                // Restoring defaults brings back the built-in white logo, and the stamp has no
                // default, so it is null.
                CResources.SetDefault(true);
                Assert.NotEqual(3, CResources.WhiteLogo.Width);
                Assert.Null(CResources.Stamp);
                // A path that does not exist gives null rather than an exception.
                Assert.Null(StreamFileUtils.GetStream(file + ".missing"));
            }
            finally
            {
                CResources.SetDefault(true);
                File.WriteAllBytes(file, new byte[0]);
                StreamFileUtils.GetStream(file); // forget the images
                File.Delete(file);
            }
        }

        /// <summary>
        /// The 3-pixel width marks an image as coming from the test file, because the asserts
        /// expect no default image to be 3 pixels wide.
        /// </summary>
        private static byte[] Png()
        {
            using (var bmp = new Bitmap(3, 5))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
