/*
 * Implements a play and pause control with a slider track and a knob, and reports the knob
 * position as Progress through ProgressChanged. Setup builds the three children and must run
 * before Destination is assigned, because the Destination setter calls ResizeChilds, which places
 * them. Dragging on the slider and the timed play task both move the knob through MoveKnob, the
 * only code here that computes Progress and raises the event. The play task runs on a thread-pool
 * task and ends when the knob reaches the end of the track or a pause click sets bstop.
 */
using GLRendering;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace GLRendering.GLComponents
{
    public class GLSliderPlayer : GL2DButton
    {


        #region Subclass

        protected GL2DButton playbutton;
        protected GL2DButton slider;
        protected GL2DButton knob;
        BitmapAndTexture Playbat;
        BitmapAndTexture Pausebat;

        protected float hbutton;
        protected float wbutton;
        public bool Play { get; set; }
        /// <summary>
        /// Stop flag read by the play loop: true while idle, cleared by StartPlayTask and set again
        /// by a pause click.
        /// </summary>
        bool bstop = true;

        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

        /// <summary>
        /// per quanto è percorsa la lunghezza del percorso
        /// </summary>
        public float Progress { get; set; }



        public event ProgressEventHandler ProgressChanged;
        #endregion

        #region Constructor
        public GLSliderPlayer(IMultiRender multirender) : base(multirender)
        {

        }
        #endregion

        #region Methods

        public virtual void Setup(BitmapAndTexture playbat, BitmapAndTexture pausebat, BitmapAndTexture silderbat, BitmapAndTexture knobbat)
        {

            this.Playbat = playbat;
            this.Pausebat = pausebat;

            playbutton = new GL2DButton(multirender);
            playbutton.Initialize(playbat.width, playbat.height, 0);
            playbutton.TouchClick += this.Playbutton_TouchClick;
            playbutton.SetBitmatAndTexture(playbat);


            this.AddChild(playbutton);


            slider = new GL2DButton(multirender);
            slider.Initialize(silderbat.width, silderbat.height, 0);
            slider.SetBitmatAndTexture(silderbat);
            this.AddChild(slider);

            knob = new GL2DButton(multirender);
            knob.Initialize(knobbat.width, knobbat.height, 0);
            knob.SetBitmatAndTexture(knobbat);
            this.AddChild(knob);

            slider.TouchMove += Slider_TouchMove;




        }

        public override bool Visible
        {
            get => base.Visible;
            set
            {
                base.Visible = value;
                visible = false;
            }
        }

        private void Slider_TouchMove(object sender, TouchEventArgs e)
        {
            // e.x is scaled by the slider width as a fraction of the track, and half the knob
            // width is subtracted so the knob's centre lands under the touch.
            MoveKnob(slider.Destination.Left + (e.x * slider.Destination.Width) - wbutton / 2);
        }


        public override RectangleF Destination
        {

            set
            {
                base.Destination = value;
                ResizeChilds();
            }
        }

        protected virtual void ResizeChilds()
        {
            hbutton = 1;
            // hbutton fills the full height, and dividing by the aspect ratio makes the play
            // button square; a ratio of 10 gives wbutton 0.1.
            wbutton = this.hbutton / this.WidthHeightRatio();//function of playbutton
            playbutton.Destination = new RectangleF(0, 0, wbutton, hbutton);
            // The track starts at the middle of the play button and runs to the right edge; the
            // knob starts with its left edge there.
            slider.Destination = new RectangleF(wbutton / 2, 0, 1 - wbutton / 2, hbutton);
            knob.Destination = new RectangleF(wbutton / 2, 0, wbutton, hbutton);

        }

        private void Playbutton_TouchClick(object sender, TouchEventArgs e)
        {
            // The icon shows the action the next click will take: pause while playing, play while
            // stopped.
            Play = !Play;
            if (Play)
                playbutton.SetBitmatAndTexture(Pausebat, false);
            else
                playbutton.SetBitmatAndTexture(Playbat, false);
            if (Play)
                this.StartPlayTask();
            else
                bstop = true;
        }

        protected virtual void MoveKnob(float position)
        {
            knob.Destination = new RectangleF(position, 0, wbutton, hbutton);
            // Inverse of the centring in Slider_TouchMove: the knob centre at the track's left
            // edge gives 0 and at its right edge gives 1. For example, a track at 0.05 with width
            // 0.95 and the knob centre at 0.525 gives 0.5.
            Progress = (position + wbutton / 2 - slider.Destination.Left) / slider.Destination.Width;
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressEventArgs(Progress));
        }

        private void StartPlayTask()
        {
            var nsteps = 100f;
            // The full track is crossed in 100 steps, one every 100 ms, so a play from the start
            // takes about 10 seconds.
            var diststep = this.slider.Destination.Width / nsteps;
            this.bstop = false;
            Task.Run(async () =>
            {
                // Stops before a step would push the knob centre past the track end, or as soon as
                // a pause click sets bstop.
                while (this.knob.Destination.Left + this.wbutton / 2 + diststep < this.slider.Destination.Right && !this.bstop)
                {
                    // ProgressChanged is raised from a thread-pool task here, not from the touch
                    // handler's thread.
                    await Task.Run(() => MoveKnob(this.knob.Destination.Left + diststep));
                    await Task.Delay(100);
                }
                // Whether the loop ends or is paused, the knob returns to the start and the play
                // icon is restored, with Play, so the next click plays again.
                MoveKnob(this.slider.Destination.Left - this.wbutton / 2);
                Play = false;
                this.playbutton.SetBitmatAndTexture(this.Playbat, false);
            });
        }

        #endregion
    }
}
