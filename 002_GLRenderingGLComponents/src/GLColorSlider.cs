/*
 * Implements a colour-scale slider made of draggable handles, each with a colour, a track position
 * and a value label, plus a 1024-entry RGBA palette built from them. Xposition is a fraction of
 * the slider width, and the track runs from woffset (0.05) to 0.95. The expression (Xposition −
 * woffset) / wScroll turns a position into a palette fraction or a label value. Dragging clamps a
 * handle between its neighbours, rebuilds the palette, raises ValuesChanged and updates the label
 * after 600 ms; releasing updates all labels. Setting Destination lays the handles out evenly
 * again when the size or aspect ratio changes or a colour was added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using GLRendering.GLComponents.Interfaces;


namespace GLRendering.GLComponents
{
    public class GLColorSlider : GL2DButton
    {
        public delegate void ValuesChangedEventHandler(object sender, System.EventArgs e);
        public event ValuesChangedEventHandler ValuesChanged;
        List<ColorPosition> FixedColors;
        /// <summary>
        /// Each entry is 4 bytes (R, G, B, A), so 4 × 1024 bytes give 1024 entries, with alpha set
        /// to 255 by both palette builders.
        /// </summary>
        public byte[] Palette { get; set; }
        public string Unitmeasure { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        IColorSliderBitmapFactory ColorSliderBitmapFactory;
        float wScroll = 0.9f; //Larghezza della ScrollBar porcentuale
        /// <summary>
        /// This is the margin on each side of the track, (1 − 0.9) / 2 = 0.05, so the track spans
        /// 0.05 to 0.95 of the width.
        /// </summary>
        float woffset;
        private bool _gradient;
        public bool Gradient { get {
                return _gradient;
            } set {
                // Setting the same value skips the palette rebuild and the ValuesChanged event it
                // would raise.
                if (_gradient == value)
                    return;
                _gradient = value;
                RefreshPalette();
            } }
        float hbutton;
        float wbutton;
        ColorPosition SelectedButton;
        bool Down = false;
        bool runningtask = false;
        Task waitingTask;
        bool DestinationInitialized = false;
        RectangleF LastDestination;
        float lastwhratio;
        /// <summary>
        /// Set by AddFixedColor so that the next Destination assignment lays the handles out again
        /// even when the size is unchanged.
        /// </summary>
        bool newFixedColor = false;
        public GLColorSlider(IColorSliderBitmapFactory buttonimagefactory, IMultiRender multirender) : base(multirender)
        {
            _gradient = true;
            woffset = (1 - wScroll) / 2.0f;
            ColorSliderBitmapFactory = buttonimagefactory;
            FixedColors = new List<ColorPosition>();
            Palette = new byte[4 * 1024];
            // SetupDefaultFixedColors must run before SetupButtonsAndText, which wires and adds
            // children only for the handles already in the list.
            SetupDefaultFixedColors();
            SetupButtonsAndText();
            RefreshPalette();
            TouchMove += GLColorSlider_TouchMove;
            TouchOut += GLColorSlider_TouchOut;
            // Releasing and leaving the control both end a drag in the same way.
            TouchUp += GLColorSlider_TouchOut;
        }

        

        private void RefreshPalette()
        {
            if (_gradient)
                CreatePaletteWithGradient();
            else
                CreatePaletteNOGradient();
        }
        public void CreatePaletteWithGradient()
        {
            int Xpal = 0;
            int oldpad = 0;
            for (int i = 1; i < FixedColors.Count; i++)
            {
                ColorPosition first = FixedColors[i - 1];
                // pad is first the cumulative entry index of handle i within 1020 usable entries,
                // then made relative by subtracting oldpad. With the defaults, handle 1 sits at
                // 0.23: (0.23 − 0.05) / 0.9 = 0.2, and 0.2 × 1020 ≈ 204 entries are blended from
                // colour 0 to colour 1. The last handle, at 0.95, reaches 1020 in total. Handles
                // must stay in increasing Xposition order for pad to stay positive.
                int pad = (int)(((FixedColors[i].Xposition - woffset) / wScroll) * ((Palette.Length / 4) - 4));
                pad -= oldpad;
                oldpad = pad + oldpad;
                float[] R = new float[pad];
                float[] G = new float[pad];
                float[] B = new float[pad];
                // Only the two ends are set here; the values between them come from
                // Utility.InterpolaDaA.
                R[0] = first.Color.R;
                R[pad - 1] = FixedColors[i].Color.R;
                G[0] = first.Color.G;
                G[pad - 1] = FixedColors[i].Color.G;
                B[0] = first.Color.B;
                B[pad - 1] = FixedColors[i].Color.B;
                Utility.InterpolaDaA(ref R, 0, (pad - 1));
                Utility.InterpolaDaA(ref G, 0, (pad - 1));
                Utility.InterpolaDaA(ref B, 0, (pad - 1));
                for (int z = 0; z < pad; z++)
                {
                    Palette[Xpal++] = (byte)R[z];
                    Palette[Xpal++] = (byte)G[z];
                    Palette[Xpal++] = (byte)B[z];
                    // Xpal advances four bytes per entry, so after the loop it equals 4 × the
                    // cumulative pad.
                    Palette[Xpal++] = 255;
                }
            }
            // Entries past the last handle take the last colour.
            ColorPosition last = FixedColors[FixedColors.Count - 1];
            // With the default layout, 1020 entries are blended, so the last 4 entries (16 bytes)
            // come from this loop.
            while (Xpal < Palette.Length)
            {
                Palette[Xpal++] = last.Color.R;
                Palette[Xpal++] = last.Color.G;
                Palette[Xpal++] = last.Color.B;
                Palette[Xpal++] = 255;
            }
            if (ValuesChanged != null)
                ValuesChanged(this, new EventArgs());
        }
        public void CreatePaletteNOGradient()
        {
            for (int i = 0; i < Palette.Length; i += 4)
            {
                // Hard steps: each entry takes the first colour whose track fraction (as the labels
                // map it) is at or past this fraction, and entries past the last handle take the
                // last colour.
                float base_ = ((float)i) / ((float)Palette.Length);
                int j = 0;
                // base_ is this entry's fraction, i / 4096. For example, i = 820 gives 0.2002,
                // which is past handle 1's fraction of 0.2, so this entry takes handle 2's colour.
                while (j < FixedColors.Count && base_ > (FixedColors[j].Xposition - woffset) / wScroll)
                    j++;
                if (!(j < FixedColors.Count))
                    j = FixedColors.Count - 1;
                Palette[i] = FixedColors[j].Color.R;
                Palette[i + 1] = FixedColors[j].Color.G;
                Palette[i + 2] = FixedColors[j].Color.B;
                Palette[i + 3] = 255;
            }
            if (ValuesChanged != null)
                ValuesChanged(this, new EventArgs());
        }

        private void SetupDefaultFixedColors()
        {
            FixedColors.Clear();
            // Six handles sit five steps apart: 0.9 / 5 = 0.18, giving positions 0.05, 0.23, 0.41,
            // 0.59, 0.77 and 0.95 across the full track. TextUP alternates, so neighbouring labels
            // sit on opposite sides.
            float step = wScroll / 5;
            Color c;
            c = Color.FromArgb(46, 80, 200);
            AddFixedColor(new ColorPosition(c, 0 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, false));
            c = Color.FromArgb(60, 136, 184);
            AddFixedColor(new ColorPosition(c, 1 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, true));
            c = Color.FromArgb(104, 182, 56);
            AddFixedColor(new ColorPosition(c, 2 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, false));
            c = Color.FromArgb(190, 184, 0);
            AddFixedColor(new ColorPosition(c, 3 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, true));
            c = Color.FromArgb(198, 120, 40);
            AddFixedColor(new ColorPosition(c, 4 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, false));
            c = Color.FromArgb(192, 10, 15);
            AddFixedColor(new ColorPosition(c, 5 * step + woffset, new GL2DButton(multirender), new GLText2D(20, 20, FontType.MEDIUM, GLBase.ColorFactory.FromColor(Color.FromArgb(255, 255, 255, 255)), GLBase.ColorFactory.FromColor(c), multirender, GLBase.ColorFactory.FromColor(Color.White)) { PaddingFactor = 0.7f }, true));
        }

        private void SetupButtonsAndText()
        {
            FixedColors.ForEach(item =>
            {
                // Only the press is wired per handle; moves and releases arrive at the slider
                // itself.
                item.Button.TouchBegan += Button_TouchBegan;
                AddChild(item.Button);
                AddChild(item.Text);
            });
        }

        private void Button_TouchBegan(object sender, TouchEventArgs e)
        {
            Down = true;
            // The handle is found by reference to the pressed button. A sender that is not a
            // handle leaves SelectedButton null, and moves are then ignored.
            SelectedButton = FixedColors.FirstOrDefault(item => item.Button == (GL2DButton)sender);
        }

        private void GLColorSlider_TouchOut(object sender, TouchEventArgs e)
        {
            Down = false;
            SelectedButton = null;
            // Every label is updated at once here, instead of the delayed per-handle update used
            // while dragging.
            UpdateTexts(FixedColors);
        }

        private void UpdateTexts(IEnumerable<ColorPosition> FixedColors)
        {
            SetupTextDestination(FixedColors);
            SetText(FixedColors);
        }

        public void Update()
        {
            UpdateTexts(FixedColors);
        }

        private void GLColorSlider_TouchMove(object sender, TouchEventArgs e)
        {
            if (Down)
            {
                if (SelectedButton != null)
                {
                    float buttonWidth = SelectedButton.Button.Destination.Size.Width;
                    IEnumerable<ColorPosition> colpossx = FixedColors.Where(item => item.Xposition < SelectedButton.Xposition);
                    // The left limit is the nearest handle to the left plus one button width. With
                    // no handle to the left it is woffset − width + width = woffset, so the first
                    // handle stops at 0.05.
                    float colpossx_ = colpossx.Count() > 0 ? colpossx.Max(item => item.Xposition) : woffset - (buttonWidth);
                    IEnumerable<ColorPosition> colposdx = FixedColors.Where(item => item.Xposition > SelectedButton.Xposition);
                    // The right limit is the nearest handle to the right minus one width, or 1 −
                    // woffset = 0.95 for the last handle. Handles therefore stay at least one
                    // button width apart and cannot pass each other, which keeps FixedColors in
                    // position order.
                    float colposdx_ = colposdx.Count() > 0 ? colposdx.Min(item => item.Xposition) : 1f - woffset + (buttonWidth);
                    colpossx_ += buttonWidth;
                    colposdx_ -= buttonWidth;
                    // e.x is taken as a width fraction, in the same units as Xposition.
                    float newPos = e.x;
                    if (newPos < colpossx_)
                        newPos = colpossx_;
                    if (newPos > colposdx_)
                        newPos = colposdx_;
                    SelectedButton.Xposition = newPos;

                    // The button is re-centred on the new position, and its y of (1 − height) / 2
                    // keeps it vertically centred.
                    SelectedButton.Button.Destination = new RectangleF(new PointF(SelectedButton.Xposition - buttonWidth / 2, (1 - SelectedButton.Button.Destination.Height) / 2), SelectedButton.Button.Destination.Size);
                    float Xtextpos = SelectedButton.Button.Destination.Left + (SelectedButton.Button.Destination.Width - SelectedButton.Text.Destination.Width) / 2;
                    // The label is centred on the button and then clamped so it stays within 0 to
                    // 1.
                    if (Xtextpos < 0)
                        Xtextpos = 0;
                    else if (Xtextpos + SelectedButton.Text.Destination.Size.Width > 1)
                        Xtextpos = 1 - SelectedButton.Text.Destination.Size.Width;
                    SelectedButton.Text.Destination = new RectangleF(new PointF(Xtextpos, SelectedButton.Text.Destination.Top), SelectedButton.Text.Destination.Size);
                    RefreshPalette();
                    // The palette follows every move, while the label text waits for the delayed
                    // update.
                    UpdateTextAsync(new ColorPosition[] { SelectedButton });
                    if (ValuesChanged != null)
                        ValuesChanged(this, new EventArgs());
                    SelectedButton.Text.SetMeOnTop();
                }
            }
        }

        /// <summary>
        /// The first call starts a 600 ms delay, and later calls made during it await the same
        /// task, so all label updates queued in that window run together when it ends. Each call
        /// then updates its own handles.
        /// </summary>
        private async void UpdateTextAsync(IEnumerable<ColorPosition> FixedColors)
        {
            if (!runningtask)
            {
                waitingTask = System.Threading.Tasks.Task.Delay(600);
                runningtask = true;
            }
            await waitingTask;
            UpdateTexts(FixedColors);
            runningtask = false;
        }

        private void SetText(IEnumerable<ColorPosition> colpos)
        {
            foreach (ColorPosition c in colpos)
            {
                // For example, with MinValue 0 and MaxValue 100, a handle at 0.5 gives (0.5 −
                // 0.05) / 0.9 × 100 ≈ 50, and the int cast truncates toward zero.
                float valore = MinValue + ((c.Xposition - woffset) / wScroll) * (MaxValue - MinValue);
                c.Text.Text = string.Format("{0} {1}", (int)valore, Unitmeasure);
            }
        }

        public override RectangleF Destination
        {
            get =>  base.Destination;
            set
            {
                base.Destination = value;
                // Before initialization nothing is recorded, so the first assignment after it
                // always rebuilds.
                if (!Initialized)
                    return;
                // The layout is rebuilt on the first call after initialization, on a size or
                // aspect-ratio change, or after AddFixedColor. A move that keeps the size and
                // ratio leaves the dragged positions in place.
                if (!(value.Size == LastDestination.Size && DestinationInitialized && lastwhratio == this.WidthHeightRatio()) || newFixedColor)
                {
                    float count = FixedColors.Count;
                    // Resets the handles and their positions to even spacing, and the palette with
                    // them. With a single colour this divides by zero.
                    float step = wScroll / (count - 1);
                    float index = 0;
                    // Buttons take a third of the slider height, and wbutton divides that by
                    // WidthHeightRatio; for a ratio of 3 this gives 1/3 ÷ 3 = 1/9 of the width.
                    hbutton = 1f / 3f;
                    wbutton = hbutton / this.WidthHeightRatio();
                    // The background bitmap is generated again at WFromPerc(1) × HFromPerc(1)
                    // pixels.
                    this.SetBitmatAndTexture(new BitmapAndTexture(ColorSliderBitmapFactory.GetBackground(new Size((int)WFromPerc(1), (int)HFromPerc(1))), multirender, BitmapAndTexture.BATType._32BIT), true, null, 0);
                    FixedColors.ForEach(item =>
                    {
                        // Positions restart at woffset and advance by step, which drops any
                        // dragged positions; with 6 colours, step is 0.9 / 5 = 0.18.
                        item.Xposition = woffset + step * index++;
                        item.Button.Initialize((int)WFromPerc(wbutton), (int)HFromPerc(hbutton), 0.01f);
                        item.Button.Destination = new RectangleF(item.Xposition - wbutton / 2, (1 - hbutton) / 2, wbutton, hbutton);
                    });
                    SetupTextDestination(FixedColors);
                    // Each button image is drawn in its own handle's colour at the button's pixel
                    // size.
                    FixedColors.ForEach(item => item.Button.SetBitmatAndTexture(new BitmapAndTexture(ColorSliderBitmapFactory.GetImageButton(new Size((int)WFromPerc(wbutton), (int)HFromPerc(hbutton)), Utility.ColorFactory.FromColor(item.Color)), multirender, BitmapAndTexture.BATType._32BIT), true, null, 0));
                    SetText(FixedColors);
                    RefreshPalette();
                }
                DestinationInitialized = true;
                LastDestination = value;
                lastwhratio = this.WidthHeightRatio();
                newFixedColor = false;
            }
        }

        private void SetupTextDestination(IEnumerable<ColorPosition> FixedColors)
        {
            // Labels are three button widths wide and one button height tall.
            float wtext = wbutton * 3;
            FixedColors.ToList().ForEach(fixcol =>
            {
                // With TextUP the label starts at the button's Bottom edge; otherwise it ends 0.01
                // before the Top edge. For example, a Top of 1/3 gives 1/3 − 0.01 − 1/3 = −0.01.
                float YTextPos = fixcol.TextUP ? fixcol.Button.Destination.Bottom : fixcol.Button.Destination.Top - 0.01f - hbutton;
                float xtxt = fixcol.Button.Destination.Left + (fixcol.Button.Destination.Width - wtext) / 2;
                if (xtxt < 0)
                    xtxt = 0;
                else if (xtxt + wtext > 1)
                    xtxt = 1 - wtext;
                fixcol.Text.InitialDestination = new RectangleF(xtxt, YTextPos, wtext, hbutton);
            });
        }

        public void AddFixedColor(ColorPosition colPos)
        {
            FixedColors.Add(colPos);
            // Only handles present when SetupButtonsAndText ran get press handlers and become
            // children; this call only flags a layout rebuild.
            newFixedColor = true;
        }
    }
}
