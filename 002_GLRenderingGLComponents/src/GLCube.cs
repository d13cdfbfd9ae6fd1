/*
 * Builds a cube centred on a point as 36 vertices, six faces of two triangles each, drawn with the
 * texture shader. The constructor allocates unmanaged float arrays for positions and texture
 * coordinates and registers them with the base class. Initialize must run before drawing. It
 * stores the centre and half-size first, because SetVertexBuffer reads them, then calls the base
 * Initialize, fills both buffers and marks them dirty. Every face maps the whole texture from 0 to
 * 1, so the same image appears on all six sides.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GLComponents.Models;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// The cube's geometry depends only on centralPoint and size, and only Initialize sets them.
    /// Until then the position buffer holds whatever the unmanaged allocation contained.
    /// </summary>
    public class GLCube : GLBase
    {
        /// <summary>
        /// Holds three floats per vertex, bound to the vertex position attribute.
        /// </summary>
        protected GLBuffer vertexBuffer;
        /// <summary>
        /// Holds two floats per vertex, bound to the texture coordinate attribute, in the same
        /// vertex order as vertexBuffer.
        /// </summary>
        protected GLBuffer textureBuffer;

        private IVector3 centralPoint;

        /// <summary>
        /// Half the edge length, because every coordinate is the centre plus or minus size. With
        /// size 1 the cube spans 2 units on each axis.
        /// </summary>
        private float size;

        public GLCube(IMultiRender multirender) : base(GLShadersType.GLTextureShader, multirender)
        {
            // Turns off the depth-test and culling flags inherited from GLBase for this shape.
            DepthTestEnable = false;
            enableCulling = false;
            FrontFaceCulling = false;
            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            textureBuffer = new GLBuffer(2, GLParameterHelper.TEXTURE_POSREF);
            // 6 faces × 2 triangles × 3 vertices = 36. There is no index buffer, so shared corners
            // are written once per triangle that uses them.
            int numberofpoints = 6 * 6;
            // A single TRIANGLES draw covers all 36 vertices.
            drawInfo.Add(new DrawInfo() {DrawMode = DrawMode.TRIANGLES, VertexNumber = numberofpoints});

            unsafe
            {
                // 3 × 36 = 108 floats. The allocation is 4 bytes per float, which gives 432 bytes.
                vertexBuffer.Size = 3 * numberofpoints;
                vertexBuffer.Buffer = (float*) Marshal.AllocHGlobal(4 * vertexBuffer.Size).ToPointer();

                // 2 × 36 = 72 floats, which gives 288 bytes.
                textureBuffer.Size = 2 * numberofpoints;
                textureBuffer.Buffer = (float*) Marshal.AllocHGlobal(4 * textureBuffer.Size).ToPointer();
            }

            // Registers both buffers, positions first and then texture coordinates.
            extraBuffers = new List<GLBuffer>();
            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(textureBuffer);
        }

        /// <summary>
        /// Call this after the constructor and before drawing. Calling it again with a new centre
        /// or size rewrites both buffers in place, without allocating again.
        /// </summary>
        public void Initialize(int Width, int Height, IVector3 centralPoint, float size)

        {
            this.centralPoint = centralPoint;
            this.size = size;
            // Uses the base overload, passing the centre's Z as its depth argument.
            Initialize(Width, Height, centralPoint.Z);
            SetTextureBuffer();
            SetVertexBuffer();
        }


        /// <summary>
        /// Stays null until Initialize has run.
        /// </summary>
        public override IVector3 MediumPoint
        {
            get { return centralPoint; }
        }

        /// <summary>
        /// Writes 12 triangles of 6 floats each, 72 floats in total, which fills the buffer
        /// exactly. The values do not depend on centre or size.
        /// </summary>
        protected override unsafe void SetTextureBuffer()
        {
            textureBuffer.IsDirty = true;
            float* ptexturebuffer = textureBuffer.Buffer;
            int count = 0;

            // For each face, the first triangle uses (0,0), (0,1), (1,0) and the second uses
            // (0,1), (1,1), (1,0). Together they cover the unit square. On face1 this puts u along
            // X and v along Y, for example the corner (X−size, Y−size) gets (0,0).
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;


            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            ptexturebuffer[count++] = 0;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 1;
            ptexturebuffer[count++] = 0;

            // By this point count is 72, equal to textureBuffer.Size.
            textureBuffer.IsDirty = true;
        }


        /// <summary>
        /// Writes the corners in the same order as the texture coordinates, three floats per
        /// vertex.
        /// </summary>
        protected override unsafe void SetVertexBuffer()
        {
            //buffer
            float* pvertexbuffer = vertexBuffer.Buffer;
            // Face1 lies on Z+size, face2 on Z−size, face3 on Y+size, face4 on Y−size, face5 on
            // X+size and face6 on X−size. Each is written as two triangles.
            int count = 0;

            //face1
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;
            //2nd triangle of the face1
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            //face2
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;
            //2nd triangle of the face2
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            //face3
            pvertexbuffer[count++] = centralPoint.X - size;
            // With centre (0,0,0) and size 1, face3's first triangle is (−1,1,1), (−1,1,−1),
            // (1,1,1), all on the plane y = 1.
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;
            //2nd triangle of the face3
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            //face4
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;
            //2nd triangle of the face4
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            //face5
            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;
            //2nd triangle of the face5
            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X + size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            //face6
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;
            //2nd triangle of the face6
            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y - size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z - size;

            pvertexbuffer[count++] = centralPoint.X - size;
            pvertexbuffer[count++] = centralPoint.Y + size;
            pvertexbuffer[count++] = centralPoint.Z + size;

            // count is now 108, matching vertexBuffer.Size.
            vertexBuffer.IsDirty = true;
        }
    }
}
