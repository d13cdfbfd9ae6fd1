/*
 * Extends the slider player with an info panel stacked below the slider: a tinted background,
 * three colored text rows for altitude, slope and speed, a three-bar level indicator, and up to
 * three plot strips. Setup builds these children once, and ResizeChilds lays them out in relative
 * units starting at y = 1. SetTexts, SetValues and SetGraph fill and reveal them, while the
 * handler for being added to a renderer hides the levels, background and texts again. The plots
 * follow the slider's Progress through MoveKnob. Colors pair up across parts: blue for altitude,
 * green for slope and red for speed.
 */
using App3.Domain.Models.DB;
using App3.Domain.Team;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;
using App3.Domain.sqlite;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace App3.Domain.GLExtension
{
    public class GLSliderPlayerEx : GLSliderPlayer
    {
        private GLText2D altitudeText;

        private GLText2D slopeText;

        private GLText2D speedText;

        private GL2DButton[] glgraphButtons;

        private GLTransparent background;

        private GLLevels glLevels;

        private GLComponents.Interfaces.IColor backgroundColor;

        /// <summary>
        /// Width, vertical gap and row height of the text rows, in the same relative units as
        /// Destination; WFromPerc and HFromPerc turn them into pixels when textures are sized.
        /// </summary>
        float wtext = 1;

        float hoffset = 0.2f;

        float htext = 0.33f;

        /// <summary>
        /// Computed on the first SetTexts call and reused afterwards, so all three rows keep one
        /// size.
        /// </summary>
        private float? fontsize = null;

        /// <summary>
        /// SetValues writes into these same instances, which also sit in glLevels.LevelDetails;
        /// that shared reference is how new values reach the bars.
        /// </summary>
        private LevelDetail levAlt;
        private LevelDetail levSlope;
        private LevelDetail levSpeed;

        public GLSliderPlayerEx(GLComponents.Interfaces.IColor backgroundColor, IMultiRender multirender) : base(multirender)
        {
            this.backgroundColor = backgroundColor;
            // The handler resets the panel each time the player is added to a renderer.
            this.AddedToMultirender += GLSliderPlayerEx_AddedToMultirender;
        }

        public override void Setup(BitmapAndTexture playbat, BitmapAndTexture pausebat, BitmapAndTexture silderbat, BitmapAndTexture knobbat)
        {
            // Starts hidden and drawn on top without depth testing; SetTexts later sizes and shows
            // it.
            background = new GLTransparent(multirender);
            background.PercentualProjection = 0;
            background.EnableCulling = false;
            background.DepthTestEnable = false;
            background.Visible = false;
            background.AlwaysOnTop = true;

            // A 5×5 image filled with backgroundColor serves as the panel's texture.
            background.SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), backgroundColor), multirender, BitmapAndTexture.BATType.TEXTURE), false, null, 0);
            AddChild(background);

            altitudeText = new GLText2D((int)multirender.WFromPerc(wtext), (int)multirender.HFromPerc(htext), FontType.SANS_SERIF_LARGE_BOLD, GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromArgb(0, 0, 0, 0), multirender, ProjectUtility.GetBlueGraphColor());
            this.AddChild(altitudeText);

            speedText = new GLText2D((int)multirender.WFromPerc(wtext), (int)multirender.HFromPerc(htext), FontType.SANS_SERIF_LARGE_BOLD, GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromArgb(0, 0, 0, 0), multirender, ProjectUtility.GetRedGraphColor());
            this.AddChild(speedText);

            slopeText = new GLText2D((int)multirender.WFromPerc(wtext), (int)multirender.HFromPerc(htext), FontType.SANS_SERIF_LARGE_BOLD, GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromArgb(0, 0, 0, 0), multirender, ProjectUtility.GetGreenGraphColor());
            this.AddChild(slopeText);

            // glLevels and glgraphButtons are still null while base.Setup runs, because they are
            // created after this call.
            base.Setup(playbat, pausebat, silderbat, knobbat);

            List<LevelDetail> levelDetails = new List<LevelDetail>();

            // Index gives each bar its slot: altitude 0, slope 1, speed 2, each filled with the
            // same color as its text row.
            levAlt = new LevelDetail()
            {
                Background = new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), ProjectUtility.GetBlueGraphColor()), multirender, BitmapAndTexture.BATType.TEXTURE),
                Index = 0,
            };

            levSlope = new LevelDetail()
            {
                Background = new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), ProjectUtility.GetGreenGraphColor()), multirender, BitmapAndTexture.BATType.TEXTURE),
                Index = 1,
            };

            levSpeed = new LevelDetail()
            {
                Background = new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), ProjectUtility.GetRedGraphColor()), multirender, BitmapAndTexture.BATType.TEXTURE),
                Index = 2,
            };

            levelDetails.Add(levAlt);
            levelDetails.Add(levSlope);
            levelDetails.Add(levSpeed);

            glLevels = new GLLevels(multirender);
            glLevels.LevelDetails = levelDetails;
            AddChild(glLevels);

            this.glgraphButtons = new GL2DButton[3];

            for (int i = 0; i < glgraphButtons.Length; i++)
            {
                this.glgraphButtons[i] = new GL2DButton(multirender);
                this.glgraphButtons[i].Initialize((int)multirender.WFromPerc(wtext), (int)multirender.HFromPerc(htext), 0);
                // A Y scale of -1 mirrors each plot texture vertically.
                this.glgraphButtons[i].Scale = GLBase.OTK.CreateVector3(1, -1, 1);
                this.glgraphButtons[i].InvisibleTouch = true;
                AddChild(glgraphButtons[i]);
            }
        }

        private void GLSliderPlayerEx_Removed(object sender, EventArgs e)
        {
        }
        private void GLSliderPlayerEx_AddedToMultirender(object sender, EventArgs e)
        {
            this.glLevels.Visible = false;
            this.background.Visible = false;
            this.altitudeText.Visible = false;
            this.slopeText.Visible = false;
            this.speedText.Visible = false;
            // Resets the knob to the slider's left end, offset by half the button width.
            this.MoveKnob(this.slider.Destination.Left - wbutton / 2);
        }
        /// <summary>
        /// After the base moves the knob, every plot's XmaxVisible is set to the new Progress, so
        /// the graphs track the knob.
        /// </summary>
        protected override void MoveKnob(float position)
        {
            base.MoveKnob(position);
            foreach (GL2DButton btt in this.glgraphButtons)
                btt.XmaxVisible = this.Progress;
        }
        protected override void ResizeChilds()
        {
            base.ResizeChilds();
            float halfwbutton = wbutton / 2;
            float halfhbutton = hbutton / 2;

            // With hoffset 0.2 and htext 0.33 the rows span 1.2–1.53, 1.73–2.06 and 2.26–2.59,
            // each inset 0.07 from the left.
            altitudeText.InitialDestination = new RectangleF(0.07f, 1 + hoffset, wtext - 0.07f, htext);
            slopeText.InitialDestination = new RectangleF(0.07f, altitudeText.InitialDestination.Bottom + hoffset, wtext - 0.07f, htext);
            speedText.InitialDestination = new RectangleF(0.07f, slopeText.InitialDestination.Bottom + hoffset, wtext - 0.07f, htext);
            // 3 × (0.33 + 0.2) = 1.59 tall from y = 1, so its bottom meets the speed row's bottom
            // at 2.59; SetTexts later replaces this height.
            background.Destination = new RectangleF(0, 1, wtext, 3 * (htext + hoffset));

            // Occupies the right tenth of the width and half the background height, 0.795 with the
            // default values.
            glLevels.Destination = new RectangleF(0.90f, 1, 0.1f, background.Destination.Height / 2);

            // The play button sits just left of the level bars, at half the button size.
            this.playbutton.Destination = new RectangleF(glLevels.Destination.Left - halfwbutton, 1, halfwbutton, halfhbutton);
            foreach (GL2DButton glg in glgraphButtons)
                glg.Destination = new RectangleF(0, speedText.InitialDestination.Bottom, wtext, htext * 3);
        }

        public void SetValues(double speed, double altitude, double slope)
        {
            // Values go into the LevelDetail objects shared with glLevels; the argument order is
            // speed, altitude, slope.
            this.glLevels.Visible = true;
            this.levSpeed.Value = speed;
            this.levAlt.Value = altitude;
            this.levSlope.Value = slope;
        }

        public void SetTexts(string speed, string altitude, string slope)
        {
            // The size is fitted once to one row, using a translated sample label with " km/h"
            // appended, then forced on all rows so they match.
            if (!fontsize.HasValue)
            {
                fontsize = UtilityDomain.GetLabelFontSize(WFromPerc(wtext), HFromPerc(htext), DBLanguageWrapper.Translate("Altitude 20322", 10000) + " km/h", 2, FontType.SANS_SERIF_LARGE_BOLD, HFromPerc(htext));
                this.altitudeText.ForceFontSize(fontsize.Value);
                this.slopeText.ForceFontSize(fontsize.Value);
                this.speedText.ForceFontSize(fontsize.Value);
            }

            // An empty speed drops the third row: the height is 2 × 0.53 + 0.2 = 1.26 instead of 3
            // × 0.53 + 0.2 = 1.79, and the extra hoffset leaves a margin below the last row. Only
            // "" takes this branch.
            if (speed == "")
                this.background.Destination = new RectangleF(0, 1, wtext, 2 * (htext + hoffset) + hoffset);
            else
                this.background.Destination = new RectangleF(0, 1, wtext, 3 * (htext + hoffset) + hoffset);

            this.background.Visible = true;
            this.altitudeText.Visible = true;
            this.slopeText.Visible = true;
            this.speedText.Visible = true;

            this.altitudeText.Text = altitude;
            this.slopeText.Text = slope;

            // speedText was made visible above and is hidden again here for an empty speed,
            // leaving its slot free for the plots.
            if (speed == "")
                this.speedText.Visible = false;
            else
            {
                this.speedText.Visible = true;
                this.speedText.Text = speed;
            }
        }

        public void SetGraph(ValuesPacket[] valuepacket)
        {
            // Pixel size comes from button 0's current Destination, which is whatever ResizeChilds
            // or the last SetGraph assigned, so the plot size depends on call order.
            int widthgraph = (int)WFromPerc(glgraphButtons[0].Destination.Width);
            int heighgraph = (int)HFromPerc(glgraphButtons[0].Destination.Height);

            // All buttons are hidden first, so any beyond valuepacket.Length stay hidden.
            foreach (GL2DButton gl2dButton in this.glgraphButtons)
                gl2dButton.Visible = false;

            RectangleF rectangleF;
            // Three packets start below the speed row at 2.59 + 0.2 = 2.79; otherwise they start
            // where the speed row would be, at 2.06 + 0.2 = 2.26.
            if (valuepacket.Length == 3)
                rectangleF = new RectangleF(0, speedText.InitialDestination.Bottom + hoffset, wtext, htext);
            else
                rectangleF = new RectangleF(0, slopeText.InitialDestination.Bottom + hoffset, wtext, htext);

            for (int i = 0; i < valuepacket.Length; i++)
            {
                IImage image = GeneratePlot(new System.Drawing.Size(widthgraph, heighgraph), valuepacket[i]);
                // Strips stack with no gap: packet i gets top + i × 0.33.
                this.glgraphButtons[i].Destination = new RectangleF(rectangleF.Left, rectangleF.Top + i * rectangleF.Height, rectangleF.Width, rectangleF.Height);
                glgraphButtons[i].SetBitmatAndTexture(new BitmapAndTexture(image, multirender, BitmapAndTexture.BATType.TEXTURE), true, null, 0);
                this.glgraphButtons[i].Visible = true;
            }
        }

        /// <summary>
        /// Each value is scaled with (v - Min) / (Max - Min), so 0 is the minimum and 1 is the
        /// maximum. If Max equals Min, the values are plotted on the baseline. The results are
        /// written back into the packet, along with pointsPath.
        /// </summary>
        private IImage GeneratePlot(System.Drawing.Size size, ValuesPacket valuepacket)
        {
            List<PointF> listpoints = new List<PointF>();
            // The list is attached before it is filled, so the packet ends up with every point
            // added below.
            valuepacket.pointsPath = listpoints;
            valuepacket.interpoletedValues = Utility.Interpolation(valuepacket.ListVvalues.ToArray(), 90);
            double range = valuepacket.MaxValue == valuepacket.MinValue ? 1 : valuepacket.MaxValue - valuepacket.MinValue;
            valuepacket.interpoletedValues[0] = (valuepacket.interpoletedValues[0] - valuepacket.MinValue) / range;
            // Example: Min 100, Max 300 and a value of 200 give 0.5, and with a 60-pixel-tall
            // image y = 30.
            double y = valuepacket.interpoletedValues[0] * size.Height;
            listpoints.Add(new PointF(0, (float)y));
            for (int i = 1; i < valuepacket.interpoletedValues.Length; i++)
            {
                valuepacket.interpoletedValues[i] = (valuepacket.interpoletedValues[i] - valuepacket.MinValue) / range;
                y = valuepacket.interpoletedValues[i] * size.Height;
                // Points are spread evenly as i × width / (n − 1), so the last one lands at the
                // right edge; with n = 4 and width 300, x is 0, 100, 200, 300.
                float x = ((float)size.Width / (valuepacket.interpoletedValues.Length - 1)) * (i);
                listpoints.Add(new PointF(x, (float)y));
            }
            // A closing point at (width, 0) ends the path on the baseline.
            listpoints.Add(new PointF(size.Width, 0));

            // Drawing is delegated to the IGLGraphDomain registered in the MvvmCross container,
            // which receives the packet with its normalized values and points.
            GLComponents.Interfaces.IGLGraphDomain gLGraphDomain = Mvx.IoCProvider.Resolve<GLComponents.Interfaces.IGLGraphDomain>();
            return gLGraphDomain.GeneratePlot(size, valuepacket);
        }
    }
}
