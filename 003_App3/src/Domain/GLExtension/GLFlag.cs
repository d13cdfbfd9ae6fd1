/*
 * Groups a vertical textured quad, a horizontal textured quad and a stroked text label into one
 * marker placed on a map rectangle. Initialize must run first: it creates the three parts with
 * depth testing and culling off and binds the two bitmaps. SetPositionAndtext then centres each
 * part on a map-relative point and stacks the parts in z. The property setters pass one value to
 * the parts.
 */
using App3.Domain.sqlite;
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;

namespace App3.Domain.GLExtension
{
    public class GLFlag
    {
        public GLTransparent glvertical;
        public GLTransparent glhorizontal;
        public GLText glhorizontalText;
        BitmapAndTexture vbat;
        BitmapAndTexture hbat;
        SizeF vsize;
        SizeF hsize;
        IMultiRender multirender;
        RectangleF maprect;

        public void Initialize(IMultiRender multirender, FontType FontType, RectangleF maprect, SizeF vsize, SizeF hsize,  BitmapAndTexture vbat, BitmapAndTexture hbat)
        {
            this.maprect = maprect;
            this.multirender = multirender;

            this.vsize = vsize;
            this.hsize = hsize;

            this.vbat = vbat;
            this.hbat = hbat;
            glvertical = new GLTransparent(multirender);

            glvertical.DepthTestEnable = false;
            glvertical.EnableCulling = false;
            glvertical.Initialize(vbat.width, vbat.height, 0);

            glvertical.SetBitmatAndTexture(vbat, true);

            glhorizontal = new GLTransparent(multirender);
            glhorizontal.DepthTestEnable = false;
            glhorizontal.EnableCulling = false;

            // The text surface uses the horizontal bitmap's full width and half its height, with a
            // fully transparent background.
            glhorizontalText = new GLText(hbat.width, (int)(hbat.height / 2f), 2, FontType
                    , ProjectUtility.ColorFactory.FromColor(Color.White), ProjectUtility.ColorFactory.FromRGBA(0, 0, 0, 0)
                    , multirender);

            glhorizontalText.DepthTestEnable = false;
            glhorizontalText.EnableCulling = false;

            glhorizontal.Initialize(hbat.width, hbat.height, 0);

            glhorizontal.SetBitmatAndTexture(hbat, false);

        }
        public void SetPositionAndtext(IVector3 pos, string text, float ztextoffset, IColor colorText)
        {
           
            // Z stacking puts glvertical at half its height above pos.Z and glhorizontal at the
            // full vertical height plus ztextoffset. The text sits 0.13 below glhorizontal.
            glhorizontalText.Z = pos.Z + vsize.Height - 0.13f + ztextoffset;
            glhorizontal.Z = pos.Z + vsize.Height + ztextoffset;
            glvertical.Z = pos.Z + vsize.Height / 2f;

            // pos.X and pos.Y are fractions of maprect, and each quad is shifted by half its size
            // so it is centred on that point. For example, maprect Left 0, Width 1000, pos.X 0.5
            // and hsize.Width 200 give a left edge of 400.
            glhorizontal.Destination = new RectangleF(new PointF(maprect.Left + pos.X * maprect.Width - hsize.Width / 2f, maprect.Top + pos.Y * maprect.Height - hsize.Height / 2f), hsize);
            glvertical.Destination = new RectangleF(new PointF(maprect.Left + pos.X * maprect.Width - vsize.Width / 2f, maprect.Top + pos.Y * maprect.Height - vsize.Height / 2f), vsize);
            float w = hsize.Width;
            // The text strip keeps the horizontal quad's width but takes only a sixth of its
            // height, centred on the same point.
            float h = hsize.Height/6;
            
            glhorizontalText.Destination = new RectangleF(new PointF(maprect.Left + pos.X * maprect.Width - w / 2f, maprect.Top + pos.Y * maprect.Height - h / 2), new SizeF(w, h));
            glhorizontalText.SetBorderParameters(2, colorText);
            glhorizontalText.SetStringInGlTextStroked(text, 10, "");
           
            glhorizontalText.Visible = true;
        }

        public IVector3 Scale
        {
            set
            {
                glhorizontalText.Scale = value;
                glvertical.Scale = value;
                glhorizontalText.Scale = value;
                glhorizontal.Scale = value;
            }
        }

        public IVector3 Translation
        {
            set
            {
                glhorizontalText.Translation = value;
                glvertical.Translation = value;
                glhorizontalText.Translation = value;
                glhorizontal.Translation = value;
            }
        }

        public float Alpha
        {
            set
            {
                glhorizontal.Alpha = value;
                glhorizontalText.Alpha = value;
                glvertical.Alpha = value;
            }
        }

        public bool Visible
        {
            set
            {
                glhorizontal.Visible = value;
                glhorizontalText.Visible = value;
                glvertical.Visible = value;
            }
        }

        /// <summary>
        /// Compares references only, so it answers whether gl is one of these exact three objects.
        /// </summary>
        public bool Contains(IGLBase gl)
        {
            if (gl == glhorizontal || gl == glhorizontalText || gl == glvertical)
                return true;
            return false;
        }

        public void AddToMR()
        {
            // Registers glvertical and glhorizontalText with the multirender; Remove takes out the
            // same two.
            multirender.AddBaseRender(glvertical);
            multirender.AddBaseRender(glhorizontalText);
        }

        public void Remove()
        {
            glvertical.RemoveFromMR();
            glhorizontalText.RemoveFromMR();
        }
    }
}
