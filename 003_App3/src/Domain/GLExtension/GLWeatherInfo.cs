/*
 * Shows three icon-and-text cells side by side inside one button: temperature, sunrise and sunset.
 * Initialize creates the cells, and the Destination setter lays them out once they exist. The
 * three setters fill each cell's image and text, so Initialize must run before any of them.
 */
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;

namespace App3.Domain.GLExtension
{
    public class GLWeatherInfo : GL2DButton
    {
        private GLText2DWithImage iconAndTemperature;
        private GLText2DWithImage iconAndSunRise;
        private GLText2DWithImage iconAndSunSet;

        public GLWeatherInfo(IMultiRender multirender) : base(multirender)
        {

        }

        public override void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);

            // Each cell's texture is the full source width and half the source height, with white
            // text on a transparent background.
            this.iconAndTemperature = new GLText2DWithImage(SourceWidth, (int)(SourceHeight * 0.5f),
                FontType.SANS_SERIF_LARGE_BOLD,
                ColorFactory.FromColor(Color.White),
                ColorFactory.FromArgb(0, 0, 0, 0),
                this.Multirender,
                5, 70, null);
            this.iconAndTemperature.PositionAfterDraw = GLRendering.GLComponents.PositionAfterDraw.WIDTH_EQUAL_TEXTURE;

            this.AddChild(this.iconAndTemperature);


            this.iconAndSunRise = new GLText2DWithImage(SourceWidth, (int)(SourceHeight * 0.5f),
                FontType.SANS_SERIF_LARGE_BOLD,
                ColorFactory.FromColor(Color.White),
                ColorFactory.FromArgb(0, 0, 0, 0),
                this.Multirender,
                5, 70, null);
            this.iconAndSunRise.PositionAfterDraw = GLRendering.GLComponents.PositionAfterDraw.WIDTH_EQUAL_TEXTURE;

            this.AddChild(this.iconAndSunRise);

            this.iconAndSunSet = new GLText2DWithImage(SourceWidth, (int)(SourceHeight * 0.5f),
                FontType.SANS_SERIF_LARGE_BOLD,
                ColorFactory.FromColor(Color.White),
                ColorFactory.FromArgb(0, 0, 0, 0),
                this.Multirender,
                5, 70, null);
            this.iconAndSunSet.PositionAfterDraw = GLRendering.GLComponents.PositionAfterDraw.WIDTH_EQUAL_TEXTURE;

            this.AddChild(this.iconAndSunSet);
        }

        public override RectangleF Destination
        {
            get => base.Destination;
            set
            {
                base.Destination = value;

                // Layout runs only when Destination is set after Initialize; an earlier assignment
                // only sets the base rectangle.
                if (this.iconAndTemperature == null)
                    return;

                float offset = 0.01f;

                // Three equal cells with four gaps of 0.01 give (1 − 0.04) / 3 = 0.32, so the
                // cells start at 0.01, 0.34 and 0.67 and the last ends at 0.99.
                float width = (1 - (offset * 4)) / 3;

                // The temperature cell is taller, 0.8 from 0.1, than the sun cells, 0.7 from 0.15;
                // both spans are centered on 0.5.
                this.iconAndTemperature.InitialDestination = new RectangleF(offset, 0.1f, width, 0.8f);
                this.iconAndSunRise.InitialDestination = new RectangleF(this.iconAndTemperature.InitialDestination.Right + offset, 0.15f, width, 0.7f);
                this.iconAndSunSet.InitialDestination = new RectangleF(this.iconAndSunRise.InitialDestination.Right + offset, 0.15f, width, 0.7f);
            }
        }

        public void SetIconAndTemperature(BitmapAndTexture bat, string text)
        {
            this.iconAndTemperature.Image = bat;
            this.iconAndTemperature.Text = text;
        }

        public void SetIconAndSunRise(BitmapAndTexture bat, string text)
        {
            this.iconAndSunRise.Image = bat;
            this.iconAndSunRise.Text = text;
        }

        public void SetIconAndSunSet(BitmapAndTexture bat, string text)
        {
            this.iconAndSunSet.Image = bat;
            this.iconAndSunSet.Text = text;
        }
    }
}
