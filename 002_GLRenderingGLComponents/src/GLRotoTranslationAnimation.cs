/*
 * Moves, rotates and scales GLBase objects by interpolating between per-object initial and final
 * vectors held in MyGLAnim entries. Run reads actualPercentage for every entry; once it reaches 1
 * each object is set to its final values and FinalVisible, and the run stops. Components whose
 * initial or final vector is null are left untouched.
 */
using GLComponents.Models;
using MvvmCross;
using System.Collections.Generic;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// Perform changes from initial values to the final ones. Each parameter is only performed if it is added as different from null.
    /// All GLBAse of this class will perform the same initial and final values
    /// </summary>
    public class GLRotoTranslationAnimation : GLAnimationBase
    {
        public GLRotoTranslationAnimation(int interval, float stepPercentual) : base(interval, stepPercentual)
        {
            // Final values start as zero translation, zero rotation and unit scale, so an object
            // added without setting them moves toward the origin with no rotation and scale 1.
            IOTK = Mvx.IoCProvider.Resolve<IOTK>();
            finalTranslation = IOTK.CreateVector3(0, 0, 0);
            finalRotation = IOTK.CreateVector3(0, 0, 0);
            finalScale = IOTK.CreateVector3(1, 1, 1);
            mygl = new List<MyGLAnim>();
        }

        public override void Start(bool enableThread = true)
        {
            // Each object is given its InitialVisible state before the run, so an entry with
            // InitialVisible false and FinalVisible true stays hidden until the end.
            foreach (var myanim in mygl)
                myanim.gb.Visible = myanim.InitialVisible;
            base.Start(enableThread);
        }

        IVector3 finalTranslation;

        IVector3 finalRotation;

        IVector3 finalScale;

        IOTK IOTK;

        public IVector3 FinalTranslation
        {
            // Also overwrites the final value of every entry already added, including entries from
            // AddGLAnim, so it can be set before or after adding objects.
            set
            {
                finalTranslation = value;
                foreach (var myanim in mygl)
                    myanim.FinalTranslation = value;
            }
        }

        public IVector3 FinalRotation
        {
            set
            {
                finalRotation = value;
                foreach (var myanim in mygl)
                    myanim.FinalRotation = value;
            }
        }

        public IVector3 FinalScale
        {
            set
            {
                finalScale = value;
                foreach (var myanim in mygl)
                    myanim.FinalScale = value;
            }
        }

        public class MyGLAnim
        {
            public MyGLAnim()
            {
                InitialVisible = true;
                FinalVisible = true;
            }

            /// <summary>
            /// Each entry keeps its own initial and final vectors, while every entry reads the same
            /// shared percentage, so all entries finish in the same pass.
            /// </summary>
            public GLBase gb { get; set; }

            public IVector3 InitialTranslation { get; set; } = null;
            public IVector3 InitialRotation { get; set; } = null;
            public IVector3 InitialScale { get; set; } = null;

            public IVector3 FinalTranslation { get; set; } = null;
            public IVector3 FinalRotation { get; set; } = null;
            public IVector3 FinalScale { get; set; } = null;

            public bool InitialVisible;
            public bool FinalVisible;

            public IVector3 Translation;
            public IVector3 Rotation;
            public IVector3 Scale;

        }

        List<MyGLAnim> mygl;

        public override void AddGLBase(GLBase glbase)
        {
            // Locking this guards mygl between the worker thread's Run and additions or clearing
            // from other threads.
            lock (this)
            {
                // Initial values are read from glbase when it is added, not when the animation
                // starts.
                var myanim = new MyGLAnim()
                {
                    gb = glbase,
                    InitialScale = glbase.Scale,
                    InitialRotation = glbase.Rotation,
                    InitialTranslation = glbase.Translation,
                    FinalScale = finalScale,
                    FinalTranslation = finalTranslation,
                    FinalRotation = finalRotation
                };
                mygl.Add(myanim);
            }
        }

        public void AddGLAnim(MyGLAnim glanim)
        {
            lock (this)
            {
                mygl.Add(glanim);
            }
        }

        public override void ClearGLBases()
        {
            lock (this)
            {
                mygl.Clear();
            }
            // Also clears the base list, which the overridden AddGLBase never fills.
            base.ClearGLBases();
        }

        protected override void Run()
        {
            lock (this)
            {
                foreach (MyGLAnim myances in mygl)
                {
                    if ((myances.InitialTranslation != null) && (myances.FinalTranslation != null))
                        myances.gb.Translation = Utility.InterpolaVec(myances.InitialTranslation, myances.FinalTranslation, actualPercentage);
                    if ((myances.InitialRotation != null) && (myances.FinalRotation != null))
                        myances.gb.Rotation = Utility.InterpolaVec(myances.InitialRotation, myances.FinalRotation, actualPercentage);
                    if ((myances.InitialScale != null) && (myances.FinalScale != null))
                        myances.gb.Scale = Utility.InterpolaVec(myances.InitialScale, myances.FinalScale, actualPercentage);
                    // The final assignment sets the exact end values rather than the last
                    // interpolated ones, then stops the run.
                    if (actualPercentage >= 1)
                    {
                        if (myances.FinalScale != null)
                            myances.gb.Scale = myances.FinalScale;
                        if (myances.FinalTranslation != null)
                            myances.gb.Translation = myances.FinalTranslation;
                        if (myances.FinalRotation != null)
                            myances.gb.Rotation = myances.FinalRotation;

                        myances.gb.Visible = myances.FinalVisible;
                        _bstop = true;
                    }
                }

            }

            // Advances the percentage by step after the pass, in addition to the advance
            // InternalRun makes after it calls Run.
            actualPercentage += step;
        }
    }

}
