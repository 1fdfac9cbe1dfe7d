using System;
using System.Globalization;

namespace Vector_Functions_3D
{
    /// <summary>
    /// Holds a colour as doubles, with components meant to run from 0 to 1. Mutating methods return
    /// this so that calls can be chained.
    /// </summary>
    public class Color : ICloneable
    {
        /// <summary>
        /// Every channel, alpha included, starts at 1, so new Color() gives opaque white.
        /// </summary>
        public double r = 1, g = 1, b = 1, a=1;

        public Color() {

        }

        /// <summary>
        /// Only the low 24 bits are read, as 0xRRGGBB. Alpha keeps its default of 1.
        /// </summary>
        public Color(int hex)
        {
            setHex(hex);
        }

        /// <summary>
        /// Color copy function
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public Color copy(Color color)
        {
            r = color.r;
            g = color.g;
            b = color.b;

            return this;
        }
        /// <summary>
        /// Color copy function
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public Color copyGammaToLinear(Color color)
        {
            r = color.r * color.r;
			g = color.g * color.g;
			b = color.b * color.b;

			return this;
        }/// <summary>
        /// Color copy function
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public Color copyLinearToGamma(Color color)
        {
            r = System.Math.Sqrt(color.r);
            g = System.Math.Sqrt(color.g);
            b = System.Math.Sqrt(color.b);

            return this;
        }

        /// <summary>
        /// Color conversion
        /// </summary>
        /// <returns></returns>
        public Color convertGammaToLinear()
        {
            // The channels are copied to locals before squaring, so each new value is built only
            // from its own old value.
            var r = this.r;
            var g = this.g;
            var b = this.b;

            this.r = r * r;
            this.g = g * g;
            this.b = b * b;

            return this;
        }
        /// <summary>
        /// Color conversion
        /// </summary>
        /// <returns></returns>
        public Color convertLinearToGamma()
        {
            // Works in place. Running it after convertGammaToLinear gives back the start value,
            // apart from rounding.
            r = System.Math.Sqrt(r);
            g = System.Math.Sqrt(g);
            b = System.Math.Sqrt(b);

            return this;
        }

        /// <summary>
        /// Sets the RGB value. 
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public Color setRGB(double r, double g, double b)
        {
            this.r = r;
            this.g = g;
            this.b = b;

            return this;
        }

        /// <summary>
        /// Sets the HSV value. 
        /// </summary>
        /// <param name="h">The h.</param>
        /// <param name="s">The s.</param>
        /// <param name="v">The v.</param>
        /// <returns></returns>
        public Color setHSV(double h, double s, double v)
        {
            double i, f, p, q, t;

            // When v is 0 the result is black whatever h and s are, so the sector maths is
            // skipped.
            if (v == 0)
            {           
                r = g = b = 0;
            }
            else {
                i = System.Math.Floor(h * 6);
                f = h * 6 - i;
                p = v * (1 - s);
                q = v * (1 - s * f);
                t = v * (1 - s * (1 - f));

                // A hue of exactly 1 gives sector 6, the same as 0: red.
                if (i == 0 || i == 6)
                {
                    r = v; g = t; b = p;
                }
                else if (i == 1)
                {
                    r = q; g = v; b = p;
                }
                else if (i == 2)
                {
                    r = p; g = v; b = t;
                }
                else if (i == 3)
                {
                    r = p; g = q; b = v;
                }
                else if (i == 4)
                {
                    r = t; g = p; b = v;
                }
                else if (i == 5)
                {
                    r = v; g = p; b = q;
                }
            }
            return this;
        }

        /// <summary>
        /// Sets the hex value. 
        /// </summary>
        /// <param name="hex">The hex.</param>
        /// <returns></returns>
        public Color setHex(int hex) {

            // Shifts and masks pull out each 8-bit channel, then scales it into 0..1. For example
            // 0xFF8000 gives r=1, g≈0.502 and b=0.
            r = (hex >> 16 & 255) / 255.0;
			g = (hex >> 8 & 255) / 255.0;
			b = (hex & 255) / 255.0;

			return this;
        }

        /// <summary>
        /// Color linear interpolation. 
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="alpha">The alpha.</param>
        /// <returns></returns>
        public Color lerpSelf(Color color, double alpha) {

            // Moves each channel part of the way toward the other colour. alpha 0 keeps this
            // colour and alpha 1 copies the other. Alpha itself is not blended.
            r += (color.r - r) * alpha;
            g += (color.g - g) * alpha;
            b += (color.b - b) * alpha;
            return this;
        }

        /// <summary>
        /// Color get hex value. 
        /// </summary>
        /// <returns></returns>
        public int getHex() {

            // Each channel is truncated, not rounded, before packing. For example g=0.502 gives
            // 128 and 0.999 gives 254. Values above 1 spill into the next byte, because the
            // channels are joined with XOR.
            return (int)(r * 255.0) << 16 ^ (int)(g * 255.0) << 8 ^ (int)(b * 255.0);
        }

        /// <summary>
        /// Color context value. 
        /// </summary>
        /// <returns></returns>
        public string getContextStyle() {

            // The numbers are not rounded, so the string can contain decimals such as 127.5, always
            // with a point, whatever the culture.
            return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2})", r * 255.0, g * 255.0, b * 255.0);
        }

        /// <summary>
        /// Color get red color. 
        /// </summary>
        /// <returns></returns>
        public int R()
        {
            // Truncates like getHex, so 0.5 gives 127.
            return (int)(r * 255.0);
        }

        /// <summary>
        /// Color get green color. 
        /// </summary>
        /// <returns></returns>
        public int G()
        {
            return (int)(g * 255.0);
        }

        /// <summary>
        /// Color get blue color. 
        /// </summary>
        /// <returns></returns>
        public int B()
        {
            return (int)(b * 255.0);
        }

        /// <summary>
        /// color clone. 
        /// </summary>
        /// <returns></returns>
        public Color clone()
        {
            // A shallow copy is enough here because every field is a double.
            return (Color)this.MemberwiseClone();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
