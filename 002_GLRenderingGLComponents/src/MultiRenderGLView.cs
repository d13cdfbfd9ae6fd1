/*
 * Declares the enums for screen orientation, interaction status, pan mode and uniform kind,
 * together with IMultiRender. IMultiRender holds the list of IGLBase objects, the camera, the
 * light position, gesture events, conversions between screen percentages and sizes, and methods to
 * add, remove and raise draw objects. A second block of the same namespace adds swipe directions,
 * post-draw positioning modes and the gesture event delegates.
 */
namespace GLRendering.GLComponents {
    using App3;
    using global::GLComponents.Models;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public enum Orientation
    {
        PORTRAIT,
        /// <summary>
        /// PORTAIT is an alias of PORTRAIT (0); LANDSCAPE_LEFT is 1 and LANDSCAPE_RIGHT is 2.
        /// </summary>
        PORTAIT = PORTRAIT,
        LANDSCAPE_LEFT,
        LANDSCAPE_RIGHT
    }

    public enum Status
    {
        LOCKED,
        NONE,
        MOVING,
        ROTATE,
        ZOOM_ROTATING,
        /// <summary>
        /// STATUS_FREE aliases NONE (1), and numbering continues from there: STATUS_NEW is 2 like
        /// MOVING, ON_PROBLEM is 3 like ROTATE, and Loading is 4 like ZOOM_ROTATING, so each pair
        /// compares equal.
        /// </summary>
        STATUS_FREE = NONE,
        STATUS_NEW,
        ON_PROBLEM,
        Loading
    }

    public enum PanMode
    {
        ROTATION,
        TRANSLATION,
        /// <summary>
        /// ROTATION is 0 and TRANSLATION is 1; Translation and PAN alias TRANSLATION, and ROTATE
        /// aliases ROTATION.
        /// </summary>
        Translation = TRANSLATION,
        PAN = TRANSLATION,
        ROTATE = ROTATION

    }

    public enum UniformType
    {
        FLOAT, VECTOR, VECTOR4, MATRIX4, MATRIX3, NONE,
        /// <summary>
        /// VECTOR3 aliases VECTOR (1); NONE is 5.
        /// </summary>
        VECTOR3 = VECTOR
    }

    public interface IMultiRender {
        event ZoomEventHandler ZoomApplied;

        void UnlockStatus();
        CameraView _CameraView { set; get; }
        IVector3 LightPosition { get; }

        Orientation OrientationIsPortait { get; set; }

        PanMode actualPanMode { get; set; }

        List<IGLBase> ListGLBases { get; }

        //METHODS

        void SetupLightPerspective(IVector3 lightPos);
        void Ruota(IVector3 vec);
        /// <summary>
        /// zintersection defaults to null and alsonotinside to false, so both can be omitted.
        /// </summary>
        IVector3 Get3DpositionFromScreenCoordinates(PointF p, IGLBase glbase, float? zintersection=null, bool alsonotinside = false);
        PointF GetScreenCoordinatesFrom3DPosition(IVector4 p, IGLBase glbase);
        Status ActualStatus { get; set; }

        object LockDuringDraw { get; set; }


        //METHODS
        void AddBufferToDelete(GLBuffer glBuffer);

        void AddTextureToRemove(BitmapAndTexture bat);

        void AddTexture(BitmapAndTexture bat);
        void AddBaseRender(IGLBase br);

        /// <summary>
        /// Overload that takes an explicit position in addition to the object to add.
        /// </summary>
        void AddBaseRender(IGLBase br, int position);

        void RemoveBaseRender(IGLBase br);

        float WidthHeightRatio{ get; }

        float NavigationBarSizeperc();

        event PanEventHandler PanGesture;

        event SwipeEventHandler SwipeGesture;

        float WFromPerc(float perc);

        float HFromPerc(float perc);

        float WToPerc(float value);

        float HToPerc(float value);

        void InvokeOnMainThread(Action action);

        float ScreenWidth { get; }
        float ScreenHeight { get; }

        void SetOnTop(IGLBase br);

        float AngleZ { get; }
    }
}

namespace GLRendering.GLComponents
{
    public enum SwipeDirection
    {
        LEFT,
        RIGHT,
        UP,
        DOWN
    }

    public enum PositionAfterDraw
    {
        NONE,
        LEFT,
        CENTRAL,
        RIGHT,
        PercentualDestination,
        PercentualInitialDestination,
        Sustitute,
        WIDTH_EQUAL_TEXTURE,
        POSITIONREMAINWITHOUTSCALING,
        JUSTAFTERIMAGE
    }

    /// <summary>
    /// Each delegate follows the sender plus event-arguments shape, with an argument type specific
    /// to pan, zoom, touch or swipe.
    /// </summary>
    public delegate void PanEventHandler(object sender, PanEventArgs e);

    public delegate void ZoomEventHandler(object sender, ZoomEventArgs e);

    public delegate void TouchEventHandler(object sender, TouchEventArgs e);

    public delegate void SwipeEventHandler(object sender, SwipeEventArgs e);
}
