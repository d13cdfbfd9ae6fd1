/*
 * Connects a multi-render GL surface to a map controller by overriding its drawing and gesture
 * hooks. Before each frame it runs at most one queued translation. After each frame it runs every
 * queued post-MVP task and then calls AfterDraw. Zoom, rotation, model transforms and touch
 * down/up are passed on to the controller. Every hook uses the controller, so MapController must
 * be set before drawing or touch handling starts.
 */
using App3.Droid.Activities;
using Java.Lang;
using OpenTK;
using System.Drawing;
using GLRendering;
using GLRendering.GLComponents;
using App3.Domain.Controllers;
using App3.Domain.Views;
using App3.Domain.Controllers.Interfaces;
using App3.Domain.GLExtension;
using Android.Util;
using App3.GLModels;
using static Android.Icu.Text.ListFormatter;
using GLComponents.Models;
using App3.OTKModels;

namespace App3.Droid.GLViews
{
    public class MapMultirenderSurfaceView : MultiRenderSurfaceView
    {
        private GLMapController _mapController = null;
        public GLMapController MapController
        {
            set
            {
                // Also gives the controller to the camera view as its MinThresholdGather, which
                // requires _CameraView to be a GLMapCameraView.
                _mapController = value;
                (_CameraView as GLMapCameraView).MinThresholdGather = _mapController;
            }
        }

        public MapMultirenderSurfaceView(ISizeReceiver context) : base(context) { }

        protected override void BeforeDrawing()
        {
            base.BeforeDrawing();
            // Only one translation is dequeued per frame, so a backlog plays out over successive
            // frames.
            if (_mapController.Translations.Count > 0)
                _mapController.Translations.Dequeue()();
        }
        protected override void AfterDrawing()
        {
            base.AfterDrawing();

            // Unlike translations, this drains the whole queue within the same frame.
            while (_mapController.AfterMVPElaboration.TryDequeue(out var task))
                task();
            _mapController.AfterDraw();
        }

        protected override void Dispose(bool disposing)
        {
            _mapController = null;
            base.Dispose(disposing);
        }
        protected override void ZoomWithTranslation(float scale)
        {
            base.ZoomWithTranslation(scale);
            _mapController.ZoomWithTranslation(scale);
        }
        protected override void Zoom(float scale)
        {
            base.Zoom(scale);
        }

        protected override void ModifyingModel(IGLBase gb, ref Matrix4 Model)
        {
            // Wraps the matrix so the controller can change it, then copies the result back into
            // the ref parameter.
            IMatrix4 matrix = DroidOTK.FromMatrix4(Model);
            _mapController.ModifyingModel(gb, matrix);
            Model = (matrix as DroidMatrix4).Value;
        }

        protected override bool FireTouchDown(PointF p)
        {
            _mapController.StartVis();
            return base.FireTouchDown(p);
        }

        protected override void RuotaZ(float angle)
        {
            // Keeps the angle within ±360 before both base and controller see it: 370 becomes 10,
            // and -370 becomes -10 because C# remainder keeps the sign.
            angle %= 360;
            base.RuotaZ(angle);
            _mapController.RuotaZ(angle);
        }

        protected override bool FireTouchUp(PointF p)
        {
            _mapController.StartInvisThread(selected: false);
            return base.FireTouchUp(p);
        }
    }
}
