/*
 * Builds a textured vertical wall around the border of a row-major height grid. SetSurface takes
 * the heights, ElaborateSurface walks the grid edge in one closed loop, and AddCouplePoints emits
 * two vertices for each edge cell: one at the map's minimum altitude and one at the cell's height,
 * each with texture coordinates. SetSurface then sizes two unmanaged float buffers from that
 * vertex count and copies the lists into them, so the result draws as a single triangle strip.
 * Width, Height and Destination must be set before SetSurface, and the surface must hold at least
 * Width * Height values.
 */
using GLComponents.Models;
using GLRendering.GLComponents;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App3.Domain.GLExtension
{
    public class GLContorno : GLBase
    {
        List<IVector3> listBuffer;
        List<IVector2> listBufferT;
        protected GLBuffer vertexBuffer = null;
        protected GLBuffer textureBuffer = null;
        private float[] surface = null;
        int points = 0;
        float XXScaleFactor = 1;
        float YYScaleFactor = 1;
        bool surfaceSet = false;
        /// <summary>
        /// Highest z seen by AddCouplePoints; it starts at -1111 so the first value replaces it.
        /// </summary>
        public float zmax = -1111;
        /// <summary>
        /// Running sum of every z passed to AddCouplePoints; dividing it by points gives the
        /// average stored in Z. Neither is reset by ElaborateSurface, so both keep accumulating
        /// across calls.
        /// </summary>
        float zz;

        public GLContorno(IMultiRender multirender) : base(GLShadersType.With_Texture, multirender)
        {
            // Culling is off so both faces of the wall are drawn.
            this.frontFaceCulling = false;
            this.vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            this.textureBuffer = new GLBuffer(2, GLParameterHelper.TEXTURE_POSREF);
            this.extraBuffers = new List<GLBuffer>();
            this.ExtraBuffers.Add(vertexBuffer);
            this.ExtraBuffers.Add(textureBuffer);
            this.drawInfo.Add(new DrawInfo() { DrawMode = DrawMode.Triangles_Strip });
        }

        public override void Dispose()
        {
            if (disposed)
                return;
            if (Multirender != null)
            {
                Multirender.AddBufferToDelete(textureBuffer);
                Multirender.AddBufferToDelete(vertexBuffer);
            }
            
            base.Dispose();
        }

        public unsafe void SetSurface(float[] surface)
        {
            // Maps grid column x to texture u = x / Width, so with Width 4 the last column gets u
            // = 0.75.
            XXScaleFactor = 1f / Width;
            YYScaleFactor = 1f / Height;
            this.surface = surface;
            ElaborateSurface();
            this.drawInfo[0].VertexNumber = listBuffer.Count;

            // Sizes count floats, and the allocation multiplies by 4 bytes per float. For example,
            // 18 vertices need 54 floats, which is 216 bytes.
            this.vertexBuffer.Size = 3 * (this.drawInfo[0].VertexNumber);
            this.vertexBuffer.Buffer = (float*)Marshal.AllocHGlobal(4 * this.vertexBuffer.Size);

            this.textureBuffer.Size = 2 * (this.drawInfo[0].VertexNumber);
            this.textureBuffer.Buffer = (float*)Marshal.AllocHGlobal(4 * this.textureBuffer.Size);
            
            // Set before the fill calls, because they return early while this flag is false.
            surfaceSet = true;
            SetTextureBuffer();
            SetVertexBuffer();
        }

        protected override unsafe void SetTextureBuffer()
        {
            // Guards calls made before SetSurface, when the lists and unmanaged buffers do not
            // exist yet.
            if (!surfaceSet)
                return;
            float* buffer1 = this.textureBuffer.Buffer;
            int index1 = 0;
            for (int iter2 = 0; iter2 < listBufferT.Count; ++iter2)
            {
                buffer1[index1++] = listBufferT[iter2].X;
                buffer1[index1++] = listBufferT[iter2].Y;
            }

        }

        protected override unsafe void SetVertexBuffer()
        {

            if (!surfaceSet)
                return;
            float* buffer1 = this.vertexBuffer.Buffer;
            int index1 = 0;
            for (int iter2 = 0; iter2 < listBuffer.Count; ++iter2)
            {
                buffer1[index1++] = listBuffer[iter2].X;
                buffer1[index1++] = listBuffer[iter2].Y;
                buffer1[index1++] = listBuffer[iter2].Z;
            }

        }

        public void ElaborateSurface()
        {

            listBuffer = new List<IVector3>();
            listBufferT = new List<IVector2>();
            // The loops cover the top row left to right, then the right column downward, then the
            // bottom row right to left stopping before column 0, then the left column up to row 0,
            // which closes the loop at the start corner. This gives 2W + 2H - 1 couples, so W 3
            // and H 2 give 9 couples and 18 vertices.
            int width2 = Width - 1;
            int height2 = Height - 1;
            for (int iter1 = 0; iter1 < Width; ++iter1)
            {
                float zpos1 = surface[iter1];
                AddCouplePoints(iter1, 0, iter1, 0, Map.ActualMap.Altitudes.MinScreenPoint, zpos1);
            }
            for (int iter1 = 0; iter1 < Height; ++iter1)
            {
                // The row-major index x + Width * y, with x = Width - 1, picks the last cell of
                // each row.
                float zpos1 = surface[width2 + Width * iter1];
                AddCouplePoints(width2, iter1, width2, iter1, Map.ActualMap.Altitudes.MinScreenPoint, zpos1);
            }
            for (int iter1 = Width - 1; iter1 > 0; iter1--)
            {
                float zpos1 = surface[iter1 + Width * height2];
                AddCouplePoints(iter1, height2, iter1, height2, Map.ActualMap.Altitudes.MinScreenPoint, zpos1);
            }
            for (int iter1 = Height - 1; iter1 >= 0; iter1--)
            {
                float zpos1 = surface[Width * iter1];
                AddCouplePoints(0, iter1, 0, iter1, Map.ActualMap.Altitudes.MinScreenPoint, zpos1);
            }
        }

        protected void AddCouplePoints(float xpos1, float ypos1, float xpos2, float ypos2, float zpos1, float zpos2)
        {
            zz += zpos2;
            zz += zpos1;
            if (zpos1 > zmax)
                zmax = zpos1;
            if (zpos2 > zmax)
                zmax = zpos2;
            points += 2;
            Z = zz / points;
            // A grid position maps to the screen as xpos / Width of the destination. With Width 4
            // on a 100-wide destination, column 3 lands at Left + 75.
            float x = Destination.Left + (xpos1 / Width * Destination.Width);
            float y = Destination.Top + (ypos1 / Height * Destination.Height);
            listBuffer.Add(OTK.CreateVector3(x, y, zpos1));
            x = Destination.Left + (xpos2 / Width * Destination.Width);
            y = Destination.Top + (ypos2 / Height * Destination.Height);
            listBuffer.Add(OTK.CreateVector3(x, y, zpos2));

            float tx = xpos1 * XXScaleFactor;
            // v is flipped so that grid row 0 gets v = 1.
            float ty = 1.0f - ypos1 * YYScaleFactor;
            listBufferT.Add(OTK.CreateVector2(tx, ty));
            tx = xpos2 * XXScaleFactor;
            ty = 1.0f - ypos2 * YYScaleFactor;
            listBufferT.Add(OTK.CreateVector2(tx, ty));
        }


        public virtual void AddBitmatAndTexture(BitmapAndTexture bat)
        {
            // Registers the texture under the TEXTURE1 key in the first texture set.
            batBuffers[0].AddBat(new Pair<string, BitmapAndTexture>(GLParameterHelper.TEXTURE1, bat));
        }

    }
}
