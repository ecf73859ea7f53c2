/*
 * Represents an immutable color as a hue in degrees, saturation and lightness as fractions, and an
 * 8-bit alpha where 255 is opaque. TryParse accepts CSS-style text in rgb, rgba, three-, six- and
 * eight-digit hex, hsl and hsla form. RGB and hex input is converted through RgbColor.ToHSL, while
 * HSL input is stored directly. The constructor and the HSL parsers keep values as given, and only
 * SetHue, SetSaturation, SetLightness and the Add methods that call them wrap the hue or clamp the
 * fractions. ToRGB converts back and feeds Lerp, ToCssHex and ToCssRGB.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RemoteInput.Client
{
    public class HslColor
    {
        /// <summary>
        /// The hex patterns are anchored and case-insensitive, so "#FFF" and "#fff" both match but
        /// " #fff" does not; each digit or digit pair is its own capture group.
        /// </summary>
        private static Regex cssHex3Regex = new Regex(@"^#([0-9a-f])([0-9a-f])([0-9a-f])$", RegexOptions.IgnoreCase);
        private static Regex cssHex6Regex = new Regex(@"^#([0-9a-f]{2})([0-9a-f]{2})([0-9a-f]{2})$", RegexOptions.IgnoreCase);
        private static Regex cssHex8Regex = new Regex(@"^#([0-9a-f]{2})([0-9a-f]{2})([0-9a-f]{2})([0-9a-f]{2})$", RegexOptions.IgnoreCase);
        
        /// <summary>
        /// Opacity from 0 to 255, and every CSS writer below drops the alpha part only when it is
        /// exactly 255.
        /// </summary>
        public readonly byte Alpha;
        /// <summary>
        /// Degrees, kept within 0 to 360 by SetHue but not by the constructor or the parsers.
        /// </summary>
        public readonly float Hue;
        public readonly float Lightness;
        public readonly float Saturation;

        /// <summary>
        /// These patterns are case-sensitive and allow only unsigned integers for the color
        /// components, so "HSL(...)", "50.5%" or "-10" fail to match. The alpha part needs a
        /// leading digit, so "0.5" matches and ".5" does not.
        /// </summary>
        private static Regex cssHslRegex = new Regex(@"^hsl\((\d+),\s*(\d+)%,\s*(\d+)%\)$");
        private static Regex cssHslaRegex = new Regex(@"^hsla\((\d+),\s*(\d+)%,\s*(\d+)%,\s*(\d+\.?\d*)\)$");
        private static Regex cssRgbRegex = new Regex(@"^rgb\((\d+),\s*(\d+),\s*(\d+)\)$");
        private static Regex cssRgbaRegex = new Regex(@"^rgba\((\d+),\s*(\d+),\s*(\d+),\s*(\d+\.?\d*)\)$");

        public HslColor(float hue, float saturation, float lightness, byte alpha)
        {
            Hue = hue;
            Lightness = lightness;
            Saturation = saturation;
            Alpha = alpha;
        }

        /// <summary>
        /// Returns -1 when lightness is below 0.5 and 1 otherwise, so a mid-grey at exactly 0.5
        /// counts as light.
        /// </summary>
        public int LightnessSign
        {
            get
            {
                return Lightness < 0.5f ? -1 : 1;
            }
        }

        /// <summary>
        /// The prefixes and hex lengths of the seven patterns never overlap, so at most one parser
        /// can succeed and the order only affects how many are tried. Null or empty text, or text
        /// matching none of them, returns false with result null.
        /// </summary>
        public static bool TryParse(string text, out HslColor result)
        {
            return
                   TryParseRgb(text, out result)
                || TryParseRgba(text, out result)
                || TryParseHex3(text, out result)
                || TryParseHex6(text, out result)
                || TryParseHex8(text, out result)
                || TryParseHsl(text, out result)
                || TryParseHsla(text, out result);
        }

        public static bool TryParseHex3(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssHex3Regex.Match(text);

            byte red = 0;
            byte green = 0;
            byte blue = 0;

            bool parsed = match.Success && match.Groups.Count == 4;

            if (parsed)
                parsed = byte.TryParse(match.Groups[1].Value + match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);

            if (parsed)
                parsed = byte.TryParse(match.Groups[2].Value + match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);

            if (parsed)
                parsed = byte.TryParse(match.Groups[3].Value + match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);

            if (!parsed)
            {
                return false;
            }

            // Three-digit hex carries no alpha, so the color is opaque.
            result = new RgbColor(red, green, blue, alpha: 255).ToHSL();

            return true;
        }

        public static bool TryParseHex6(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssHex6Regex.Match(text);

            byte red = 0;
            byte green = 0;
            byte blue = 0;

            bool parsed = match.Success && match.Groups.Count == 4;

            if (parsed)
                parsed = byte.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);

            if (parsed)
                parsed = byte.TryParse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);

            if (parsed)
                parsed = byte.TryParse(match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);

            if (!parsed)
            {
                return false;
            }

            result = new RgbColor(red, green, blue, alpha: 255).ToHSL();

            return true;
        }

        public static bool TryParseHex8(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssHex8Regex.Match(text);

            byte red = 0;
            byte green = 0;
            byte blue = 0;
            byte alpha = 0;

            bool parsed = match.Success && match.Groups.Count == 5;

            if (parsed)
                parsed = byte.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out red);

            if (parsed)
                parsed = byte.TryParse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out green);

            if (parsed)
                parsed = byte.TryParse(match.Groups[3].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out blue);

            // The fourth pair is alpha in #RRGGBBAA order, so "#ff000080" gives alpha 128.
            if (parsed)
                parsed = byte.TryParse(match.Groups[4].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out alpha);

            if (!parsed)
            {
                return false;
            }

            result = new RgbColor(red, green, blue, alpha).ToHSL();

            return true;
        }

        public static bool TryParseHsl(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssHslRegex.Match(text);

            float hue = 0.0f;
            float saturation = 0.0f;
            float lightness = 0.0f;

            bool parsed = match.Success && match.Groups.Count == 4;

            if (parsed)
                parsed = float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hue);

            if (parsed)
                parsed = float.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out saturation);

            if (parsed)
                parsed = float.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lightness);

            if (!parsed)
            {
                return false;
            }

            // Percentages become fractions without clamping. "hsl(120, 50%, 25%)" gives hue 120,
            // saturation 0.5 and lightness 0.25, while "hsl(400, 150%, 0%)" keeps hue 400 and
            // saturation 1.5.
            result = new HslColor(hue, saturation / 100.0f, lightness / 100.0f, alpha: 255);

            return true;
        }

        public static bool TryParseHsla(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssHslaRegex.Match(text);

            float hue = 0.0f;
            float saturation = 0.0f;
            float lightness = 0.0f;
            float alpha = 1.0f;

            bool parsed = match.Success && match.Groups.Count == 5;

            if (parsed)
                parsed = float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hue);

            if (parsed)
                parsed = float.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out saturation);

            if (parsed)
                parsed = float.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lightness);

            if (parsed)
                parsed = float.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);

            if (!parsed)
            {
                return false;
            }

            // The fractional alpha is scaled to 0–255 and truncated by the cast, so 0.5 gives 127.
            result = new HslColor(hue, saturation / 100.0f, lightness / 100.0f, (byte)(alpha * 255.0f));

            return true;
        }

        public static bool TryParseRgb(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
           
            Match match = cssRgbRegex.Match(text);

            byte red = 0;
            byte green = 0;
            byte blue = 0;

            bool parsed = match.Success && match.Groups.Count == 4;

            // byte.TryParse rejects anything above 255, so "rgb(256, 0, 0)" fails even though the
            // pattern matched.
            if (parsed)
                parsed = byte.TryParse(match.Groups[1].Value, out red);

            if (parsed)
                parsed = byte.TryParse(match.Groups[2].Value, out green);

            if (parsed)
                parsed = byte.TryParse(match.Groups[3].Value, out blue);

            if (!parsed)
            {
                return false;
            }

            result = new RgbColor(red, green, blue, alpha: 255).ToHSL();

            return true;
        }

        public static bool TryParseRgba(string text, out HslColor result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = cssRgbaRegex.Match(text);

            byte red   = 0;
            byte green = 0;
            byte blue  = 0;
            float alpha = 1.0f;

            bool parsed = match.Success && match.Groups.Count == 5;

            if (parsed)
                parsed = byte.TryParse(match.Groups[1].Value, out red);

            if (parsed)
                parsed = byte.TryParse(match.Groups[2].Value, out green);

            if (parsed)
                parsed = byte.TryParse(match.Groups[3].Value, out blue);

            if (parsed)
                parsed = float.TryParse(match.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);

            if (!parsed)
            {
                return false;
            }

            // Alpha is scaled as in TryParseHsla, so "rgba(0, 0, 0, 0.25)" gives 63.
            result = new RgbColor(red, green, blue, (byte)(alpha * 255.0f)).ToHSL();

            return true;
        }

        /// <summary>
        /// SetHue wraps the sum, so adding 20 to 350 gives 10.
        /// </summary>
        public HslColor AddHue(float value)
        {
            return SetHue(Hue + value);
        }

        /// <summary>
        /// SetLightness clamps the sum to 0–1, so 0.9 plus 0.3 gives 1.
        /// </summary>
        public HslColor AddLightness(float value)
        {
            return SetLightness(Lightness + value);
        }

        /// <summary>
        /// The sum is clamped the same way as lightness, so subtracting 0.5 from 0.2 gives 0.
        /// </summary>
        public HslColor AddSaturation(float value)
        {
            return SetSaturation(Saturation + value);
        }

        /// <summary>
        /// Interpolates in RGB space rather than HSL. Both colors go through ToRGB, each channel is
        /// mixed and truncated to a byte, and the mix is converted back. Halfway between red 255
        /// and red 0 gives 127, and a t of 0 or 1 gives this or other only up to the round trip
        /// through RGB.
        /// </summary>
        public HslColor Lerp(HslColor other, float value)
        {
            float lerp(float v0, float v1, float t) => v0 + t * (v1 - v0);

            RgbColor rgb0 = ToRGB();
            RgbColor rgb1 = other.ToRGB();

            var colorLerp = new RgbColor(
                red: (byte)lerp(rgb0.Red, rgb1.Red, value),
                green: (byte)lerp(rgb0.Green, rgb1.Green, value),
                blue: (byte)lerp(rgb0.Blue, rgb1.Blue, value),
                alpha: (byte)lerp(rgb0.Alpha, rgb1.Alpha, value));

            return colorLerp.ToHSL();
        }

        public HslColor SetHue(float hue)
        {
            // Wraps the hue by whole turns into 0–360, keeping 360 itself, so 370 becomes 10 and
            // -30 becomes 330. Each pass removes one turn, so the work grows with the size of the
            // value.
            for (; hue > 360.0f;)
            {
                hue -= 360.0f;
            }

            for (; hue < 0.0f;)
            {
                hue += 360.0f;
            }

            return new HslColor(hue, Saturation, Lightness, Alpha);
        }

        public HslColor SetLightness(float lightness)
        {                      
            // Clamps lightness to 0–1, so 1.2 becomes 1 and -0.1 becomes 0.
            if (lightness < 0)
            {
                lightness = 0;
            }

            if (lightness > 1.0f)
            {
                lightness = 1.0f;
            }

            return new HslColor(Hue, Saturation, lightness, Alpha);
        }

        public HslColor SetSaturation(float saturation)
        {
            if (saturation < 0)
            {
                saturation = 0;
            }

            if (saturation > 1.0f)
            {
                saturation = 1.0f;
            }      

            return new HslColor(Hue, saturation, Lightness, Alpha);
        }

        /// <summary>
        /// Writes upper-case two-digit hex from the RGB conversion and adds an alpha pair when
        /// alpha is not 255. Hue 0, saturation 1 and lightness 0.5 give "#FF0000".
        /// </summary>
        public string ToCssHex()
        {
            RgbColor rgb = ToRGB();

            if (Alpha != 255)
            {
                return "#"
                    + rgb.Red.ToString("X2")
                    + rgb.Green.ToString("X2")
                    + rgb.Blue.ToString("X2")
                    + rgb.Alpha.ToString("X2");
            }
            else
            {
                return "#"
                    + rgb.Red.ToString("X2")
                    + rgb.Green.ToString("X2")
                    + rgb.Blue.ToString("X2");
            }
        }

        /// <summary>
        /// The hue is written unrounded in invariant culture, while saturation and lightness become
        /// rounded whole percentages. Math.Round rounds halves to even, so a saturation of 0.125
        /// prints as 12%, and alpha 128 prints as roughly 0.502.
        /// </summary>
        public string ToCssHSL()
        {
            if (Alpha != 255)
            {
                return "hsla(" +
                    Hue.ToString(CultureInfo.InvariantCulture) + ", " +
                    Math.Round(Saturation * 100.0f) + "%, " +
                    Math.Round(Lightness * 100.0f) + "%, " +
                    ((float)Alpha / 255.0f).ToString(CultureInfo.InvariantCulture) +
                     ")";
            }
            else
            {
                return "hsl(" +
                    Hue.ToString(CultureInfo.InvariantCulture) + ", " +
                    Math.Round(Saturation * 100.0f) + "%, " +
                    Math.Round(Lightness * 100.0f) + "%)";
            }
        }

        public string ToCssRGB()
        {
            RgbColor rgb = ToRGB();

            if (Alpha != 255)
            {
                // Alpha appears as a fraction of 255, so alpha 64 prints as roughly 0.251.
                return "rgba(" +
                    rgb.Red   + ", " +
                    rgb.Green + ", " +
                    rgb.Blue  + ", " +
                    ((float)rgb.Alpha / 255.0f).ToString(CultureInfo.InvariantCulture) +
                     ")";
            }
            else
            {
                return "rgb(" +
                    rgb.Red   + ", " +
                    rgb.Green + ", " +
                    rgb.Blue  + ")";
            }
        }

        /// <summary>
        /// Uses the standard HSL-to-RGB form. Here a is half the chroma, and f(n) evaluates a
        /// channel at an offset of n twelfths of a turn: red at 0, green at 8 and blue at 4. For
        /// hue 0, saturation 1 and lightness 0.5, a is 0.5. Red has k 0 and a clamped term of -1,
        /// giving 1.0 and so 255. Green (k 8) and blue (k 4) get a term of 1, giving 0.
        /// </summary>
        public RgbColor ToRGB()
        {
            float a = Saturation * Math.Min(Lightness, 1.0f - Lightness);

            byte f(float n)
            {
                float k = (n + Hue / 30.0f) % 12.0f;

                return (byte)Math.Round((Lightness - a * Math.Max(Math.Min(k - 3, Math.Min(9 - k, 1)), -1.0f)) * 255.0f);
            }

            return new RgbColor(f(0.0f), f(8.0f), f(4.0f), Alpha);
        }
    }
}
