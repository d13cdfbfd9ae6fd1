/*
 * Makes GLBase objects blink by setting their alpha straight from the animation percentage, rising
 * from 0 to 1 on one run and falling from 1 to 0 on the next. Loop is on by default, so
 * InternalRun restarts at 0 after each half and the cycle repeats until Stop or the timeout.
 */
using System;

namespace GLRendering.GLComponents
{

    /// <summary>
    /// This animation class add circular transparency animation to the GLBases added to it
    /// </summary>
    public class GLBlinkingAnimation : GLAnimationBase
    {
        DateTime startedtime;
        int timeout = 0;

        public GLBlinkingAnimation(int interval, float stepPercentual) : base(interval, stepPercentual)
        {
            // Assigning through Loop also sets initialLoop, so InternalRun turns looping back on
            // after a timeout or Stop and a later Start blinks again.
            Loop = true;
        }

        /// <summary>
        /// Sets a timeout for this animation. Set to 0 when you don't want to use it.
        /// </summary>
        public int Timeout { set { timeout = value; } }

        /// <summary>
        /// The start time is what the timeout, in seconds, is measured from.
        /// </summary>
        public override void Start(bool enableThread = true)
        {
            startedtime = DateTime.Now;
            base.Start(enableThread);
        }

        /// <summary>
        /// After stopping, one direct pass at percentage 1 while growing leaves every object fully
        /// opaque and visible.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            actualPercentage = 1;
            growing = true;
            loop = false;
            Run();
        }

        private bool growing = true;

        protected override void Run()
        {
            if (timeout != 0)
                if ((DateTime.Now - startedtime).TotalSeconds > timeout)
                {
                    // Forcing percentage 1 while growing with looping off ends this pass at full
                    // alpha, and the worker then ends instead of restarting.
                    actualPercentage = 1;
                    growing = true;
                    loop = false;
                }
            // Snapshotted because growing flips inside the loop; without the copy, objects after
            // the first would take the other branch in the same pass.
            var _growing = growing;

            foreach (GLBase gb in listbase)
            {
                if (_growing)
                {
                    gb.Alpha = actualPercentage;
                    if (actualPercentage >= 1.0f)
                    {
                        gb.Alpha = 1;
                        gb.Visible = true;
                        _bstop = true;
                        growing = false;
                    }
                }
                else
                {
                    gb.Alpha = 1 - actualPercentage;
                    if (actualPercentage >= 1.0f)
                    {
                        gb.Alpha = 0;
                        _bstop = true;
                        growing = true;
                    }
                }
            }
        }


    }
}
