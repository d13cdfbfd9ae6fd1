/*
 * Declares two contracts. IVectorSource is a read-only float sequence accessed by index and
 * bounded by Length. IGLBase is an object drawn by an IMultiRender and linked to it through
 * Multirender. It exposes screen rectangles, rotation, translation and scale vectors, a shader
 * with textures plus extra buffers and uniforms, flags for depth, culling and shadow mapping, and
 * Fire methods paired with events for being added, removed and touched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GLComponents.Models;
using GLRendering.GLComponents;
using App3;

namespace GLRendering.GLComponents {
    /// <summary>
    /// Consumers can walk the values through the indexer and Length without knowing how they are
    /// stored.
    /// </summary>
    public interface IVectorSource {
        float GetFloatValueFromIndex(int index);
        int Length { get; }
    }

    public interface IGLBase
    {
        int Type_generic { get; set; }

        event EventHandler AddedToMultirender;
        void FireAddedToMultirender(EventArgs e);

        event EventHandler ShadowMappingEnableChanged;
        bool ShadowMappingEnabled { get; set; }

        IMatrix4 MVPLight { get; set; }
        int ShadowMapTextureID { get; set; }

        float LineWidth { get; set; }

        void Initialize(int width, int height, float z);

        void Destroy();

        IMultiRender Multirender { get; set; }

        bool AlwaysOnTop { get; set; }

        void SetMeOnTop();

        List<IGLBase> ChildTree { get; }

        RectangleF Destination { get; set; }

        RectangleF Outsidedestination { get; }

        RectangleF Source { get; set; }

        bool Visible { get; set; }
        bool InvisibleTouch { get; set; }
        int ID { get; set; }

        int Width { get; set; }
        int Height { get; set; }
        int Interval { get; set; }
       

        float Step { get; set; }

        #region vertexBuffers
        /// <summary>
        /// Both lists are get-only, so callers add to or clear the returned list rather than
        /// replacing it.
        /// </summary>
        List<GLBuffer> ExtraBuffers { get; }

        List<GLUniform> ExtraUniforms { get; }
        #endregion

        float TouchAreaScale { get; set; }

        bool IsTexturePresent(int index);
        int getNTextures();
        Pair<string, BitmapAndTexture> GetBatAndProgID(int id);

        GLShader ShProgram { get; }

        float Alpha { get; set; }

        List<DrawInfo> DrawInfo { get; set; }

        IVector3 Rotation { get; set; }
        IVector3 Translation { get; set; }
        IVector3 Scale { get; set; }

        IVector3 MediumPoint { get; }

        /// <summary>
        /// Each Distort method takes a value and returns one, which lets an implementation adjust
        /// the projection-view matrix, rotation or translation before it is used.
        /// </summary>
        IMatrix4 DistortProjectionView(IMatrix4 pv);
        IVector3 DistortRotation(IVector3 pv);
        IVector3 DistortTranslation(IVector3 pv);

        float PercentualProjection { get; set; }

        bool DepthTestEnable { get; set; }

        float Z { get; }

        /// <summary>
        /// Returns whether the point hits the object and reports coordinates back through the ref
        /// arguments x and y; isachild defaults to true when omitted.
        /// </summary>
        bool PointIsInside(PointF point, ref float x, ref float y, bool isachild = true);

        IMatrix4 ModelM { get; set; }

        void RemoveFromMR();

        void FireRemovedFromMultirender();
        event EventHandler Removed;

        bool EnableCulling { get;set; }
        bool FrontFaceCulling { get; set; }

        bool TouchPropagate { get; set; }

        //EVENTS

        void FirePanApplied(PanEventArgs e);

        void FireZoomApplied(ZoomEventArgs e);

        void FireTouchBegan(TouchEventArgs e);

        void FireTouchUp(TouchEventArgs e);

        void FireTouchClick(TouchEventArgs e);

        void FireTouchMove(TouchEventArgs e);

        void FireTouchOut(TouchEventArgs e);
        /// <summary>
        /// IGLBase declares Dispose itself but does not inherit IDisposable, so a using statement
        /// cannot take an IGLBase-typed variable directly.
        /// </summary>
        void Dispose();
    }
}
