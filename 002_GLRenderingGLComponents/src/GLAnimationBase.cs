using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GLRendering.GLComponents
{

    /// <summary>
    /// Base class to implement different kind of animation.
    /// One or more GLBase can be added to this animation for drawing a dynamic effect
    /// The library already implements RotoTranslation
    /// </summary>
    public abstract class GLAnimationBase
    {
        /// <summary>
        /// This event will be raised when the animation finish
        /// </summary>
        public event EventHandler AnimationFinished;

        /// <summary>
        /// Percentual states the exactly state whereis the animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="percentual">Percentage (from 0 to 1.0); for example, 0.5 is 50% of the animation</param>
        public delegate void AnimationPercentualEventHanler(object sender, double percentual);

        /// <summary>
        /// Event raised when an animation is generated.
        /// It can be used for example do implement a status bar.
        /// </summary>
        public event AnimationPercentualEventHanler AnimationPercentual;

        /// <summary>
        /// Add a GLBase to be animated
        /// </summary>
        /// <param name="glbase">GLBase to be animated</param>
        public virtual void AddGLBase(GLBase glbase)
        {
            listbase.Add(glbase);
        }

        /// <summary>
        /// Clear all GLBase to be animated
        /// </summary>
        public virtual void ClearGLBases()
        {
            listbase.Clear();
        }

        /// <summary>
        /// Delay in milliseconds between steps.
        /// </summary>
        protected int interval;
        /// <summary>
        /// Percentage added each step; with 0.1 the animation reaches 1.0 after about ten steps.
        /// </summary>
        protected float step;

        protected List<GLBase> listbase = new List<GLBase>();

        /// <summary>
        /// True when not running; starts true so a new animation reports Working as false.
        /// </summary>
        protected bool _bstop = true;

        protected float actualPercentage;

        private Task runningTask;
        /// <summary>
        /// Counts the starts, so a worker left sleeping by Stop ends when a later Start begins another.
        /// </summary>
        private int runs;

        protected bool loop;
        /// <summary>
        /// Value restored to loop when a run ends, because Stop clears loop and a later Start
        /// should loop again.
        /// </summary>
        private bool initialLoop;

        /// <summary>
        /// Held while Run executes, so outside code can take it to change animated objects without
        /// racing a step.
        /// </summary>
        public object LockAnimationRun = new object();

        public GLAnimationBase(int interval, float stepPercentual)
        {
            this.interval = interval;
            this.step = stepPercentual;
        }

        /// <summary>
        /// Start the animation
        /// </summary>
        /// <param name="enableThread">Set to false if you want to manage the thread from outside the animation class.
        /// You can use InternalRun to start the animation then</param>
        public virtual void Start(bool enableThread = true)
        {
            if (Working)
                return;
            // Every start restarts from 0 percent.
            actualPercentage = 0;
            _bstop = false;
            int run = ++runs;
            // With enableThread false nothing runs here; the caller must drive Run itself.
            if (enableThread)
            {
                runningTask = Task.Run(() => InternalRun(run));
            }
        }

        /// <summary>
        /// true when the animation is started
        /// </summary>
        public bool Working
        {
            get
            {
                return !_bstop;
            }
        }

        /// <summary>
        /// Loop will set whether the animation will restart itself after stopping from the actual state.
        /// If you add more than one GLBase, when you stop it, only the GLBAse that is actually running will end, resuming you possibility to start another.
        /// </summary>
        public bool Loop
        {
            get
            {
                return this.loop;
            }
            set
            {
                initialLoop = value;
                this.loop = value;
            }
        }

        /// <summary>
        /// Stops the animation. Its final state depend on where it is running.
        /// </summary>
        public virtual void Stop()
        {
            loop = false;
            _bstop = true;
        }

        private void InternalRun(int run)
        {
            // Each cycle runs one step, reports progress, advances the percentage and sleeps; Run
            // sets _bstop when the end is reached, and a later Start ends this worker.
            while (_bstop == false && run == runs)
            {
                lock (LockAnimationRun)
                {
                    Run();
                }
                AnimationPercentual?.Invoke(this, actualPercentage);
                actualPercentage += step;
                Thread.Sleep(interval);
                // A step that ended the animation restarts it from 0 when looping, unless Stop has
                // cleared loop.
                if (_bstop)
                    if (loop)
                    {
                        actualPercentage = 0;
                        _bstop = false;

                    }
            }
            // AnimationFinished is raised on the worker thread, not the caller's thread.
            loop = initialLoop;
            AnimationFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// This function get the percentage of the animation and draws corresponding to its GLBase. It is used internally, but can be used to let outside the animation class the task of running 
        /// </summary>
        protected abstract void Run();
    }

}
