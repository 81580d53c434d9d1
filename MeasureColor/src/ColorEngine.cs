/*
 * Turns a WPF Color into display text in one of four notations and puts text on the clipboard.
 * colorTransformer formats hex and RGB straight from the channels and hands HSL and CMYK to the
 * two converter classes. Those classes scale the 0–255 channels to 0–1 floats and return whole
 * percentages, and HSL also returns whole degrees for hue. Nothing here keeps state, and failures
 * are logged instead of thrown.
 */
using System;
using ToolboxCommon;
using Color = System.Windows.Media.Color;
using Clipboard = System.Windows.Clipboard;

namespace MeasureColor
{
    class ColorEngine
    {
        /// <summary>
        /// Any exception from the clipboard calls is logged with the text and swallowed, so the
        /// caller gets no signal that the copy failed.
        /// </summary>
        public static void copyToClipboard(string color)
        {
            try
            {
                Win32Api.CloseClipboard();
                Clipboard.SetText(color);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to copy string {0} to clipboard: {1}", color, e);
            }
        }

        /// <summary>
        /// For (255, 128, 0) the results are "#FF8000", "(255, 128, 0)", "(30, 100%, 50%)" and
        /// "(0%, 50%, 100%, 0%)". Alpha is ignored in every format, and a value outside the four
        /// named cases falls back to hex. On an exception it logs and returns an empty string.
        /// </summary>
        public static string colorTransformer(Color color, ColorFormat format = ColorFormat.HEX)
        {
            try
            {
                switch (format)
                {
                    case ColorFormat.HEX:
                        return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                    case ColorFormat.RGB:
                        return String.Format("({0}, {1}, {2})", color.R, color.G, color.B);
                    case ColorFormat.HSL:
                        HSL hsl = HSL.hslFromRGB(color);
                        return String.Format("({0}, {1}%, {2}%)", hsl.Hue, hsl.Saturation, hsl.Luminosity);
                    case ColorFormat.CMYK:
                        CMYK cmyk = CMYK.cmykFromRGB(color);
                        return String.Format("({0}%, {1}%, {2}%, {3}%)", cmyk.Cyan, cmyk.Magenta, cmyk.Yellow, cmyk.Key);
                    default:
                        return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to convert color to {0}: {1}", format, e.Message);
                return "";
            }
        }
    }

    public class HSL
    {
        public int Hue;
        public byte Saturation;
        public byte Luminosity;

        public HSL(int h, byte s, byte l)
        {
            Hue = h;
            Saturation = s;
            Luminosity = l;
        }

        /// <summary>
        /// Luminosity is the mean of the largest and smallest channel. Saturation divides their
        /// spread by their sum in the dark half, or by 2 minus their sum in the light half. Hue
        /// depends on which channel is largest.
        /// </summary>
        public static HSL hslFromRGB(Color color)
        {
            float fr = color.R / 255.0f;
            float fg = color.G / 255.0f;
            float fb = color.B / 255.0f;

            float fmin = Math.Min(Math.Min(fr, fg), fb);
            float fmax = Math.Max(Math.Max(fr, fg), fb);

            float delta = fmax - fmin;
            const float epsilon = (float)1E-06;

            float hue = 0;
            float saturation = 0;
            float luminosity = (float)((fmax + fmin) / 2.0);

            // For greys the spread is zero, so hue and saturation stay 0 and nothing is divided by
            // delta.
            if (Math.Abs(delta) > epsilon)
            {
                saturation = luminosity <= 0.5f ? delta / (fmax + fmin) : delta / (2.0f - fmax - fmin);

                // Channels are matched to the maximum within a tolerance, and on a tie red wins
                // over green and green over blue.
                if (Math.Abs(fr - fmax) < epsilon)
                {
                    hue = (fg - fb) / delta;
                }
                else if (Math.Abs(fg - fmax) < epsilon)
                {
                    hue = 2.0f + (fb - fr) / delta;
                }
                else if (Math.Abs(fb - fmax) < epsilon)
                {
                    hue = 4.0f + (fr - fg) / delta;
                }
            }

            // Hue is still in sixths of the wheel here: (255, 0, 128) gives (0 − 0.502) / 1 =
            // −0.502, times 60 is −30.1, and adding 360 gives 329.9, which rounds to 330.
            hue *= 60.0f;

            if (hue < 0.0f)
                hue += 360.0f;

            // The modulo maps a hue that rounds up to 360, such as 359.7, back to 0.
            return new HSL((int)Math.Round(hue, 0) % 360, (byte)Math.Round(saturation * 100, 0), (byte)Math.Round(luminosity * 100, 0));
        }
    }

    public class CMYK
    {
        public byte Cyan;
        public byte Magenta;
        public byte Yellow;
        public byte Key;

        public CMYK(byte c, byte m, byte y, byte k)
        {
            Cyan = c;
            Magenta = m;
            Yellow = y;
            Key = k;
        }

        /// <summary>
        /// Key is 1 minus the brightest channel, and each ink is what is left of its channel
        /// divided by 1 − K. For pure black K is 1, so every ink is 0/0 = NaN; checkIfValue turns
        /// that into 0, giving (0%, 0%, 0%, 100%).
        /// </summary>
        public static CMYK cmykFromRGB(Color color)
        {
            float fr = color.R / 255.0f;
            float fg = color.G / 255.0f;
            float fb = color.B / 255.0f;

            float k = checkIfValue(1.0f - Math.Max(Math.Max(fr, fg), fb));
            float c = checkIfValue((1 - fr - k) / (1 - k));
            float m = checkIfValue((1 - fg - k) / (1 - k));
            float y = checkIfValue((1 - fb - k) / (1 - k));

            return new CMYK((byte)Math.Round(c * 100, 0),
                (byte)Math.Round(m * 100, 0),
                (byte)Math.Round(y * 100, 0),
                (byte)Math.Round(k * 100, 0));
        }

        /// <summary>
        /// NaN and negative results, such as float rounding just below zero, become 0, and any
        /// other value is returned as it is.
        /// </summary>
        private static float checkIfValue(float value)
        {
            if (value < 0 || float.IsNaN(value))
            {
                value = 0;
            }

            return value;
        }
    }
}
