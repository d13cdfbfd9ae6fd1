using Android.Graphics;
using GLComponents.Interfaces;
using GLRendering.GLComponents.Interfaces;
using Size = System.Drawing.Size;

namespace App3.Droid.GLExtension
{
    /// <summary>
    /// The colour slider's pictures: a dark track across the middle, and round handles of each colour.
    /// </summary>
    class ColorSliderBitmapFactory : IColorSliderBitmapFactory
    {
        public IImage GetBackground(Size size)
        {
            var bitmap = Bitmap.CreateBitmap(size.Width, size.Height, Bitmap.Config.Argb8888);
            using (var canvas = new Canvas(bitmap))
            using (var paint = new Paint(PaintFlags.AntiAlias) { Color = Color.Argb(160, 40, 40, 40) })
            {
                canvas.DrawRect(size.Width * 0.05f, size.Height * 0.4f, size.Width * 0.95f, size.Height * 0.6f, paint);
            }
            return new GLModels.DroidImage { Image = bitmap };
        }

        public IImage GetImageButton(Size size, IColor color)
        {
            var bitmap = Bitmap.CreateBitmap(size.Width, size.Height, Bitmap.Config.Argb8888);
            float radius = System.Math.Min(size.Width, size.Height) / 2f;
            using (var canvas = new Canvas(bitmap))
            using (var paint = new Paint(PaintFlags.AntiAlias) { Color = Color.Argb(color.DColor.A, color.DColor.R, color.DColor.G, color.DColor.B) })
            {
                canvas.DrawCircle(size.Width / 2f, size.Height / 2f, radius * 0.9f, paint);
                paint.Color = Color.White;
                paint.StrokeWidth = radius * 0.15f;
                paint.SetStyle(Paint.Style.Stroke);
                canvas.DrawCircle(size.Width / 2f, size.Height / 2f, radius * 0.85f, paint);
            }
            return new GLModels.DroidImage { Image = bitmap };
        }
    }
}
