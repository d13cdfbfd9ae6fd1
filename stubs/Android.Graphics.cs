// Stand-in for Mono.Android's Android.Graphics (Bitmap, Canvas, Paint, Path, Typeface, Matrix, BitmapFactory, Color,
// Rect, LinearGradient, PorterDuff), Android.Graphics.Drawables, Android.Text.TextPaint and Android.Opengl.GLUtils.
// Drawing is handed on to System.Drawing (libgdiplus); GLUtils uploads a bitmap's pixels with OpenTK's ES20 GL.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Android.Content.Res;
using Stubs;
using SD = System.Drawing;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public enum TypefaceStyle { Normal = 0 }

    public struct Color
    {
        readonly int argb;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }

        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color White => new Color(255, 255, 255);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        internal SD.Color ToDrawing() => SD.Color.FromArgb(argb);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;

        public bool Contains(Rect r) => Left < Right && Top < Bottom && Left <= r.Left && Top <= r.Top && Right >= r.Right && Bottom >= r.Bottom;

        public void OffsetTo(int newLeft, int newTop)
        {
            Right += newLeft - Left;
            Bottom += newTop - Top;
            Left = newLeft;
            Top = newTop;
        }

        internal SD.Rectangle ToDrawing() => SD.Rectangle.FromLTRB(Left, Top, Right, Bottom);
    }

    public class Matrix : Java.Lang.Object
    {
        internal readonly System.Drawing.Drawing2D.Matrix Inner = new System.Drawing.Drawing2D.Matrix();

        public bool PreScale(float sx, float sy)
        {
            Inner.Scale(sx, sy, MatrixOrder.Prepend);
            return true;
        }
    }

    /// <summary>An ARGB_8888 bitmap held as a System.Drawing.Bitmap (32bppArgb, not premultiplied).</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal readonly SD.Bitmap Image;

        internal Bitmap(SD.Bitmap image) { Image = image; }

        public enum Config { Argb8888 }

        public enum CompressFormat { Png }

        public int Width => Image.Width;
        public int Height => Image.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SD.Bitmap(width, height, PixelFormat.Format32bppArgb));

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var bitmap = CreateBitmap(width, height, config);
            var data = bitmap.Image.LockBits(new SD.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(colors, y * width, data.Scan0 + y * data.Stride, width);
            bitmap.Image.UnlockBits(data);
            return bitmap;
        }

        /// <summary>The (x, y, width, height) part of source, transformed by m; the result holds the transformed bounds.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var part = source.Image.Clone(new SD.Rectangle(x, y, width, height), PixelFormat.Format32bppArgb);
            var e = m?.Inner.Elements ?? new float[] { 1, 0, 0, 1, 0, 0 };
            if (e[1] == 0 && e[2] == 0 && Math.Abs(e[0]) == 1 && Math.Abs(e[3]) == 1)
            {
                part.RotateFlip(e[0] < 0 ? (e[3] < 0 ? SD.RotateFlipType.RotateNoneFlipXY : SD.RotateFlipType.RotateNoneFlipX)
                    : e[3] < 0 ? SD.RotateFlipType.RotateNoneFlipY : SD.RotateFlipType.RotateNoneFlipNone);
                return new Bitmap(part);
            }
            var corners = new[] { new SD.PointF(0, 0), new SD.PointF(width, 0), new SD.PointF(0, height), new SD.PointF(width, height) };
            m.Inner.TransformPoints(corners);
            float left = corners.Min(p => p.X), top = corners.Min(p => p.Y);
            var result = CreateBitmap((int)Math.Round(corners.Max(p => p.X) - left), (int)Math.Round(corners.Max(p => p.Y) - top), Config.Argb8888);
            lock (Canvas.Gdi)
                using (var g = SD.Graphics.FromImage(result.Image))
                {
                    g.InterpolationMode = filter ? InterpolationMode.Bilinear : InterpolationMode.NearestNeighbor;
                    g.TranslateTransform(-left, -top);
                    g.MultiplyTransform(m.Inner);
                    g.DrawImage(part, 0, 0, width, height);
                }
            part.Dispose();
            return result;
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            lock (Canvas.Gdi)
                Image.Save(stream, ImageFormat.Png);
            return true;
        }

        /// <summary>The pixels as RGBA bytes, top row first, with alpha premultiplied (as Android hands them to GL).</summary>
        internal byte[] ToRgbaPremultiplied()
        {
            var bytes = new byte[Width * Height * 4];
            var data = Image.LockBits(new SD.Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < Height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * Width * 4, Width * 4);
            Image.UnlockBits(data);
            for (int i = 0; i < bytes.Length; i += 4)
            {
                byte b = bytes[i], a = bytes[i + 3];
                bytes[i] = (byte)(bytes[i + 2] * a / 255);
                bytes[i + 1] = (byte)(bytes[i + 1] * a / 255);
                bytes[i + 2] = (byte)(b * a / 255);
            }
            return bytes;
        }

        protected override void Dispose(bool disposing) => Image.Dispose();
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));

        /// <summary>
        /// A missing or unreadable file throws here from File.OpenRead, whereas Android's
        /// decodeFile catches the error and returns null.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            using (var stream = File.OpenRead(pathName))
                return DecodeStream(stream);
        }

        /// <summary>The decoded image, or null when the data is not an image.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            try
            {
                lock (Canvas.Gdi)
                    using (var image = SD.Image.FromStream(stream))
                    {
                        var copy = new SD.Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                        using (var g = SD.Graphics.FromImage(copy))
                            g.DrawImage(image, 0, 0, image.Width, image.Height);
                        return new Bitmap(copy);
                    }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    public class Typeface : Java.Lang.Object
    {
        static readonly Dictionary<string, Typeface> assets = new Dictionary<string, Typeface>();
        static readonly List<PrivateFontCollection> collections = new List<PrivateFontCollection>();
        internal static readonly Typeface Default = new Typeface(SD.FontFamily.GenericSansSerif);

        internal readonly SD.FontFamily Family;
        internal readonly SD.FontStyle Style;

        Typeface(SD.FontFamily family) : this(family, family) { }

        // libgdiplus measures and draws only installed families, so a font file is used through the installed
        // family of its name (the app's fonts are copies of installed ones), in the first style the file has.
        Typeface(SD.FontFamily file, SD.FontFamily installed)
        {
            Family = installed;
            Style = new[] { SD.FontStyle.Regular, SD.FontStyle.Bold, SD.FontStyle.Italic, SD.FontStyle.Bold | SD.FontStyle.Italic }
                .FirstOrDefault(file.IsStyleAvailable);
        }

        /// <summary>A font file of the app's Assets folder.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            lock (Canvas.Gdi)
            {
                if (!assets.TryGetValue(path, out var typeface))
                {
                    var file = Device.AssetPath(path);
                    if (!File.Exists(file))
                        throw new FileNotFoundException("native typeface cannot be made: " + path);
                    var fonts = new PrivateFontCollection();
                    fonts.AddFontFile(file);
                    collections.Add(fonts);
                    SD.FontFamily installed;
                    // When no installed family has the file's name, text falls back to the generic
                    // sans-serif family, so it is measured and drawn in a different face; Android
                    // draws with the glyphs of the asset file itself.
                    try { installed = new SD.FontFamily(fonts.Families[0].Name); }
                    catch (ArgumentException) { installed = SD.FontFamily.GenericSansSerif; }
                    assets[path] = typeface = new Typeface(fonts.Families[0], installed);
                }
                return typeface;
            }
        }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode { Mirror }

        internal virtual SD.Brush Brush() => null;
    }

    public class LinearGradient : Shader
    {
        readonly SD.PointF from, to;
        readonly Color color0, color1;

        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            from = new SD.PointF(x0, y0);
            to = new SD.PointF(x1, y1);
            this.color0 = color0;
            this.color1 = color1;
        }

        // A gradient of no length (GDI+ refuses one) paints its end colour.
        internal override SD.Brush Brush() => from == to ? new SD.SolidBrush(color1.ToDrawing())
            : (SD.Brush)new LinearGradientBrush(from, to, color0.ToDrawing(), color1.ToDrawing()) { WrapMode = WrapMode.TileFlipXY };
    }

    public class Xfermode : Java.Lang.Object { }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn }
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) { Mode = mode; }

        internal PorterDuff.Mode Mode { get; }
    }

    public class Path : Java.Lang.Object
    {
        public enum FillType { Winding, EvenOdd }

        readonly List<List<SD.PointF>> figures = new List<List<SD.PointF>>();
        FillType fill = FillType.Winding;

        public void MoveTo(float x, float y) => figures.Add(new List<SD.PointF> { new SD.PointF(x, y) });

        public void LineTo(float x, float y)
        {
            if (figures.Count == 0)
                MoveTo(0, 0);
            figures[figures.Count - 1].Add(new SD.PointF(x, y));
        }

        public void SetFillType(FillType ft) => fill = ft;

        internal GraphicsPath ToDrawing()
        {
            var path = new GraphicsPath(fill == FillType.EvenOdd ? FillMode.Alternate : FillMode.Winding);
            foreach (var figure in figures.Where(f => f.Count > 1))
            {
                path.StartFigure();
                path.AddLines(figure.ToArray());
            }
            return path;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke }

        static readonly SD.Graphics measure = SD.Graphics.FromImage(new SD.Bitmap(1, 1));
        Shader shader;
        Typeface typeface = Typeface.Default;
        internal Style PaintStyle = Style.Fill;
        internal Xfermode Xfermode;

        public Paint() { }

        public Paint(PaintFlags flags) { AntiAlias = (flags & PaintFlags.AntiAlias) != 0; }

        public Color Color { get; set; } = new Color(0, 0, 0);
        public float TextSize { get; set; } = 12;
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }

        public void SetStyle(Style style) => PaintStyle = style;

        public Typeface SetTypeface(Typeface typeface)
        {
            this.typeface = typeface ?? Typeface.Default;
            return typeface;
        }

        public Shader SetShader(Shader shader) => this.shader = shader;

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;

        /// <summary>The advance width of the text.</summary>
        public float MeasureText(string text)
        {
            lock (Canvas.Gdi)
                using (var font = new SD.Font(typeface.Family, TextSize, typeface.Style, SD.GraphicsUnit.Pixel))
                using (var format = new SD.StringFormat(SD.StringFormat.GenericTypographic))
                {
                    format.FormatFlags |= SD.StringFormatFlags.MeasureTrailingSpaces;
                    return measure.MeasureString(text, font, new SD.PointF(0, 0), format).Width;
                }
        }

        /// <summary>The ink bounds of text[start..end) drawn at (0, 0) on the baseline; Top is negative.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            lock (Canvas.Gdi)
                using (var path = TextPath(text.Substring(start, end - start), 0, 0))
                {
                    var r = path.PointCount == 0 ? SD.RectangleF.Empty : path.GetBounds();
                    bounds.Left = (int)Math.Floor(r.Left);
                    bounds.Top = (int)Math.Floor(r.Top);
                    bounds.Right = (int)Math.Ceiling(r.Right);
                    bounds.Bottom = (int)Math.Ceiling(r.Bottom);
                }
        }

        internal GraphicsPath TextPath(string text, float x, float baseline)
        {
            var family = typeface.Family;
            int style = (int)typeface.Style;
            float ascent = TextSize * family.GetCellAscent(typeface.Style) / family.GetEmHeight(typeface.Style);
            var path = new GraphicsPath();
            if (text.Length > 0)
                path.AddString(text, family, style, TextSize, new SD.PointF(x, baseline - ascent), SD.StringFormat.GenericTypographic);
            return path;
        }

        internal SD.Brush Brush() => shader?.Brush() ?? new SD.SolidBrush(Color.ToDrawing());
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>libgdiplus is used from one thread at a time.</summary>
        internal static readonly object Gdi = new object();

        readonly Bitmap bitmap;
        readonly SD.Graphics g;

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            lock (Gdi)
                g = SD.Graphics.FromImage(bitmap.Image);
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public void DrawARGB(int a, int r, int g, int b) => DrawColor(Color.Argb(a, r, g, b));

        /// <summary>Paints the colour over the whole bitmap (source-over, as Android does).</summary>
        public void DrawColor(Color color)
        {
            lock (Gdi)
                using (var brush = new SD.SolidBrush(color.ToDrawing()))
                    g.FillRectangle(brush, 0, 0, Width, Height);
        }

        /// <summary>
        /// The float position is cut to an int before drawing, so a left of 2.7 lands at x = 2,
        /// unlike Android, which places the bitmap at the fractional position.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) =>
            DrawBitmap(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height), new Rect((int)left, (int)top, (int)left + bitmap.Width, (int)top + bitmap.Height), paint);

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            lock (Gdi)
            {
                if (paint?.Xfermode is PorterDuffXfermode mode && mode.Mode == PorterDuff.Mode.SrcIn)
                {
                    DrawSourceIn(bitmap, src, dst);
                    return;
                }
                g.InterpolationMode = InterpolationMode.Bilinear;
                g.DrawImage(bitmap.Image, dst.ToDrawing(), src.ToDrawing(), SD.GraphicsUnit.Pixel);
            }
        }

        // SRC_IN: the source's colour, kept only where the bitmap already has alpha (alpha = src.a * dst.a).
        void DrawSourceIn(Bitmap source, Rect src, Rect dst)
        {
            // The layer spans the whole canvas and is clear outside dst, so after the loop every
            // canvas pixel outside dst has alpha 0; Android's canvas changes only the pixels the
            // bitmap is drawn over.
            using (var layer = new SD.Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            {
                using (var lg = SD.Graphics.FromImage(layer))
                    lg.DrawImage(source.Image, dst.ToDrawing(), src.ToDrawing(), SD.GraphicsUnit.Pixel);
                g.Flush();
                var area = new SD.Rectangle(0, 0, Width, Height);
                var top = layer.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var below = bitmap.Image.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                var a = new int[Width * Height];
                var b = new int[Width * Height];
                Marshal.Copy(top.Scan0, a, 0, a.Length);
                Marshal.Copy(below.Scan0, b, 0, b.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    uint alpha = ((uint)a[i] >> 24) * ((uint)b[i] >> 24) / 255;
                    b[i] = (int)(alpha << 24 | (uint)a[i] & 0xFFFFFF);
                }
                Marshal.Copy(b, 0, below.Scan0, b.Length);
                layer.UnlockBits(top);
                bitmap.Image.UnlockBits(below);
            }
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            var path = new GraphicsPath();
            path.AddEllipse(cx - radius, cy - radius, 2 * radius, 2 * radius);
            DrawShape(path, paint);
        }

        public void DrawPath(Path path, Paint paint) => DrawShape(path.ToDrawing(), paint);

        public void DrawRect(Rect r, Paint paint) => DrawRect(r.Left, r.Top, r.Right, r.Bottom, paint);

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            var path = new GraphicsPath();
            path.AddRectangle(SD.RectangleF.FromLTRB(left, top, right, bottom));
            DrawShape(path, paint);
        }

        /// <summary>Draws text with its baseline at y.</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            lock (Gdi)
                DrawShape(paint.TextPath(text, x, y), paint);
        }

        void DrawShape(GraphicsPath path, Paint paint)
        {
            lock (Gdi)
                using (path)
                {
                    g.SmoothingMode = paint.AntiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;
                    using (var brush = paint.Brush())
                        if (paint.PaintStyle == Paint.Style.Fill)
                            g.FillPath(brush, path);
                        else
                            using (var pen = new SD.Pen(brush, Math.Max(1, paint.StrokeWidth)))
                                g.DrawPath(pen, path);
                }
        }

        protected override void Dispose(bool disposing)
        {
            lock (Gdi)
                g.Dispose();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        internal Rect Bounds = new Rect();

        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public abstract void Draw(Canvas canvas);
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap.Width;
        public override int IntrinsicHeight => Bitmap.Height;

        public override void Draw(Canvas canvas) => canvas.DrawBitmap(Bitmap, new Rect(0, 0, Bitmap.Width, Bitmap.Height), Bounds, null);
    }
}

namespace Android.Text
{
    /// <summary>
    /// Adds nothing to Paint in this stub, unlike Android's TextPaint, which carries fields such as
    /// the background colour, baseline shift and link colour.
    /// </summary>
    public class TextPaint : Android.Graphics.Paint
    {
    }
}

namespace Android.Opengl
{
    /// <summary>
    /// An empty class in this stub; Android's GLSurfaceView is a SurfaceView with a renderer thread
    /// and its own members, none of which exist here.
    /// </summary>
    public class GLSurfaceView { }

    public sealed class GLUtils
    {
        /// <summary>Uploads the bitmap as an RGBA texture (premultiplied alpha) to the bound texture of target.</summary>
        public static void TexImage2D(int target, int level, Android.Graphics.Bitmap bitmap, int border)
        {
            var pixels = bitmap.ToRgbaPremultiplied();
            OpenTK.Graphics.ES20.GL.TexImage2D((OpenTK.Graphics.ES20.All)target, level, OpenTK.Graphics.ES20.All.Rgba, bitmap.Width, bitmap.Height, border,
                OpenTK.Graphics.ES20.All.Rgba, OpenTK.Graphics.ES20.All.UnsignedByte, pixels);
        }
    }
}
