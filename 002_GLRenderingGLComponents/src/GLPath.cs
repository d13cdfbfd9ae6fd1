/*
 * Draws a line strip through a fixed set of points with the colour shader, placing them inside the
 * element's Outsidedestination and alternating two colours from point to point. The constructor
 * allocates unmanaged float buffers for positions and colours and registers two uniforms;
 * SetVertexBuffer refills positions and then colours. A shader flag, set through OverWriteColor,
 * can replace the per-point colours with one colour.
 */
using System;
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    public class GLPath : GLBase
    {
        GLBuffer vertexBuffer;
        GLBuffer colorBuffer;
        GLUniform colorBufferToOverWrite;
		GLUniform bOverWriteColor;

        IVector3[] screenPoints;

        IColor color1;
        IColor color2;

        /// <summary>
        /// When null, the overwrite colour falls back to color1.
        /// </summary>
        public IVector4 ColorToOverWrite { get; set; } = null;

        public unsafe GLPath(IVector3[] screenPoints, IColor color1, IColor color2, IMultiRender multirender) : base(GLShadersType.GLColorShader, multirender)
        {
            this.screenPoints = screenPoints;
            this.color1 = color1;
            this.color2 = color2;

            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);

            colorBuffer = new GLBuffer(4, GLParameterHelper.COLOR);
            int numpoints = this.screenPoints.Length;
            drawInfo.Add(new DrawInfo { DrawMode = DrawMode.LINES_STRIP, VertexNumber = numpoints });
            vertexBuffer.Size = 3 * numpoints;
            // Sizes count floats, so bytes are four times that: 10 points need 30 position floats,
            // 120 bytes.
            vertexBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * vertexBuffer.Size).ToPointer();
            colorBuffer.Size = 4 * numpoints;
            colorBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * colorBuffer.Size).ToPointer();
            extraBuffers = new System.Collections.Generic.List<GLBuffer>();

            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(colorBuffer);

			bOverWriteColor = new GLUniform(GLParameterHelper.OVERWRITE_COLOR);
            // Overwrite is off by default; the OverWriteColor property switches it.
            bOverWriteColor.Value_float = 0;
			ExtraUniforms.Add(bOverWriteColor);

			colorBufferToOverWrite = new GLUniform(GLParameterHelper.COLOR_TO_OVERWRITE);
			ExtraUniforms.Add(colorBufferToOverWrite);
            
		}

        protected override void SetTextureBuffer()
        {

        }

        protected unsafe void SetColorBuffer()
        {
            float* colorB = colorBuffer.Buffer;
            // Without color1, the colour buffer and the overwrite uniform are left as they were.
            if (color1 == null)
                return;

            int counter = 0;
            IColor c = color1;
            foreach (IVector3 p in screenPoints)
            {
                colorB[counter++] = c.R;
                colorB[counter++] = c.G;
                colorB[counter++] = c.B;
                colorB[counter++] = c.A;

                // Alternates per point, color1, color2, color1 and so on, as long as color2's
                // DColor differs from color1's.
                if(c.DColor == color1.DColor)
                    c = color2;
                else
                    c = color1;
            }

            colorBuffer.IsDirty = true;

            if (ColorToOverWrite == null)
                colorBufferToOverWrite.Value_Vector4 = OTK.CreateVector4(color1.R, color1.G, color1.B, color1.A);
            else colorBufferToOverWrite.Value_Vector4 = ColorToOverWrite;
        }

		private bool _OverWriteColor;

        public bool OverWriteColor
        {
            get
            {
                return _OverWriteColor;
            }
            set
            {
                _OverWriteColor = value;
                // The shader receives the flag as a float, 1 or 0.
                if (value)
                    bOverWriteColor.Value_float = 1.0f;
                else bOverWriteColor.Value_float = 0f;
            }
        }

        public override bool PointIsInside(System.Drawing.PointF point, ref float x, ref float y, bool isachild = true)
        {
            // Paths never take touches.
            return false;
        }

        protected override unsafe void SetVertexBuffer()
        {
            float* vertexB = vertexBuffer.Buffer;

            int counter = 0;
            foreach (IVector3 p in screenPoints)
            {
                // Point coordinates are fractions of the destination: Left 0.2, Width 0.5 and p.X
                // 0.4 give vertex x 0.4; Z is used as given.
                vertexB[counter++] = this.Outsidedestination.Left + p.X * this.Outsidedestination.Width;
                vertexB[counter++] = this.Outsidedestination.Top + p.Y * this.Outsidedestination.Height;
                vertexB[counter++] = p.Z;
            }

            vertexBuffer.IsDirty = true;

            // Colours are rewritten each time the vertices are, so both buffers stay in step with
            // the point count.
            SetColorBuffer();
        }
	}
}
