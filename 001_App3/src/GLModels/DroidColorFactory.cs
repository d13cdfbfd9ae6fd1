/*
 * Implements the color factory interface by forwarding every call to the static builders of
 * DroidColor, so each color it returns is a DroidColor.
 */
using GLComponents.Interfaces;
using System.Drawing;

namespace App3.GLModels
{
    public class DroidColorFactory : IColorFactory
    {
        /// <summary>
        /// Takes alpha first, unlike FromRGBA, and moves it to the last argument when forwarding.
        /// </summary>
        public IColor FromArgb(byte alpha, byte red, byte green, byte blue)
        {
            return DroidColor.FromRGBA(red, green, blue, alpha);
        }

        public IColor FromColor(Color color)
        {
            return DroidColor.FromColor(color);
        }

        public IColor FromRGBA(byte red, byte green, byte blue, byte alpha)
        {
            return DroidColor.FromRGBA(red, green, blue, alpha);
        }

        public IColor FromRGBA(float red, float green, float blue, float alpha)
        {
            return DroidColor.FromRGBA(red, green, blue, alpha);
        }
    }
}
