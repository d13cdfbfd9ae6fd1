/*
 * Holds a start rectangle and an end rectangle for a position animation, and passes the timer
 * interval and step percentage to the animation base class.
 */
using GLComponents.Models;
using GLRendering.GLComponents;
using System.Drawing;

namespace App3.Domain.GLExtension
{
    public class GLCubePosAniamtion : GLAnimationBase
    {
        RectangleF initial, final;
        public GLCubePosAniamtion(int interval, float stepPercentual, RectangleF initial, RectangleF final) : base(interval, stepPercentual)
        {
            this.initial = initial;
            this.final = final;
        }

        protected override void Run()
        {
            foreach (GLCube gl in listbase)
            {
            }
        }
    }
}
