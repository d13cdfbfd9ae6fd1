/*
 * A camera view for a map that keeps the eye between a minimum and a maximum height supplied by an
 * optional IThresholdGather. A single helper builds the view matrix, both for drawing and for
 * checking candidate translations.
 */
using App3.Domain.Controllers.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents;
using System.Drawing;

namespace App3.Domain.GLExtension
{
    public class GLMapCameraView:CameraView
    {
        public IThresholdGather MinThresholdGather { get;set; }
        public override IVector3 CheckTranslationInsideLimits(IVector3 newTranslation)
        {
            // Moves the eye into map space by applying the inverse of the candidate view matrix,
            // so the heights can be looked up at its XY.
            IMatrix4 rototrans = CalculateRotoTranslation(newTranslation, RotationView, AngleZ);
            IVector4 v4 = OTK.Transform(OTK.CreateVector4(EyeX, EyeY, EyeZ, 1), OTK.Invert(rototrans));
            // Without a gatherer no height limit applies. For example, min 1 with an eye at z 0.9
            // lowers Z by 0.4.
            if(MinThresholdGather!=null)
            {
                float min = MinThresholdGather.GetMinimum(new PointF(v4.X, v4.Y));
                float max = MinThresholdGather.GetMaximum(new PointF(v4.X, v4.Y));
                // Keeps a gap of 0.3 above the minimum; if the eye drops below that, the view is
                // moved by the shortfall. Above the maximum, it is moved the other way by the
                // overshoot plus 0.2.
                if (v4.Z<min + 0.3f)
                    newTranslation.Z -= 0.3f + min - v4.Z;
                else if (v4.Z > max)
                    newTranslation.Z += 0.2f + v4.Z - max;
            }
            return newTranslation;
        }

        public override void RotoTranslate()
        {
           View_RotoTranslation=CalculateRotoTranslation(TranslationView, RotationView, AngleZ);
        }

        IMatrix4 CalculateRotoTranslation(IVector3 TranslationView, IVector3 RotationView, float AngleZ)
        {
            // The order is: lift by TranslationView.Z, apply RotationView, turn by AngleZ, then
            // pan in XY.
            IMatrix4 rototrans = OTK.CreateIdentity4();
            OTK.TranslateModel(ref rototrans, OTK.CreateVector3(0, 0, TranslationView.Z));
            OTK.RotateModel(ref rototrans, RotationView);
            OTK.RotateModel(ref rototrans, OTK.CreateVector3(0, 0, AngleZ));
            OTK.TranslateModel(ref rototrans, OTK.CreateVector3(TranslationView.X, TranslationView.Y, 0));
            return rototrans;
        }
    }
}
