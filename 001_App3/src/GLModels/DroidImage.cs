/*
 * Wraps an Android Bitmap and caches its width and height as a Size each time the bitmap is
 * assigned.
 */
using System.Drawing;
using GLRendering.GLComponents.Interfaces;
using Android.Graphics;

namespace App3.GLModels
{
    class DroidImage : IImage
    {
        Android.Graphics.Bitmap _Image;
        Size _Size;
        public Android.Graphics.Bitmap Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                // Size is refreshed only here; before any assignment it stays 0 by 0.
                _Size = new Size(_Image.Width, _Image.Height);
            }
        }

        public Size Size
        {
            get
            {
                return _Size;
            }
        }

        public void Dispose()
        {
            Image.Dispose();
        }
    }
}
