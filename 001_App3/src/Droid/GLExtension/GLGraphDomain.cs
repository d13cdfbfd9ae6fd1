/*
 * Draws the bitmaps used by a GL-rendered graph: a background with axes and tick marks, horizontal
 * and vertical cursor lines, a gradient-filled plot, and circular markers. Each method creates an
 * ARGB_8888 bitmap, draws on it through a Canvas, disposes the canvas and returns the bitmap
 * wrapped in DroidImage. The two line methods also set up the GLTransparent quad that shows the
 * line: its pixel size, its placement as fractions of the graph, hidden at first, with depth test
 * and face culling turned off.
 */
using Android.Graphics;
using App3.Domain;
using App3.GLModels;
using GLComponents.Interfaces;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;
using System.Linq;

namespace App3.Droid.GLExtension
{
    class GLGraphDomain : IGLGraphDomain
    {
        //line tick in image
        float linetick = 6;
        /// <summary>
        /// Half-length of the axis tick marks in pixels, so each tick spans 10 px across its axis.
        /// </summary>
        float sizeTag = 5;

        /// <summary>
        /// leftOffset is in pixels and sizes the bitmap; leftOffsetPercentual is the same margin as
        /// a fraction and places the quad. For a 400 px wide graph with leftOffset 20, the line
        /// bitmap is 360 x 6.
        /// </summary>
        public IImage ConfigurateHLine(GLTransparent glHLine, SizeF sizeGraph, float leftOffset, float leftOffsetPercentual, float bottomOffsetPercentual)
        {
            //Create image


            SizeF sizeline = new SizeF(sizeGraph.Width - 2 * leftOffset, linetick);
            glHLine.Initialize((int)sizeline.Width, (int)sizeline.Height, 0.2f);
            glHLine.Visible = false;

            // Destination is in graph fractions: a margin of 0.05 gives width 0.9, and a 300 px
            // tall graph gives height 6/300 = 0.02.
            float width = 1 - 2 * leftOffsetPercentual;
            float heigth = linetick / sizeGraph.Height;
            glHLine.Destination = new RectangleF(leftOffsetPercentual, bottomOffsetPercentual, width, heigth);
            glHLine.DepthTestEnable = false;
            glHLine.FrontFaceCulling = false;
            glHLine.PercentualProjection = 0;
            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap((int)sizeline.Width, (int)sizeline.Height, bitmapConfig) };
            Canvas imgContext = new Canvas(image.Image);

            Android.Graphics.Path path = new Android.Graphics.Path();
            // The 1 px line runs across the middle of the 6 px tall bitmap, at y = 4.
            path.MoveTo(0, sizeline.Height / 2 + 1);
            path.LineTo(sizeline.Width, sizeline.Height / 2 + 1);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Stroke);
            pen.Color = Android.Graphics.Color.White;
            imgContext.DrawPath(path, pen);
            imgContext.Dispose();
            return image;



        }
        public IImage ConfigurateVLine(GLTransparent glVLine, SizeF sizeGraph, float bottomOffset, float leftOffsetPercentual, float bottomOffsetPercentual)
        {
            //Create image            

            SizeF sizeline = new SizeF(linetick, sizeGraph.Height - 2 * bottomOffset);
            glVLine.Initialize((int)sizeline.Width, (int)sizeline.Height, 0.2f);
            glVLine.Visible = false;

            float width = 1 - 2 * bottomOffsetPercentual;
            float heigth = linetick / sizeGraph.Width;

            // Mirror of the horizontal case: the quad is linetick/graph width wide and 1 - 2 *
            // bottomOffsetPercentual tall, so the local names hold swapped meanings here.
            glVLine.Destination = new RectangleF(leftOffsetPercentual, bottomOffsetPercentual, heigth, width);
            glVLine.DepthTestEnable = false;
            glVLine.FrontFaceCulling = false;
            glVLine.PercentualProjection = 0;
            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap((int)sizeline.Width, (int)sizeline.Height, bitmapConfig) };
            Canvas imgContext = new Canvas(image.Image);
            Android.Graphics.Path path = new Android.Graphics.Path();
            // The line runs vertically through the middle of the 6 px wide bitmap, at x = 4.
            path.MoveTo(sizeline.Width / 2 + 1, 0);
            path.LineTo(sizeline.Width / 2 + 1, sizeline.Height);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Stroke);
            pen.Color = Android.Graphics.Color.White;
            imgContext.DrawPath(path, pen);
            imgContext.Dispose();

            return image;

        }
        public IImage GenerateBackGroud(SizeF sizegraph, IColor backGroundColor, double leftoffset, double bottomoffset)
        {

            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap((int)sizegraph.Width, (int)sizegraph.Height, bitmapConfig) };
            Canvas imgContext = new Canvas(image.Image);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Fill);
            // The background is filled with the caller's colour, keeping its alpha.
            pen.Color = Android.Graphics.Color.Argb(backGroundColor.DColor.A, backGroundColor.DColor.R, backGroundColor.DColor.G, backGroundColor.DColor.B);
            imgContext.DrawRect(new Rect(0, 0, (int)sizegraph.Width, (int)sizegraph.Height), pen);

            pen.SetStyle(Paint.Style.Stroke);
            pen.Color = Android.Graphics.Color.White;
            pen.StrokeWidth = 2;
            Android.Graphics.Path path = new Android.Graphics.Path();
            // Canvas y grows downward, so Height - bottomoffset is the x axis near the bottom; it
            // spans from leftoffset to Width - leftoffset.
            path.MoveTo((float)leftoffset, (float)(sizegraph.Height - bottomoffset));
            path.LineTo(sizegraph.Width - (float)leftoffset, sizegraph.Height - (float)bottomoffset);


            // The y axis runs from y = bottomoffset at the top down to the x axis, meeting it at
            // the origin.
            path.MoveTo((float)leftoffset, (float)bottomoffset);
            path.LineTo((float)leftoffset, sizegraph.Height - (float)bottomoffset);

            // The x axis is split into 4 intervals, and ticks are drawn for i = 1..4, skipping the
            // origin. For width 400 and offset 20, the step is 90 and ticks fall at 110, 200, 290
            // and 380.
            float sizelineX = (sizegraph.Width - (float)leftoffset * 2) / 4;

            for (int i = 1; i < 5; i++)
            {
                float tmp = sizelineX * i + (float)leftoffset;
                path.MoveTo(tmp, sizegraph.Height - (float)bottomoffset - sizeTag);
                path.LineTo(tmp, sizegraph.Height - (float)bottomoffset + sizeTag);
            }

            // For height 300 and offset 20, the step is 65 and ticks fall at y = 20, 85, 150 and
            // 215 (i = 0..3). The top end gets a tick and the origin at 280 does not.
            float sizelineY = (sizegraph.Height - (float)bottomoffset * 2) / 4;

            for (int i = 0; i < 4; i++)
            {
                float tmp = sizelineY * i + (float)bottomoffset;
                path.MoveTo((float)leftoffset - sizeTag, tmp);
                path.LineTo((float)leftoffset + sizeTag, tmp);
            }

            imgContext.DrawPath(path, pen);
            imgContext.Dispose();
            return image;
        }
        public IImage GenerateCircleDeselected(Size size)
        {

            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap(size.Width, size.Height, bitmapConfig) };
            // The size is shrunk to 90% after the bitmap is made. For a 20 x 20 bitmap, the circle
            // is drawn with centre (9, 9) and radius 9, all taken from the reduced width.
            size = new Size((int)(size.Width * 0.9f), (int)(size.Height * 0.9f));

            Canvas imgContext = new Canvas(image.Image);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Fill);
            pen.Color = Android.Graphics.Color.White;
            imgContext.DrawCircle(size.Width / 2, size.Width / 2, size.Width / 2, pen);
            imgContext.Dispose();

            return image;

        }
        public IImage GeneratePlot(Size size, ValuesPacket valuepacket)
        {
            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap(size.Width, size.Height, bitmapConfig) };
            Canvas imgContext = new Canvas(image.Image);
            Paint pen = new Paint(PaintFlags.AntiAlias);


            System.Drawing.Color colorvalue = valuepacket.color.DColor;

            Android.Graphics.Path path = new Android.Graphics.Path();
            // The path starts at the top-left corner and runs through every point. The first draw
            // uses the paint's default fill style, so the enclosed area is filled.
            path.MoveTo(0, 0);

            foreach (var item in valuepacket.pointsPath)
            {
                path.LineTo(item.X, item.Y);
            }

            // The gradient runs vertically from transparent at y = 0 to full colour at the largest
            // Y, and is mirrored beyond it.
            float max = valuepacket.pointsPath.Max(item => item.Y);

            // The packet colour's alpha is dropped; the plot is always drawn at alpha 255.
            Android.Graphics.Color color = new Android.Graphics.Color(colorvalue.R, colorvalue.G, colorvalue.B, 255);


            pen.SetShader(new LinearGradient(0, 0, 0, max, Android.Graphics.Color.Transparent, color, Shader.TileMode.Mirror));
            imgContext.DrawPath(path, pen);

            // A second pass outlines the same path with a solid 3 px stroke; the shader is cleared
            // so the outline is not faded.
            pen.StrokeWidth = 3;
            pen.SetShader(null);
            pen.SetStyle(Paint.Style.Stroke);
            pen.Color = color;
            imgContext.DrawPath(path, pen);

            imgContext.Dispose();
            return image;

        }
        public IImage GeneratePoint(Size size, ValuesPacket valuepacket)
        {

            //get valueplacket

            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap(size.Width, size.Height, bitmapConfig) };


            Size sizeCircle = new Size((int)(size.Width * 0.9f), (int)(size.Height * 0.9f));

            Canvas imgContext = new Canvas(image.Image);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Fill);

            System.Drawing.Color colorvalue = valuepacket.color.DColor;
            pen.Color = new Android.Graphics.Color(colorvalue.R, colorvalue.G, colorvalue.B, 255);
            // Fill and outline use the same circle: centre at half the width on both axes, radius
            // 45% of the width. For 20 px, that is centre (10, 10) and radius 9, with a white 3 px
            // ring drawn over the coloured fill.
            imgContext.DrawCircle(size.Width / 2, size.Width / 2, sizeCircle.Width / 2, pen);
            pen.StrokeWidth = 3;
            pen.SetStyle(Paint.Style.Stroke);
            pen.Color = Android.Graphics.Color.White;
            imgContext.DrawCircle(size.Width / 2, size.Width / 2, sizeCircle.Width / 2, pen);
            imgContext.Dispose();
            return image;

        }
        public IImage GenerateRect(Size size, ValuesPacket valuepacket)
        {

            //get valueplacket

            Bitmap.Config bitmapConfig = Bitmap.Config.Argb8888;
            DroidImage image = new DroidImage() { Image = Bitmap.CreateBitmap(size.Width, size.Height, bitmapConfig) };

            Canvas imgContext = new Canvas(image.Image);
            Paint pen = new Paint(PaintFlags.AntiAlias);
            pen.SetStyle(Paint.Style.Fill);

            System.Drawing.Color colorvalue = valuepacket.color.DColor;
            pen.Color = new Android.Graphics.Color(colorvalue.R, colorvalue.G, colorvalue.B, 255);

            // The marker has a fixed position and size whatever the bitmap size: centre (6, 6),
            // radius 5, covering pixels 1 to 11.
            imgContext.DrawCircle(6, 6, 5, pen);
            imgContext.Dispose();
            return image;

        }
    }
}
