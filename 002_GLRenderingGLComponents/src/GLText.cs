/*
 * Renders a string to a texture and shows it as a planar element whose pixel size follows the
 * rendered label. The Destination setter records the layout box in initialDestination and, when
 * PercentualProjection is 0, turns it into the pixel limits initialW and initialH. SetText and
 * SetTextStroked draw a label within those limits, optionally framed, reset the base destination
 * to the box and resize the element to the image. The SetString helpers pad the text by a computed
 * space count and then place the element inside its box according to PositionAfterDraw.
 */
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering;
using GLRendering.GLComponents.Interfaces;
using System;
using System.Drawing;
using System.Linq;
using FontType = GLRendering.GLComponents.Interfaces.FontType;
namespace GLRendering.GLComponents
{
    public class GLText : GLBasePlanar
    {
        int spacestoadd;
        FontType FontType;
        float fontsize;
        float bordesize;
        IColor foregroundcolor;
        IColor backgroundcolor;
        public PositionAfterDraw PositionAfterDraw { get; set; }
        IColor bordercolor;
        private bool spaceInQueue = false;
        private string TextWritten;

        IColor frameColor;
        public IColor BorderColor
        {

            get { return bordercolor; }

            set { bordercolor = value; }

        }
        public IColor ForeGroundColor
        {

            get { return foregroundcolor; }

            set { foregroundcolor = value; }

        }    

        /// <summary>
        /// Pixel limits for the label, taken from the constructor and then recomputed by the
        /// Destination setter.
        /// </summary>
        int initialW;
        int initialH;
        public RectangleF initialDestination;

        public IColor FrameColor
        {
            get
            {
                return frameColor;
            }

            set
            {
                frameColor = value;
            }
        }

        public GLText(int Width, int Height, int spacestoadd, FontType FontType, IColor foregroundcolor, IColor backgroundcolor, IMultiRender multirender)
        : base(GLShadersType.GLTextureShader, multirender)
        {
            PositionAfterDraw = PositionAfterDraw.NONE;
            initialH = Height;
            initialW = Width;
            this.Initialize(Width, Height, 0);
            this.spacestoadd = spacestoadd;
            this.FontType = FontType;
            // The pixel height given at construction doubles as the font size passed to label
            // generation.
            this.fontsize = Height;
            this.foregroundcolor = foregroundcolor;
            this.backgroundcolor = backgroundcolor;
        }

        public void SetBorderParameters(float bordesize,IColor bordercolor)
        {
            this.bordesize = bordesize;
            this.bordercolor = bordercolor;
        }
        IVector3 initialMediumPoint;
        public override System.Drawing.RectangleF Destination
        {
            get
            {
                return base.Destination;
            }

            set
            {
                //revert thec change in size and depedancy from text
                if (this.PercentualProjection == 0)
                {
                    // Without a father, the destination is read against a full-size parent of 1 by
                    // 1.
                    float fatherw=1;
                    float fatherh =1;
                    if (Father!= null)
                    {
                        fatherw = this.Father.Outsidedestination.Width;
                        fatherh = this.Father.Outsidedestination.Height;
                    }
                    if (fatherh != 0)
                        if (fatherw != 0)
                        {
                            // Pixel limits are the destination's share of the father's outside
                            // size; for example, a height of 0.5 in a father 0.4 tall converts 0.2
                            // of the render height.
                            initialH = (int)this.Multirender.HFromPerc(value.Height * fatherh);
                            initialW = (int)this.Multirender.WFromPerc(value.Width * fatherw);
                            ChangeSize(initialW, initialH);
                        }
                }


                this.initialDestination = value;
                base.Destination = value;
                // Captured after base.Destination, so it reflects the new box.
                this.initialMediumPoint = this.MediumPointInside;
            }
        }

        public void ChangeDestinationPosition(PointF location)

        {
            // Moves the element while keeping its current size, and records the result as the new
            // box without recomputing the pixel limits.
            base.Destination = new RectangleF(location.X, location.Y, base.Destination.Width, base.Destination.Height);
            this.initialDestination = base.Destination;
        }

        public bool SpaceInQueue
        {
            get
            {
                return spaceInQueue;
            }

            set
            {
                spaceInQueue = value;
            }
        }

        /// <summary>
        /// set the string written in the buffere
        /// </summary>
        /// <param name="text"></param>
        /// <param name="spacetoadd"></param>
        public void SetText(string text, int spacetoadd = 0)
        {
            this.TextWritten = text;
            // The label is generated within initialW by initialH, with spaceInQueue passed
            // through.
            ILabel label = UtilityDomain.GenerateLabelMaxWidth(this.initialW, this.initialH, text, spacetoadd, FontType, this.fontsize, foregroundcolor, backgroundcolor, this.spaceInQueue);


            IImage labelimage = UtilityDomain.GetImageFromLabel(label);


            BitmapAndTexture bat;

            if (frameColor != null)
            {
                // The framed copy replaces the label image, and the unframed one is disposed once
                // the copy exists.
                var framedimage = UtilityDomain.SetFrameBorderOnImage(labelimage, this.frameColor);
                labelimage.Dispose();

                labelimage = framedimage;

            }
            // Restores the layout box through base.Destination, bypassing this class's setter so
            // the pixel limits stay the same, before the element is resized to the image.
            base.Destination = this.initialDestination;
            ChangeSize(labelimage.Size.Width, labelimage.Size.Height);
            bat = new BitmapAndTexture(labelimage, Multirender, BitmapAndTexture.BATType._32BIT);

            SetBitmatAndTexture(bat);
        }

        /// <summary>
        /// set the string written in the buffere
        /// </summary>
        /// <param name="text"></param>
        /// <param name="spacetoadd"></param>
        public void SetTextStroked(string text, int spacetoadd = 0)
        {
            this.TextWritten = text;
            // Same flow as SetText, except that the label and its border label are generated
            // together and merged into one image; spaceInQueue is not used here.
            UtilityDomain.GenerateStrokedLabelsMaxWidth(this.initialW, this.initialH, text, spacetoadd, FontType, this.fontsize, this.bordesize,this.bordercolor, foregroundcolor, backgroundcolor, out ILabel label,out ILabel labelBorder);
            IImage labelimage = UtilityDomain.GetImageFromLabels(label,labelBorder);

            BitmapAndTexture bat;

            if (frameColor != null)
            {
                var framedimage = UtilityDomain.SetFrameBorderOnImage(labelimage, this.frameColor);
                labelimage.Dispose();

                labelimage = framedimage;

            }
            base.Destination = this.initialDestination;
            ChangeSize(labelimage.Size.Width, labelimage.Size.Height);
            bat = new BitmapAndTexture(labelimage, Multirender, BitmapAndTexture.BATType._32BIT);

            SetBitmatAndTexture(bat);
        }


        private void DestinationRepositioning()
        {
            float fatherw = 1;
            float fatherh = 1;
            if (Father != null)
            {

                // The father's size is used only when both sides are non-zero; otherwise the share
                // stays relative to 1 by 1.
                if (Father.Outsidedestination.Width != 0)
                    if (Father.Outsidedestination.Height !=0)
                    {
                        fatherw = this.Father.Outsidedestination.Width;
                        fatherh = this.Father.Outsidedestination.Height;
                    }
            }
            // Converts the new pixel size back into a share of the father.
            var wperc = Multirender.WToPerc(Width) / fatherw;
            var hperc = Multirender.HToPerc(Height) / fatherh;
            // Every anchor keeps the bottom edge of the current destination; LEFT keeps the left
            // edge, RIGHT the right edge and CENTRAL the horizontal centre. NONE leaves the
            // destination as SetText set it.
            switch (this.PositionAfterDraw)
            {
                case PositionAfterDraw.NONE:
                    break;
                case PositionAfterDraw.LEFT:
                    base.Destination = new RectangleF(Destination.Location.X, Destination.Location.Y + Destination.Height - hperc,
                        wperc, hperc);
                    break;
                case PositionAfterDraw.RIGHT:
                    base.Destination = new RectangleF(Destination.Right - wperc, Destination.Location.Y + Destination.Height - hperc,
                        wperc, hperc);
                    break;
                case PositionAfterDraw.CENTRAL:
                    base.Destination = new RectangleF(Destination.Location.X + (Destination.Width - wperc) / 2, Destination.Location.Y + Destination.Height - hperc,
                        wperc, hperc);
                    break;
            }
      
        }

        public void SetStringInGlText(String str,int minimumcharacters, string queueString = "")
        {

            string s = str + queueString;
            // Padding is half the shortfall, in whole characters; for example, "abc" with a
            // minimum of 10 gives 3, and a string longer than the minimum gives a negative value,
            // which is passed on unchanged.
            int space = (minimumcharacters - s.Length) / 2;
            SetText(s, space);
            DestinationRepositioning();

        }

        public void SetStringInGlTextStroked(String str, int minimumcharacters, string queueString = "")
        {

            string s = str + queueString;
            int space = (minimumcharacters - s.Length) / 2;
            SetTextStroked(s, space);
            DestinationRepositioning();

        }



        public void SetNumericInGlText(double number, int minimumcharacters, string queueString = "")
        {

            // Rounded to 2 decimals before padding; unlike the string helpers, the element is not
            // repositioned afterwards.
            string s = Math.Round(number, 2) + queueString;
            int space = (minimumcharacters - s.Length) / 2;
            SetText(s, space);

        }


        public void SetNumericInGlTextStroked(IColor bordercolor, double number, int minimumcharacters, string queueString = "")
        {
            string s = Math.Round(number, 2) + queueString;
            int space = (minimumcharacters - s.Length) / 2;
            // The foreground becomes white and stays white for later draws, not only for this one.
            this.ForeGroundColor = Utility.ColorFactory.FromColor(Color.White);
            this.BorderColor = bordercolor;
            SetTextStroked(s, space);
        }
    }
}
