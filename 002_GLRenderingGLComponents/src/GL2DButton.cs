using GLComponents.Models;
using System;
using System.Drawing;
using System.Linq;

namespace GLRendering.GLComponents
{

    /// <summary>
    /// A button is a GlBasePlanar that can consume a bitmap defined by BitmapAndTexture of _24BIT type. It cam have different state that can be managed by its BitmapAndTexture.
    /// It automatically overrall all GL2DObject and only the last click is valid to all objects behind too.
    /// </summary>
    public class GL2DButton : GLBasePlanar
    {

        private GLUniform _uYMinVisible;
        private GLUniform _uYMaxVisible;
        private GLUniform _uXMinVisible;
        private GLUniform _uXMaxVisible;



        /// <summary>
        /// Initilize a GLBasePlanar with the basic shader to use image (GLTextureShaderWithRectLimit)
        /// </summary>
        /// <param name="multirender"></param>
        public GL2DButton(IMultiRender multirender) : base(GLShadersType.GLTextureShaderWithRectLimit, multirender)
        {
            // Drawn flat, without projection, culling or depth test, and over other objects.
            PercentualProjection = 0;
            EnableCulling = false;
            depthTestEnable = false;
            AlwaysOnTop = true;
            _uYMinVisible = new GLUniform(GLParameterHelper.YMINVISIBLE);
            _uYMaxVisible = new GLUniform(GLParameterHelper.YMAXVISIBLE);
            _uXMinVisible = new GLUniform(GLParameterHelper.XMINVISIBLE);
            _uXMaxVisible = new GLUniform(GLParameterHelper.XMAXVISIBLE);
            // Visible area starts as the whole texture (0 to 1 on both axes), matching the shader
            // limits.
            _uYMinVisible.Value_float = 0;
            _uYMaxVisible.Value_float = 1;
            _uXMinVisible.Value_float = 0;
            _uXMaxVisible.Value_float = 1;
            ExtraUniforms.Add(_uYMinVisible);
            ExtraUniforms.Add(_uYMaxVisible);
            ExtraUniforms.Add(_uXMinVisible);
            ExtraUniforms.Add(_uXMaxVisible);
        }

        /// <summary>
        /// Each visible limit is stored here and pushed to its shader uniform on set.
        /// </summary>
        float yminVisible = 0;

        /// <summary>
        /// This property defines the minimum height to be visible from the Texture. Range: from 0 to 1
        /// </summary>
        public virtual float YminVisible
        {
            get
            {
                return yminVisible;
            }
            set
            {

                yminVisible = value;
                _uYMinVisible.Value_float = yminVisible;
            }
        }

        float ymaxVisible = 1;

        /// <summary>
        /// This property defines the maximum height to be visible from the Texture. Range: from 0 to 1
        /// </summary>
        public virtual float YmaxVisible
        {
            get
            {
                return ymaxVisible;
            }
            set
            {
                ymaxVisible = value;
                _uYMaxVisible.Value_float = ymaxVisible;
            }
        }


        float xminVisible = 0;

        /// <summary>
        /// This property defines the minimum width to be visible from the Texture. Range: from 0 to 1
        /// </summary>
        public virtual float XminVisible
        {
            get
            {
                return xminVisible;
            }
            set
            {

                xminVisible = value;
                _uXMinVisible.Value_float = xminVisible;
            }
        }

        float cmaxVisible = 1;

        /// <summary>
        /// This property defines the maximum width to be visible from the Texture. Range: from 0 to 1
        /// </summary>
        public virtual float XmaxVisible
        {
            get
            {
                return cmaxVisible;
            }
            set
            {
                cmaxVisible = value;
                _uXMaxVisible.Value_float = cmaxVisible;
            }
        }

        /// <summary>
        /// Divides by each ancestor's destination height until the button's container, turning a
        /// fraction of the parent into a fraction of the child; a zero height gives infinity.
        /// </summary>
        float GetmultpliedH(GLBase gb, float value)
        {
            if (gb.Father != FatherContainer)
                return GetmultpliedH(gb.Father, value / gb.Destination.Height);
            else return value;
        }

        float GetmultpliedW(GLBase gb, float value)
        {
            if (gb.Father != FatherContainer)
                return GetmultpliedW(gb.Father, value / gb.Destination.Width);
            else return value;

        }

        /// <summary>
        /// This procedure assigns YmaxVisible to all childs asuring that they are always in the same position as before, even when the button is unvisible.
        /// </summary>
        /// <param name="ymax"></param>
        public void SetYMaxAlsoChilds(float ymax)
        {
            var filho = ChildTree.Where(item => item is GL2DButton && item != this).Cast<GL2DButton>();
            foreach (var item in filho)
            {
                // Distance from the child's bottom to the parent's new visible bottom, as a
                // fraction of the parent's height; with ymax 1 and equal bottoms it is 0, so the
                // child's ymax stays 1.
                float floath = (item.Outsidedestination.Bottom - (Outsidedestination.Bottom - (1.0f - ymax) * Outsidedestination.Height)) / Outsidedestination.Height;
                floath = 1 - GetmultpliedH(item, floath);
                item.YmaxVisible = floath;
            }
            YmaxVisible = ymax;
        }

        /// <summary>
        /// This procedure assigns YminVisible to all childs, assuring that they are always in the same position as before, even when the button is unvisible.
        /// </summary>
        /// <param name="ymin"></param>
        public void SetYMinAlsoChilds(float ymin)
        {
            var filho = ChildTree.Where(item => item is GL2DButton && item != this).Cast<GL2DButton>();
            foreach (var item in filho)
            {
                // Offset from the child's top to the parent's new visible top, as a fraction of
                // the parent's height.
                float td = (Outsidedestination.Top + ymin * Outsidedestination.Height - item.Outsidedestination.Top);
                float floath = td / Outsidedestination.Height;
                floath = GetmultpliedH(item, floath);
                item.YminVisible = floath;
            }
            YminVisible = ymin;
        }

        /// <summary>
        /// This procedure assigns XmaxVisible to all childs asuring that they are always in the same position as before, even when the button is unvisible.
        /// </summary>
        /// <param name="xmax"></param>
        public void SetXMaxAlsoChilds(float xmax)
        {
            var filho = ChildTree.Where(item => item is GL2DButton && item != this).Cast<GL2DButton>();
            foreach (var item in filho)
            {
                float floath = (item.Outsidedestination.Right - (Outsidedestination.Right - (1.0f - xmax) * Outsidedestination.Width)) / Outsidedestination.Width;
                floath = 1 - GetmultpliedW(item, floath);
                item.XmaxVisible = floath;
            }
            XmaxVisible = xmax;
        }
        /// <summary>
        /// This procedure assigns XminVisible to all childs, assuring that they are always in the same position as before, even when the button is unvisible.
        /// </summary>
        /// <param name="xmin"></param>
        public void SetXMinAlsoChilds(float xmin)
        {
            var filho = ChildTree.Where(item => item is GL2DButton && item != this).Cast<GL2DButton>();
            foreach (var item in filho)
            {
                float td = (Outsidedestination.Left + xmin * Outsidedestination.Width - item.Outsidedestination.Left);
                float floath = td / Outsidedestination.Width;
                floath = GetmultpliedW(item, floath);
                item.XminVisible = floath;
            }
            XminVisible = xmin;
        }

        BitmapAndTexture lastbat;

        public BitmapAndTexture GetLastBat()
        {
            return lastbat;
        }

        public override void SetBitmatAndTexture(BitmapAndTexture bat, bool RemoveLast = true, string TextureParam = null, int index = 0)
        {
            // Setting the same texture again does nothing, so the previous one is not removed.
            if (lastbat == bat)
                    return;
            lastbat = bat;
            base.SetBitmatAndTexture(bat, RemoveLast, TextureParam, index);
        }

        public override RectangleF Destination
        {
            get => base.Destination; set
            {
                base.Destination = value;
                // A new size discards the saved unrotated vertices; rotation is reapplied from the
                // new ones.
                InitialVertexpoints = null;
                if (pointsRotated)
                    RotatePoints(lastangle);
            }
        }

        float[] InitialVertexpoints { get; set; }

        bool pointsRotated = false;
        float lastangle = 0;

        public unsafe void RotatePoints(float angledeg)
        {
            pointsRotated = true;
            lastangle = angledeg;
            var vertexBuffer_Buffer = vertexBuffer.Buffer;

            // Unrotated vertices are saved once, so repeated rotations start from the original
            // shape rather than adding up.
            if (InitialVertexpoints == null)
            {
                InitialVertexpoints = new float[vertexBuffer.Size];
                for (int i = 0; i < vertexBuffer.Size; ++i)
                    InitialVertexpoints[i] = vertexBuffer_Buffer[i];
            }
            angledeg = GLBase.OTK.DegreesToRadians(angledeg);
            // Six vertices of three floats each (two triangles) are rotated; z is left alone.
            RotatePoint(vertexBuffer_Buffer, 0, angledeg);

            RotatePoint(vertexBuffer_Buffer, 3, angledeg);
            RotatePoint(vertexBuffer_Buffer, 6, angledeg);
            RotatePoint(vertexBuffer_Buffer, 9, angledeg);
            RotatePoint(vertexBuffer_Buffer, 12, angledeg);
            RotatePoint(vertexBuffer_Buffer, 15, angledeg);
            vertexBuffer.IsDirty = true;

        }
        private unsafe void RotatePoint(float* points, int offset, float angle)
        {
            if (InitialVertexpoints == null)
                return;
            float x = InitialVertexpoints[offset];
            float y = InitialVertexpoints[offset + 1];
            x = x - MediumPoint.X;
            // y is divided by the width-height ratio before rotating and multiplied back after, so
            // the shape does not skew on a non-square screen.
            y = (y - MediumPoint.Y) / Multirender.WidthHeightRatio;

            float xresult = (float)(x * Math.Cos(angle) - y * Math.Sin(angle));
            float yresult = (float)(y * Math.Cos(angle) + x * Math.Sin(angle)); 
            xresult = xresult + MediumPoint.X;
            yresult = yresult * Multirender.WidthHeightRatio + MediumPoint.Y;
            points[offset] = xresult;
            points[offset + 1] = yresult;

        }

    }
}
