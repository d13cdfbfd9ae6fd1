/*
 * Shows a string as a texture on a child element, GLtext, over a plain background texture, and
 * resizes itself to fit the rendered label within a fixed layout box. The first Destination
 * assigned becomes that box, InitialDestination; later assignments move the element without
 * changing the box. Setting Text or TextBorder stores the string, chooses plain or bordered
 * drawing and calls UpdateBmp. UpdateBmp fits a font size to the box, renders the label,
 * optionally renders a second copy in TouchedColor, and then places the resized element inside the
 * box according to PositionAfterDraw.
 */
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;
using FontType = GLRendering.GLComponents.Interfaces.FontType;
using Rectangle = System.Drawing.Rectangle;

namespace GLRendering.GLComponents
{
    public class GLText2D : GL2DButton
    {
        public int SpaceToAdd { get; set; } = 1;
        public IColor Forecolor { get; set; }
        public IColor Backcolor;
        public int BorderSize { get; set; } = 3;
        public IColor BorderColor { get; set; } = Utility.ColorFactory.FromColor(Color.White);
        public PositionAfterDraw PositionAfterDraw { get; set; } = PositionAfterDraw.LEFT;

        public IColor TouchedColor { get; set; } = null;
        float font;

        FontType FontType;
        GL2DButton GLtext;

        private string text;
        private RectangleF initialDestination;


        public GLText2D(int width, int height,  FontType defaultStringFont, IColor defaultForeColor, IColor defaultBackColor, IMultiRender multirender, IColor borderColor = null) : base(multirender)
        {
            // The element and its text child get the same initial pixel size; UpdateBmp later
            // resizes the element to the label.
            this.Initialize(width, height, 0);
            GLtext = new GL2DButton(Multirender);
            GLtext.Initialize(width, height, 0);
            // The text child covers the whole element until PaddingFactor shrinks it.
            GLtext.Destination = new RectangleF(0, 0, 1, 1);
            this.AddChild(GLtext);
            if (borderColor != null)
                this.BorderColor = borderColor;
            Forecolor = defaultForeColor;
            this.Backcolor = defaultBackColor;
            // The pixel height is kept as the default font size, but UpdateBmp overwrites it by
            // fitting or by the forced size.
            font = height;
            FontType = defaultStringFont;
        }


        public string Text { get
            {
                return text;
            }
            set
            {
                text = value;
                this.drawBrder = false;
                UpdateBmp();
            }
        }

        float _PaddingFactor = 1;
        public float PaddingFactor
        {
            get
            {
                return _PaddingFactor;
            }

            set
            {
                _PaddingFactor = value;
                // Centres the text child scaled by the factor; for example, 0.8 gives a rectangle
                // at 0.1, 0.1 with size 0.8 by 0.8.
                GLtext.Destination = new RectangleF((1 - _PaddingFactor) / 2, (1 - _PaddingFactor) / 2, this.PaddingFactor, this.PaddingFactor);
            }
        }

        public string TextBorder { get
            {
                return text;
            }
            set
            {
                text = value;
                // Shares the same text field as Text; only the drawing mode differs.
                this.drawBrder = true;
                UpdateBmp();
            }
        }

        /// <summary>
        /// draw the text with a border
        /// </summary>
        bool drawBrder = false;
        protected bool FirstDest = true;
        /// <summary>
        /// Once set, every later UpdateBmp uses this size instead of fitting one to the box.
        /// </summary>
        float? ForcedFont = null;
        public void ForceFontSize(float fontforced)
        {
            this.ForcedFont = fontforced;
        }

        public void UpdateBmp()
        {
            // Nothing is drawn until there is text and a renderer.
            if (this.text == null) return;
            if (this.multirender == null) return;
            // The box is turned into pixels through the father when there is one, or through the
            // renderer otherwise. Before any Destination is set, the box is the default empty
            // rectangle, and the Destination assigned at the end of this method then becomes the
            // box.
            float w = Father==null? Multirender.WFromPerc(InitialDestination.Width) :Father.WFromPerc (InitialDestination.Width);
            float h = Father == null ? Multirender.HFromPerc(InitialDestination.Height) : Father.HFromPerc(InitialDestination.Height);

            float fsize = font;
            // The font size is fitted so that the text, with its border width when bordered, fits
            // within w by h, starting from h.
            if (ForcedFont == null)
            {
                if (drawBrder)
                    fsize = UtilityDomain.GetLabelFontSize(w, h, this.text, 0, FontType, h, (float)this.BorderSize);
                else
                    fsize = UtilityDomain.GetLabelFontSize(w, h, this.text, 0, FontType, h);
            }
            else

                fsize = (float)ForcedFont;

            IImage btbitmap;
            if (drawBrder)
            {
                // Labels are drawn on a fully transparent background, so the Backcolor texture of
                // the element shows behind them.
                UtilityDomain.GenerateStrokedLabelsWithFontSize(this.text, FontType, fsize, BorderSize, this.BorderColor, this.Forecolor, GLBase.ColorFactory.FromArgb(0, 0, 0, 0), out ILabel label, out ILabel labelBorder);
                btbitmap = UtilityDomain.GetImageFromLabels(label, labelBorder);
            }
            else
            {
                ILabel label = UtilityDomain.GetLabelWithFontSize(this.text, this.SpaceToAdd, FontType, fsize, this.Forecolor, GLBase.ColorFactory.FromArgb(0, 0, 0, 0));
                btbitmap = UtilityDomain.GetImageFromLabel(label);

            }

            GLtext.SetBitmatAndTexture(new BitmapAndTexture(
                btbitmap
                , Multirender, BitmapAndTexture.BATType._32BIT));
            // A second image in TouchedColor, with the same font size and layout, is set as the
            // text child's touch-move texture.
            if (this.TouchedColor != null)
            {
                if (drawBrder)
                {
                    UtilityDomain.GenerateStrokedLabelsWithFontSize(this.text, FontType, fsize, BorderSize, this.BorderColor, this.TouchedColor, GLBase.ColorFactory.FromArgb(0, 0, 0, 0), out ILabel label, out ILabel labelBorder);
                    btbitmap = UtilityDomain.GetImageFromLabels(label, labelBorder);
                }
                else
                {
                    ILabel label = UtilityDomain.GetLabelWithFontSize(this.text, this.SpaceToAdd, FontType, fsize, this.TouchedColor, GLBase.ColorFactory.FromArgb(0, 0, 0, 0));

                    btbitmap = UtilityDomain.GetImageFromLabel(label);
                }

                GLtext.SetBitmatAndTextureTouchMove(new BitmapAndTexture(
           btbitmap
           , Multirender, BitmapAndTexture.BATType._32BIT));

            }

            // A 5 by 5 image filled with Backcolor serves as the element's own background texture.
            SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), this.Backcolor), multirender, BitmapAndTexture.BATType._32BIT));
            // The element takes the pixel size of the last label rendered, which is the touched
            // copy when TouchedColor is set.
            this.ChangeSize(btbitmap.Size.Width, btbitmap.Size.Height);
            float neww = Father == null ? Multirender.WToPerc(Width): Father.WToPerc(Width);
            float newh = Father == null ? Multirender.HToPerc(Height) : Father.HToPerc(Height);
            // All modes centre vertically in the box; CENTRAL also centres horizontally, RIGHT
            // aligns to the box's right edge, and LEFT aligns to its left edge. For example, a box
            // at X 0.2 with width 0.6 and a new width of 0.2 gives X 0.4 for CENTRAL.
            if (this.PositionAfterDraw==PositionAfterDraw.CENTRAL)
                this.Destination = new RectangleF(this.InitialDestination.X + this.initialDestination.Width / 2 - neww / 2, this.InitialDestination.Y + this.initialDestination.Height / 2 - newh / 2, neww, newh);
            else if (this.PositionAfterDraw == PositionAfterDraw.RIGHT)
                this.Destination = new RectangleF(InitialDestination.Right - neww, InitialDestination.Y + initialDestination.Height / 2 - newh / 2, neww, newh);
            else
                this.Destination = new RectangleF(InitialDestination.X, InitialDestination.Y + initialDestination.Height / 2 - newh / 2, neww, newh);

        }

        public virtual RectangleF InitialDestination
        {
            get
            {
                return initialDestination;
            }
            set
            {
                this.initialDestination = value;
                // Clears FirstDest, so later Destination assignments no longer replace the box.
                this.FirstDest = false;
                base.Destination = value;
            }
        }




        public override RectangleF Destination
        {
            set
            {
                // Only the first assignment, while FirstDest is still true, also records the value
                // as the layout box.
                if (FirstDest)
                    InitialDestination = value;
                base.Destination = value;
            }

            get => base.Destination;
        }

    }





}
