/*
 * Extends the animation base with a public start point, an end point and a toCalculate flag that
 * starts as true.
 */
using GLComponents.Models;
using GLRendering.GLComponents;
using static GLRendering.GLComponents.GLRotoTranslationAnimation;

namespace App3.Domain.GLExtension
{
    public class GLCubeCustomAnim : MyGLAnim
    {
        public IVector3 initialpoint,finalpoint;
        public bool toCalculate = true;

        public GLCubeCustomAnim() : base()
        {

        }
    }
}
