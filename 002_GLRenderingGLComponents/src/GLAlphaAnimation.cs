/*
 * Fades a set of GLBase objects from StartAlpha to FinalAlpha as GLAnimationBase's worker raises
 * actualPercentage each cycle, and shows or hides them depending on whether the final alpha is
 * above zero.
 */
namespace GLRendering.GLComponents
{
    /// <summary>
    /// Animation class to change the transparency of each GLBase added to its list
    /// </summary>
    public class GLAlphaAnimation : GLAnimationBase
    {
        public float StartAlpha { get; set; } = 0.0f;

        public float FinalAlpha { get; set; }

        public GLAlphaAnimation(int interval, float stepPercentual) : base(interval, stepPercentual)
        { }

        /// <summary>
        /// Adds each member of glbase.ChildTree rather than glbase by itself, skipping members
        /// already listed, so adding overlapping trees does not fade an object twice per pass.
        /// </summary>
        public override void AddGLBase(GLBase glbase)
        {
            foreach (GLBase childs in glbase.ChildTree)
                if (!listbase.Contains(childs))
                    listbase.Add(childs);
        }

        public void Reset()
        {
            foreach (GLBase gb in listbase)
            {
                gb.Alpha = StartAlpha;
                gb.Visible = true;
            }

        }

        public override void Start(bool enableThread = true)
        {
            foreach (GLBase gb in listbase)
            {
                gb.Visible = true;
            }
            // Objects are made visible even when the animation is already running; only a stopped
            // animation resets alpha to StartAlpha and starts a new run.
            if (Working)
                return;

            foreach (var box in listbase)
            {
                box.Alpha = StartAlpha;
                box.Visible = true;
            }
            base.Start(enableThread);
        }

        protected override void Run()
        {
            foreach (GLBase gb in listbase)
            {//Crescendo
                // When FinalAlpha equals StartAlpha the fading-out branch is taken, and since
                // alpha is already at FinalAlpha the run stops on its first pass.
                if (FinalAlpha > StartAlpha)
                {
                    gb.Alpha = Utility.InterpolaDaA(StartAlpha, FinalAlpha, actualPercentage);
                    if (gb.Alpha >= FinalAlpha)
                    {
                        gb.Alpha = FinalAlpha;
                        // A fade that ends at zero hides the objects, for example a fade-out with
                        // FinalAlpha 0.
                        if (FinalAlpha <= 0)
                            gb.Visible = false;
                        else
                            gb.Visible = true;
                        // Setting _bstop makes InternalRun end the worker, or restart from 0 when
                        // Loop is on.
                        _bstop = true;
                    }
                }
                else//Decrescendo
                {
                    gb.Alpha = Utility.InterpolaDaA(StartAlpha, FinalAlpha, actualPercentage);
                    if (gb.Alpha <= FinalAlpha)
                    {
                        gb.Alpha = FinalAlpha;
                        if (FinalAlpha <= 0)
                            gb.Visible = false;
                        else
                            gb.Visible = true;
                        _bstop = true;
                    }

                }
                // Any object left with some opacity is shown again, whatever the branches above
                // decided.
                if (gb.Alpha > 0)
                    gb.Visible = true;

            }
        }

    }
}
