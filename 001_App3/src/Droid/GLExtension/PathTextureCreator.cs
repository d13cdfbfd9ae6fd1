/*
 * Renders map paths into one transparent bitmap of ImageWidth x ImageHeight, each drawn as a
 * stroked polyline in its own colour. Screen path coordinates are fractions, scaled here by the
 * image dimensions. ImageWidth, ImageHeight and ListPaths must be set before GetPathsImage is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using App3.Domain;
using App3.GLModels;
using GLRendering.GLComponents.Interfaces;

namespace App3.Droid.GLExtension
{
    public class PathTextureCreator : IPathTextureCreator
    {
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public List<Path> ListPaths { get; set; }

        public IImage GetPathsImage(int selectedpathid)
        {

            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap(ImageWidth, ImageHeight, bitmapConfig) };
            Canvas imgContext = new Canvas(image.Image);
            imgContext.DrawColor(Android.Graphics.Color.Argb(0, 0, 0, 0));
            Paint paint = new Paint();
            paint.Color = Android.Graphics.Color.Blue;
            paint.AntiAlias = true;
            paint.StrokeWidth = 3;
            paint.SetStyle(Paint.Style.Stroke);

            // Paths of the Ascensore, Risalitanonagonistica and Avvistamento kinds are left out of
            // the image.
            foreach (var Path in ListPaths.Where(item => item.GetTipoPercorso() != Percorso.Ascensore && item.GetTipoPercorso() != Percorso.Risalitanonagonistica && item.GetTipoPercorso() != Percorso.Avvistamento))
            {
                Android.Graphics.Path path = new Android.Graphics.Path();
                path.SetFillType(Android.Graphics.Path.FillType.EvenOdd);

                // The selected path gets a 4 px stroke and the others 3 px. The colours set in
                // these branches are replaced below by the path's own colour.
                if (Path.ID != selectedpathid)
                {
                    paint.StrokeWidth = 3f;
                    paint.Color = LighterColor(UtilityDomain.ColorToAndroidColor(Path.GetColorPath().DColor), 0);

                }
                else
                {
                    paint.StrokeWidth = 4f;

                    paint.Color = LighterColor(UtilityDomain.ColorToAndroidColor(Path.GetColorPath().DColor), 0);
                }
                paint.Color = UtilityDomain.ColorToAndroidColor(Path.GetColorPath().DColor);


                var item = Path.GetScreenPath();



                // Each point is scaled from a fraction to pixels, e.g. X 0.5 on a 1000 px wide
                // image gives 500. An empty screen path makes item[0] throw.
                path.MoveTo(item[0].X * ImageWidth, item[0].Y * ImageHeight);
                for (int j = 1; j < item.Length; j++)
                {
                    path.LineTo(item[j].X * ImageWidth, item[j].Y * ImageHeight);
                }




                imgContext.DrawPath(path, paint);
            }

            imgContext.Dispose();

            return image;

        }
        /// <summary>
        /// Adds offset to each channel and caps it at 255, so (250, 100, 0) with offset 10 becomes
        /// (255, 110, 10); an offset of 0 returns the same colour.
        /// </summary>
        private Android.Graphics.Color LighterColor(Android.Graphics.Color color, int offset)
        {
            int r = color.R + offset;
            int g = color.G + offset;
            int b = color.B + offset;

            if (r > 255)
                r = 255;
            if (g > 255)
                g = 255;
            if (b > 255)
                b = 255;
            return new Android.Graphics.Color(r, g, b);
        }



    }
}
