/*
 * Keeps one color both as a System.Drawing Color and as float channels from 0 to 1, built from
 * byte or float components.
 */
using GLComponents.Interfaces;
using System.Drawing;

namespace App3.GLModels
{
    public class DroidColor : IColor
    {
        public Color DColor { get; set; }
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
        public static DroidColor FromRGBA(byte r, byte g, byte b, byte a)
        {
            // Bytes are divided by 255, so 128 becomes about 0.502 while the Color keeps 128.
            return new DroidColor { DColor = Color.FromArgb(a, r, g, b), R = r / (float)255, G = g / (float)255, B = b / (float)255, A = a / (float)255 };
        }
        public static DroidColor FromRGBA(float r, float g, float b, float a)
        {
            // Floats are scaled by 255 and truncated, so 0.5 gives 127; a channel outside 0 to 1
            // makes Color.FromArgb throw.
            return new DroidColor
            {
                DColor = Color.FromArgb((int)(a * 255), (int)(r * 255), (int)(g * 255), (int)(b * 255))
                ,
                R = r,
                G = g,
                B = b,
                A = a
            };
        }
        public static IColor FromColor(Color color) { return FromRGBA(color.R, color.G, color.B, color.A); }
    }
}
