/*
 * Checks three parts of the remote input client. First, loading a JSON config file on top of the
 * values a Config starts with. Second, parsing CSS color strings into RgbColor and converting
 * between RGB and HSL. Third, the bitmap helpers ResizeBitmap and Multiply. Each test builds its
 * own input, so the tests share no state.
 */
using System;
using System.Drawing;
using System.IO;
using RemoteInput.Client;
using Xunit;

namespace Tests
{
    public class RemoteInputClientTests
    {
        [Fact]
        public void ConfigLoad_ReadsTheFile_AndKeysLeftOutKeepTheirInitialValues()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Only three keys are written, and the asserts below check that every other
                // setting keeps the value the Config had before loading.
                File.WriteAllText(path, "{ \"UseLegacySiteRemote\": false, \"Ui\": { \"MouseHighlightScale\": 0.5, \"ShowMouseHighlight\": true } }");

                Config config = Config.Load(path);

                Assert.False(config.UseLegacySiteRemote);
                Assert.Equal(0.5f, config.Ui.MouseHighlightScale);
                Assert.True(config.Ui.ShowMouseHighlight);
                Assert.Equal("#f00", config.Ui.MouseHighlightColor);
                Assert.Equal(200, config.Ui.QrCodeSize);
                Assert.NotNull(config.ClientServer);

                // The same file is reused with text that is not JSON, and Load must throw rather
                // than hand back a Config.
                File.WriteAllText(path, "not json");
                Assert.ThrowsAny<Exception>(() => Config.Load(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Three-digit hex doubles each digit, so f, 8, 0 become ff, 88, 00, that is 255, 136, 0,
        /// with alpha 255 when none is given. An rgba alpha of 0.5 is 127.5 on the 0 to 255 scale
        /// and is expected as 127. hsl(120, 100%, 25%) is pure green at a quarter lightness,
        /// expected as 128 green.
        /// </summary>
        [Theory]
        [InlineData("#f80", 255, 136, 0, 255)]
        [InlineData("#1e90ff", 30, 144, 255, 255)]
        [InlineData("#1e90ff80", 30, 144, 255, 128)]
        [InlineData("rgb(10, 20, 30)", 10, 20, 30, 255)]
        [InlineData("rgba(10, 20, 30, 0.5)", 10, 20, 30, 127)]
        [InlineData("hsl(120, 100%, 25%)", 0, 128, 0, 255)]
        [InlineData("hsla(0, 100%, 50%, 1)", 255, 0, 0, 255)]
        public void RgbColor_ParsesTheCssForms(string text, int red, int green, int blue, int alpha)
        {
            Assert.True(RgbColor.TryParse(text, out RgbColor color));
            Assert.Equal(new[] { red, green, blue, alpha }, new int[] { color.Red, color.Green, color.Blue, color.Alpha });
        }

        [Fact]
        public void RgbColor_RefusesABadString_AndRoundTripsThroughHsl()
        {
            // Five hex digits match none of the 3, 6 or 8 digit forms, and a failed parse leaves
            // the out value null.
            Assert.False(RgbColor.TryParse("#12345", out RgbColor bad));
            Assert.Null(bad);
            // The function name is matched by case, so the upper-case RGB form is refused.
            Assert.False(RgbColor.TryParse("RGB(1, 2, 3)", out bad));

            // A fixed seed keeps the 500 random colors the same on every run, and each must come
            // back exactly, alpha included, after going RGB to HSL to RGB.
            var random = new Random(7);
            for (int i = 0; i < 500; i++)
            {
                var color = new RgbColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
                RgbColor back = color.ToHSL().ToRGB();
                Assert.Equal(new[] { color.Red, color.Green, color.Blue, color.Alpha }, new[] { back.Red, back.Green, back.Blue, back.Alpha });
            }

            HslColor hsl = new RgbColor(0, 0, 255, 255).ToHSL();
            Assert.Equal(240f, hsl.Hue, 3);
            Assert.Equal(1f, hsl.Saturation, 3);
            Assert.Equal(0.5f, hsl.Lightness, 3);
            // ToCssHex writes six upper-case hex digits and no alpha.
            Assert.Equal("#0000FF", hsl.ToCssHex());
        }

        [Fact]
        public void Bitmap_ResizeAndMultiply_GiveNewBitmapsOfTheSizeAndTint()
        {
            using (var source = new Bitmap(4, 2))
            {
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 4; x++)
                        source.SetPixel(x, y, Color.FromArgb(255, 255, 128, 100));

                using (Bitmap resized = source.ResizeBitmap(8, 6))
                using (Bitmap tinted = source.Multiply(255, 0, 51))
                {
                    Assert.Equal(new Size(8, 6), resized.Size);
                    Assert.Equal(new Size(4, 2), tinted.Size);

                    // Multiply scales each channel by factor/255: 255*255/255 = 255, 128*0/255 =
                    // 0, 100*51/255 = 20, and alpha stays 255.
                    Color pixel = tinted.GetPixel(1, 1);
                    Assert.Equal(new[] { 255, 255, 0, 20 }, new int[] { pixel.A, pixel.R, pixel.G, pixel.B });
                    // The source pixel is unchanged, so Multiply returns a new bitmap instead of
                    // tinting the source in place.
                    Assert.Equal(Color.FromArgb(255, 255, 128, 100).ToArgb(), source.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
