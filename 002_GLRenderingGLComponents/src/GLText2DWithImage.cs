/*
 * Adds a hidden square child button that shows an optional image beside the text. Setting Image or
 * Destination recomputes the icon's rectangle. The Visible override keeps the icon shown only
 * while the label is visible and an image is set. InitialDestination also records its first value,
 * so FirstInitialDestination can still report it after later moves.
 */
using System.Drawing;
using GLComponents.Interfaces;
using FontType = GLRendering.GLComponents.Interfaces.FontType;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// A GLText2D with an icon just left of the text: the icon is imageHeightPercent of the text's
    /// height, square on screen, and spacingPercent of that height away from the text.
    /// </summary>
    public class GLText2DWithImage : GLText2D
    {
        readonly float spacingPercent;
        readonly float imageHeightPercent;
        readonly GL2DButton glimage;
        BitmapAndTexture image;
        RectangleF? firstInitialDestination;

        public GLText2DWithImage(int width, int height, FontType defaultStringFont, IColor defaultForeColor, IColor defaultBackColor, IMultiRender multirender, float spacingPercent, float imageHeightPercent, IColor borderColor = null)
            : base(width, height, defaultStringFont, defaultForeColor, defaultBackColor, multirender, borderColor)
        {
            this.spacingPercent = spacingPercent;
            this.imageHeightPercent = imageHeightPercent;
            glimage = new GL2DButton(Multirender);
            // The button is square, as wide and as high as the label is tall.
            glimage.Initialize(height, height, 0);
            glimage.Visible = false;
            AddChild(glimage);
        }

        public GLBase GLimage => glimage;

        public BitmapAndTexture Image
        {
            get => image;
            set
            {
                image = value;
                glimage.SetBitmatAndTexture(value);
                // The label's own visibility is checked too, so setting an image on a hidden label
                // keeps the icon hidden.
                glimage.Visible = value != null && Visible;
                PlaceImage();
            }
        }

        /// <summary>
        /// The first InitialDestination given, kept while later ones move the label.
        /// </summary>
        public RectangleF FirstInitialDestination => firstInitialDestination ?? InitialDestination;

        public override RectangleF InitialDestination
        {
            get => base.InitialDestination;
            set
            {
                if (firstInitialDestination == null)
                    firstInitialDestination = value;
                base.InitialDestination = value;
            }
        }

        public override RectangleF Destination
        {
            get => base.Destination;
            set
            {
                base.Destination = value;
                PlaceImage();
            }
        }

        public override bool Visible
        {
            get => base.Visible;
            set
            {
                base.Visible = value;
                // glimage is assigned only after the base constructor has run, so this override
                // would see null if Visible were set during base construction.
                if (glimage != null)
                    glimage.Visible = value && image != null;
            }
        }

        void PlaceImage()
        {
            // Guards the divisions by Width below. The icon is placed only on a later Image or
            // Destination set, once Width is non-zero.
            if (glimage == null || Width == 0)
                return;
            float h = imageHeightPercent / 100f;
            float w = h * Height / Width;
            float gap = spacingPercent / 100f * Height / Width;
            // Example: imageHeightPercent 80, spacingPercent 10, Height 40, Width 200 give h 0.8,
            // w 0.16 and gap 0.02, so the rectangle is (-0.18, 0.1, 0.16, 0.8). That makes the
            // icon 32 by 32 pixels, 4 pixels left of the text and vertically centred.
            glimage.Destination = new RectangleF(-w - gap, (1 - h) / 2, w, h);
        }
    }
}
