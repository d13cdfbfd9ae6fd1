/*
 * Draws several cones from one set of buffers, one cone per rectangle in destinations, each as its
 * own triangle strip in DrawInfo. Initialize allocates the unmanaged vertex and colour buffers
 * before the base initialization. SetVertexBuffer then writes the cones one after another,
 * alternating apex vertices at ZTopSubCono[j] with rim vertices at ZSubCono[j]. It gives each cone
 * a single green shade with its own random offset.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GLRendering.GLComponents
{
    public class GLConi : GLBase
    {
        protected GLBuffer vertexBuffer;
        protected GLBuffer colorBuffer;
        private GLUniform colorBufferToOverWrite;
        GLUniform bOverWriteColor;
        RectangleF[] destinations;
        int NConi;
        float[] ZSubCono;
        float[] ZTopSubCono;
        public GLConi(int npointsXCono, RectangleF[] destinations, float[] ZSubCono, float[] ZTopSubCono, IMultiRender multirender) : base(GLShadersType.GLColorShader, multirender)
        {
            enableCulling = false;
            frontFaceCulling = false;
            this.ShadowMappingEnabled = true;
            base.Alpha = 1;
            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            colorBuffer = new GLBuffer(4, GLParameterHelper.COLOR);
            extraBuffers = new List<GLBuffer>();
            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(colorBuffer);
            this.destinations = destinations;
            NConi = destinations.Length;
            // Every cone gets the same vertex count, (npointsXCono + 1) × 2, which is why later
            // code reads the count from DrawInfo[0].
            for (int i = 0; i < NConi; i++)
                DrawInfo.Add(new DrawInfo() { DrawMode = DrawMode.TRIANGLES_STRIP, VertexNumber = (npointsXCono + 1) * 2 });
            this.ZSubCono = ZSubCono;
            this.ZTopSubCono = ZTopSubCono;
            bOverWriteColor = new GLUniform(GLParameterHelper.OVERWRITE_COLOR) { Value_float = 0 };
            ExtraUniforms.Add(bOverWriteColor);
            colorBufferToOverWrite = new GLUniform(GLParameterHelper.COLOR_TO_OVERWRITE);
            ExtraUniforms.Add(colorBufferToOverWrite);
        }

        public unsafe void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            // The size comes from DrawInfo, so it covers all cones; for example, 3 cones of 18
            // vertices give 3 × 18 × 2 × 3 = 324 floats. The buffers are allocated here rather
            // than in the constructor, so Initialize must run before SetVertexBuffer.
            vertexBuffer.Size = 3 * this.DrawInfo[0].VertexNumber * 2 * DrawInfo.Count;
            vertexBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * vertexBuffer.Size);
            colorBuffer.Size = 4 * this.DrawInfo[0].VertexNumber * 2 * DrawInfo.Count;
            colorBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * colorBuffer.Size);
            base.Initialize(SourceWidth, SourceHeight, Z);
        }

        protected override void SetTextureBuffer()
        {
        }
        protected unsafe override void SetVertexBuffer()
        {
            // Xvertex keeps counting across cones, so cone j's data begins at j × vertexNumber × 3
            // floats.
            int Xvertex = 0;
            var vertexNumber = DrawInfo[0].VertexNumber;
            for (int j = 0; j < NConi; j++)
            {
                double destinationX2 = destinations[j].Height / 2;
                double destinationY2 = destinations[j].Width / 2;
                // The rim radius is the mean of the half-width and half-height; a 0.2 × 0.1
                // rectangle gives (0.1 + 0.05) / 2 = 0.075.
                double normal = (destinationY2 + destinationX2) / 2;
                // Half of vertexNumber is the number of rim points, and the spacing is chosen so they cover
                // one full turn: (vertexNumber / 2 - 1) * split = 2π, so the last rim point meets the
                // first.
                double split = (4 * Math.PI) / (vertexNumber - 2);
                float* vertbuff = vertexBuffer.Buffer;
                // The rectangle's Left and Top are scaled by this object's Destination size, while
                // its Width and Height are added unscaled.
                float xcentral = Destination.Left + ((destinations[j].Left * Destination.Width) + (destinations[j].Width / 2));
                float ycentral = Destination.Top + ((destinations[j].Top * Destination.Height) + (destinations[j].Height / 2));
                // Each pass emits an apex vertex and then a rim vertex, so the strip alternates
                // apex and rim and every triangle spans the apex and two neighbouring rim points.
                for (int i = 0; i < vertexNumber / 2; i++)
                {
                    //Central
                    vertbuff[Xvertex++] = xcentral;
                    vertbuff[Xvertex++] = ycentral;
                    vertbuff[Xvertex++] = ZTopSubCono[j];
                    //Factor
                    vertbuff[Xvertex++] = xcentral + (float)(normal * Math.Cos(split * i));
                    vertbuff[Xvertex++] = ycentral + (float)(normal * Math.Sin(split * i));
                    vertbuff[Xvertex++] = ZSubCono[j];
                }
            }
            Xvertex = 0;
            for (int h = 0; h < NConi; h++)
            {
                float* colBuf = colorBuffer.Buffer;
                // One random offset from 0 to 49 per cone is added to red and green, so all
                // vertices of a cone share a shade while cones differ. rand is static and shared
                // by all instances.
                float rnd = rand.Next() % 50;
                for (int i = 0; i < vertexNumber; i++)
                {
                    colBuf[Xvertex++] = (8 + rnd) / 255;
                    colBuf[Xvertex++] = (118 + rnd) / 255;
                    colBuf[Xvertex++] = 10f / 255;
                    colBuf[Xvertex++] = 1;
                }
            }
            vertexBuffer.IsDirty = true;
            colorBuffer.IsDirty = true;
        }
        private static Random rand = new Random();
    }
}
