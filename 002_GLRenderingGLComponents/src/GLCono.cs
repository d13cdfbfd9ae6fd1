/*
 * Draws a single cone as one triangle strip over this object's Destination. The constructor
 * allocates unmanaged vertex and colour buffers, and Initialize stores the apex depth.
 * SetVertexBuffer writes alternating apex vertices at ZTop and rim vertices at Z around the
 * rectangle's centre, then colours every vertex with one randomly shifted green.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GLRendering.GLComponents
{
    public class GLCono : GLBase
    {
        private int vertexNumber;
        protected GLBuffer vertexBuffer;
        protected GLBuffer colorBuffer;
        GLUniform bOverWriteColor;
        float ZTop;
        public unsafe GLCono(int npoints, IMultiRender multirender) : base(GLShadersType.GLColorShader, multirender)
        {
            enableCulling = false;
            frontFaceCulling = false;
            ShadowMappingEnabled = true;
            base.Alpha = 1;
            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            colorBuffer = new GLBuffer(4, GLParameterHelper.COLOR);
            extraBuffers = new List<GLBuffer>();
            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(colorBuffer);
            // There are npoints + 1 rim points, each paired with an apex vertex, and the extra
            // point repeats the first to close the ring; for example, npoints 8 gives 18 vertices.
            vertexNumber = (npoints + 1) * 2;
            DrawInfo.Add(new DrawInfo()
            {
                DrawMode = DrawMode.TRIANGLES_STRIP,
                VertexNumber = vertexNumber
            });
            vertexBuffer.Size = 3 * vertexNumber * 2;
            vertexBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * vertexBuffer.Size);
            colorBuffer.Size = 4 * vertexNumber * 2;
            colorBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * colorBuffer.Size);
            bOverWriteColor = new GLUniform(GLParameterHelper.OVERWRITE_COLOR) { Value_float = 0 };
            ExtraUniforms.Add(bOverWriteColor);
        }
        public void Initialize(int SourceWidth, int SourceHeight, float Z,float ZTop)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);
            this.ZTop = ZTop;
        }
        protected override void SetTextureBuffer()
        {
        }
        protected unsafe override void SetVertexBuffer()
        {
            double destinationX2 = Destination.Height / 2;
            double destinationY2 = Destination.Width / 2;
            // The radius is the average of half the width and half the height.
            double normal = (destinationY2 + destinationX2) / 2;
            // With 18 vertices, split is 4π / 16 = π/4, so the 9 rim points sit at 0°, 45°, …
            // 360°, and the last meets the first.
            double split = (4 * Math.PI) / (vertexNumber - 2);
            float* vertbuff = vertexBuffer.Buffer;
            float xcentral = Destination.Left + (Destination.Width / 2);
            float ycentral = Destination.Top + (Destination.Height / 2);
            int Xvert = 0;
            for (int i = 0; i < vertexNumber / 2; i++)
            {
                //Central
                vertbuff[Xvert++] = xcentral;
                vertbuff[Xvert++] = ycentral;
                vertbuff[Xvert++] = ZTop;
                //Factor
                vertbuff[Xvert++] = xcentral + (float)(normal * Math.Cos(split * i));
                vertbuff[Xvert++] = ycentral + (float)(normal * Math.Sin(split * i));
                vertbuff[Xvert++] = Z;
            }
            float* colBuf = colorBuffer.Buffer;
            Xvert = 0;
            // One offset from 0 to 49 per call shifts red and green, so each rebuild can change
            // the shade.
            float rnd = rand.Next() % 50;
            for (int i = 0; i < vertexNumber; i++)
            {
                colBuf[Xvert++] = (51 + rnd) / 255;
                colBuf[Xvert++] = (138 + rnd) / 255;
                colBuf[Xvert++] = 46f / 255f;
                colBuf[Xvert++] = 1;
            }
        }
        private static Random rand = new Random();
    }
}
