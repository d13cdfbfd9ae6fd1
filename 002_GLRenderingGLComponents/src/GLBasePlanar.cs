/*
 * Draws a flat textured rectangle as two triangles and swaps its texture while it is pressed. The
 * constructor allocates unmanaged vertex and texture-coordinate buffers and registers them as the
 * extra buffers. SetVertexBuffer fills in the corners of outsidedestination at depth Z, and
 * SetTextureBuffer maps those corners to the texture's corners. When a press begins and a pressed
 * image has been set, a background task puts that image into the first bat buffer every 50 ms
 * under LockMRObj. This continues until touch up or out clears mousedown and puts the normal image
 * back. Dispose hands both buffers to Multirender before the base cleanup.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace GLRendering.GLComponents
{
    public class GLBasePlanar : GLBase
    {
        protected GLBuffer vertexBuffer;
        protected GLBuffer textureBuffer;

        public unsafe GLBasePlanar(GLShadersType shadertype,IMultiRender multirender):base(shadertype,multirender)
        {
            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            textureBuffer = new GLBuffer(2, GLParameterHelper.TEXTURE_POSREF);
            // The quad is two triangles of three vertices each, and this count sizes both buffers
            // below: 3 × 6 = 18 position floats and 2 × 6 = 12 texture floats.
            int verticenumber = 6;
            DrawInfo.Add(new DrawInfo()
            {
                DrawMode = DrawMode.TRIANGLES,
                VertexNumber = verticenumber
            });

            //Alloco la memoria per i vertici
            vertexBuffer.Size = 3 * verticenumber;
            // Size counts floats, so the byte count is sizeof(float) × Size, 72 bytes here.
            vertexBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * vertexBuffer.Size);

            //Alloco la memoria per la texture
            textureBuffer.Size = 2 * verticenumber;
            textureBuffer.Buffer = (float*)Marshal.AllocHGlobal(sizeof(float) * textureBuffer.Size);

            // The list is replaced rather than appended to, so these two buffers, vertex first,
            // are the only extra buffers.
            extraBuffers = new List<GLBuffer>();
            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(textureBuffer);

            //eventi
            TouchBegan += GLBasePlanar_TouchBegan;
            TouchOut += GLBasePlanar_TouchOut1;
            TouchUp += GLBasePlanar_TouchUp;
        }

        private void GLBasePlanar_TouchUp(object sender, TouchEventArgs e)
        {
            // The held loop ends first, before the lock, so it cannot put the held image back
            // afterwards; with no normal image or no held image there is nothing to swap back.
            mousedown = false;
            if (batid == null)
                return;
            if (batidmove == null)
                return;
            lock (LockMRObj)
            {
                batBuffers[0].AddBat(batid);
                batBuffers[0].RemoveBat(false);
            }
        }

        Pair<string, BitmapAndTexture> batidmove = null;

        //ocio al multithread sui cambi di bm
        public virtual void SetBitmatAndTextureTouchMove(BitmapAndTexture bat)
        {
            // The image is keyed by TEXTURE1. The press loop reads this field on each pass, so
            // setting it during a press changes the image from the next pass on. Until it is set,
            // a press does nothing.
            batidmove = new Pair<string, BitmapAndTexture>(GLParameterHelper.TEXTURE1, bat);
        }

        bool mousedown = false;
        private void GLBasePlanar_TouchOut1(object sender, TouchEventArgs e)
        {
            mousedown = false;
            if (batid == null)
                return;
            if (batidmove == null)
                return;
            lock (LockMRObj)
            {
                batBuffers[0].AddBat(batid);
                batBuffers[0].RemoveBat(false);
            }
        }

        private void GLBasePlanar_TouchBegan(object sender, TouchEventArgs e)
        {
            // A second press while the loop still runs must not start another loop.
            if (mousedown)
                return;
            if (batidmove == null)
                return;
            mousedown = true;
            // The loop repeats every 50 ms rather than running once, putting the pressed image
            // back in for as long as mousedown stays true.
            Task.Factory.StartNew(() =>
            {
                while (mousedown)
                {
                    if (batidmove != null)
                    {
                        lock (LockMRObj)
                        {
                            // Checked again under the lock: touch up or out may have put the
                            // normal image back while this pass waited for it.
                            if (!mousedown)
                                break;
                            batBuffers[0].AddBat(batidmove);
                            batBuffers[0].RemoveBat(false);
                        }
                    }
                    System.Threading.Thread.Sleep(50);
                }
            });
        }

        ~GLBasePlanar()
        {
        }
        public override void Dispose()
        {
            // The guard makes a second Dispose a no-op, and both buffers are queued before
            // base.Dispose runs.
            if (disposed)
                return;
            if (Multirender != null)
            {
                Multirender.AddBufferToDelete(textureBuffer);
                Multirender.AddBufferToDelete(vertexBuffer);
            }
            base.Dispose();
        }

        protected override unsafe void SetVertexBuffer()
        {
            float* ptr = vertexBuffer.Buffer;
            int i = 0;
            // The vertex order (L,T),(L,B),(R,T) then (L,B),(R,B),(R,T) must stay in step, vertex
            // for vertex, with the texture coordinates written in SetTextureBuffer.
            ptr[i++] = outsidedestination.Left; ptr[i++] = outsidedestination.Top; ptr[i++] = Z;
            ptr[i++] = outsidedestination.Left; ptr[i++] = outsidedestination.Bottom; ptr[i++] = Z;
            ptr[i++] = outsidedestination.Right; ptr[i++] = outsidedestination.Top; ptr[i++] = Z;

            ptr[i++] = outsidedestination.Left; ptr[i++] = outsidedestination.Bottom; ptr[i++] = Z;
            ptr[i++] = outsidedestination.Right; ptr[i++] = outsidedestination.Bottom; ptr[i++] = Z;
            ptr[i++] = outsidedestination.Right; ptr[i++] = outsidedestination.Top; ptr[i++] = Z;
            vertexBuffer.IsDirty = true;
        }


        private void GLBasePlanar_TouchOut(object sender, TouchEventArgs e)
        {
            
        }

        protected override unsafe void SetTextureBuffer()
        {
            textureBuffer.IsDirty = true;
            float* texptr = textureBuffer.Buffer;
            int j = 0;
            // This matches the vertex order: the left-top corner gets texture (0,0) and the
            // right-bottom corner gets (1,1), so the texture's first row lands on
            // outsidedestination.Top.
            texptr[j++] = 0f; texptr[j++] = 0f;
            texptr[j++] = 0f; texptr[j++] = 1f;
            texptr[j++] = 1f; texptr[j++] = 0f;

            texptr[j++] = 0f; texptr[j++] = 1f;
            texptr[j++] = 1f; texptr[j++] = 1f;
            texptr[j++] = 1f; texptr[j++] = 0f;
        }

    }
}
