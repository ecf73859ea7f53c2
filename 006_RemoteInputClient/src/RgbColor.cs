/*
 * Holds an RGB colour with alpha and converts it to hue, saturation and lightness. TryParse goes
 * through HslColor: the text is read as HSL and then turned into RGB, so both types accept the
 * same strings.
 */
using System;

namespace RemoteInput.Client
{
    /// <summary>
    /// Immutable colour of four byte channels. It parses the same CSS forms as HslColor.
    /// </summary>
    public class RgbColor
    {
        public readonly byte Alpha;
        public readonly byte Blue;
        public readonly byte Green;
        public readonly byte Red;

        public RgbColor(byte red, byte green, byte blue, byte alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public static bool TryParse(string text, out RgbColor result)
        {
            result = null;

            if (!HslColor.TryParse(text, out HslColor hsl))
            {
                return false;
            }

            result = hsl.ToRGB();

            return true;
        }

        /// <summary>
        /// Hue in degrees 0..360, saturation and lightness 0..1; alpha is carried over unchanged.
        /// </summary>
        public HslColor ToHSL()
        {
            // Channels are scaled to 0..1 so that lightness and saturation come out in 0..1.
            float r = Red / 255.0f;
            float g = Green / 255.0f;
            float b = Blue / 255.0f;

            float max = Math.Max(r, Math.Max(g, b));
            float min = Math.Min(r, Math.Min(g, b));
            float delta = max - min;
            float lightness = (max + min) / 2.0f;

            // A grey has no hue. Returning here also avoids dividing by zero for black and white,
            // where the saturation denominator is 0.
            if (delta == 0)
            {
                return new HslColor(0.0f, 0.0f, lightness, Alpha);
            }

            // Pure red (255, 0, 0) gives max 1, min 0 and lightness 0.5, so saturation is 1 / (1 -
            // 0) = 1.
            float saturation = delta / (1.0f - Math.Abs(2.0f * lightness - 1.0f));
            float hue;

            if (max == r)
            {
                hue = 60.0f * (((g - b) / delta) % 6.0f);
            }
            else if (max == g)
            {
                hue = 60.0f * ((b - r) / delta + 2.0f);
            }
            else
            {
                hue = 60.0f * ((r - g) / delta + 4.0f);
            }

            // With red dominant and blue above green the hue is negative. For (255, 0, 128), 60 *
            // (0 - 0.502) is about -30.1, which becomes 329.9.
            if (hue < 0)
            {
                hue += 360.0f;
            }

            return new HslColor(hue, saturation, lightness, Alpha);
        }
    }
}
