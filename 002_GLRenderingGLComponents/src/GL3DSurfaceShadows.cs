/*
 * Builds a height-field mesh from a row-major array of heights and draws it with the shadow
 * texture shader, passing the shadow-map and visible-range settings to that shader as uniforms.
 * ElaborateSurface walks the grid in a serpentine order and, through AddCouplePoints, fills
 * managed lists of positions and texture coordinates. AllocateBuffers then sizes unmanaged buffers
 * from those lists and copies the data in, which empties the lists. The surface, Width and Height
 * must be set before ElaborateSurface, and AllocateBuffers must follow it on the OpenGL thread.
 * Shadow state arrives through the overridden ShadowMappingEnabled, MVPLight and
 * ShadowMapTextureID properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using GLComponents.Models;
using MvvmCross;

namespace GLRendering.GLComponents
{
    public class GL3DSurfaceShadows : GLBase
    {
        /// <summary>
        /// Grid step in samples that ElaborateSurface uses for both rows and columns; 1 takes every
        /// sample.
        /// </summary>
        public int Subsample { get; set; } = 1;

        protected List<IVector3> listBuffer;
        protected List<IVector2> listBufferT;
        private List<IVector3> listBufferNormal;
        private float XXScaleFactor = 1;
        private float YYScaleFactor = 1;
        protected GLBuffer vertexBuffer;
        protected GLBuffer textureBuffer;
        private GLUniform lightMVP;

        private float yminVisible = 0;
        private float ymaxVisible = 1;
        private float xminVisible = 0;
        private float cmaxVisible = 1;

        private GLUniform _uYMinVisible;
        private GLUniform _uYMaxVisible;
        private GLUniform _uXMinVisible;
        private GLUniform _UXMaxVisible;

        private GLUniform ShadowmapEnabled;

        /// <summary>
        /// Heights in row-major order with Width samples per row, indexed as column + row * Width,
        /// so it needs at least Width * Height values.
        /// </summary>
        protected float[] surface;
        /// <summary>
        /// Stays false until AllocateBuffers has allocated the unmanaged buffers. The buffer
        /// setters return early while it is false, including when the base Destination or Source
        /// setters call them.
        /// </summary>
        protected bool surfaceSet = false;

        /// <summary>
        /// Running count and sum of every height passed to AddCouplePoints; Z is kept at their
        /// mean.
        /// </summary>
        protected int points;
        protected float zz;
        private int sub = 500;

        /// <summary>
        /// Registers a 3-float position buffer, a 2-float texture buffer and the uniforms. A second
        /// texture queue is added after the base one, so index 1 is the shadow-map slot. The draw
        /// entry holds zero vertices until AllocateBuffers sets the count.
        /// </summary>
        public GL3DSurfaceShadows(IMultiRender multirender) : base(GLShadersType.GLTextureShaderShadow,multirender)
        {
            frontFaceCulling = true;
            depthTestEnable = true;
            vertexBuffer = new GLBuffer(3, GLParameterHelper.VERTEX_POSITION);
            textureBuffer = new GLBuffer(2, GLParameterHelper.TEXTURE_POSREF);

            extraBuffers = new List<GLBuffer>();
            ExtraBuffers.Add(vertexBuffer);
            ExtraBuffers.Add(textureBuffer);

            lightMVP=new GLUniform(GLParameterHelper.LIGHT_MVP_MATRIX);

            batBuffers.Add(new GLBatBufferManager(Multirender) { NBatToRetain=1 });

            _uYMinVisible=new GLUniform(GLParameterHelper.YMINVISIBLE);
            _uYMaxVisible= new GLUniform(GLParameterHelper.YMAXVISIBLE);
            _uXMinVisible = new GLUniform(GLParameterHelper.XMINVISIBLE);
            _UXMaxVisible = new GLUniform(GLParameterHelper.XMAXVISIBLE);
            ShadowmapEnabled = new GLUniform(GLParameterHelper.SHADOWS_ENABLED);

            _uYMinVisible.Value_float = 100;
            _uYMaxVisible.Value_float = 100;
            _uXMinVisible.Value_float = 100;
            _UXMaxVisible.Value_float = 100;
            lightMVP.Value_Matrix4 = OTK.CreateIdentity4();

            ExtraUniforms.Add(ShadowmapEnabled);
            ExtraUniforms.Add(_uYMinVisible);
            ExtraUniforms.Add(_uYMaxVisible);
            ExtraUniforms.Add(_uXMinVisible);
            ExtraUniforms.Add(_UXMaxVisible);
            ExtraUniforms.Add(lightMVP);

            // Sets the shader flag uniform to 0 through the override; the base flag is already
            // false, so no change event fires.
            this.ShadowMappingEnabled = false;

            drawInfo.Add(new DrawInfo() { DrawMode = DrawMode.TRIANGLES_STRIP, VertexNumber = 0 });
        }

        public override bool ShadowMappingEnabled
        {
            get
            {
                return base.ShadowMappingEnabled;
            }
            set
            {
                ShadowmapEnabled.Value_float = value ? 1 : 0;
                base.ShadowMappingEnabled = value;
            }
        }

        public override IMatrix4 MVPLight
        {
            get
            {
                return base.MVPLight;
            }
            set
            {
                // The base constructor assigns MVPLight before this class's fields exist, so
                // lightMVP is null on that first call and the uniform is skipped.
                base.MVPLight = value;
                if (lightMVP != null)
                    lightMVP.Value_Matrix4 = value;
            }
        }

        /// <summary>
        /// A changed ID is wrapped in a VOID BitmapAndTexture and queued in slot 1 under the
        /// shadow-map sampler name. Because that queue retains one entry, the previous entry goes
        /// to the renderer for removal.
        /// </summary>
        public override int ShadowMapTextureID { get => base.ShadowMapTextureID; 
            set
            {
                if (ShadowMapTextureID != value)
                    SetBitmatAndTexture(new BitmapAndTexture(Multirender,BitmapAndTexture.BATType.VOID) { TextureID= value }, true, GLParameterHelper.TEXTURE_SHADOWMAP, 1);
                base.ShadowMapTextureID=value;
            }
        }

        /// <summary>
        /// Repeated calls return at once. Both unmanaged buffers are handed to the renderer before
        /// base.Dispose, which clears Multirender.
        /// </summary>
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
            Multirender=null;
        }

        public virtual void SetSurface(float[] surface)
        {

        }

        /// <summary>
        /// TO CALL ONLY ON OPENGL THREAD
        /// </summary>
        protected virtual unsafe void AllocateBuffers()
        {
            // The count must be read before SetVertexBuffer empties listBuffer. Sizes are in
            // floats at 4 bytes each: 12 vertices give 36 floats (144 bytes) for positions and 24
            // floats (96 bytes) for texture coordinates.
            DrawInfo[0].VertexNumber = listBuffer.Count;

            vertexBuffer.Size = 3 * DrawInfo[0].VertexNumber;
            vertexBuffer.Buffer = (float*)Marshal.AllocHGlobal(4 * vertexBuffer.Size);
            
            textureBuffer.Size = 2 * DrawInfo[0].VertexNumber;
            textureBuffer.Buffer = (float*)Marshal.AllocHGlobal(4 * textureBuffer.Size);
            // This must be set before the two copies, or both would return without writing.
            surfaceSet = true;
            SetTextureBuffer();
            SetVertexBuffer();
        }

        /// <summary>
        /// Writes each coordinate pair as two consecutive floats, then clears the list. A later
        /// call therefore copies nothing and leaves the buffer as it was.
        /// </summary>
        protected override unsafe void SetTextureBuffer()
        {
            if (!surfaceSet) return;

            float* a = textureBuffer.Buffer;
            int n = 0;
            for (int i = 0; i < listBufferT.Count; i++)
            {
                a[n] = listBufferT[i].X;
                a[n + 1] = listBufferT[i].Y;
                n += 2;
            }
            listBufferT.Clear();
        }

        protected override unsafe void SetVertexBuffer()
        {
            if (!surfaceSet) return;

            float* a = vertexBuffer.Buffer;
            int n = 0;
            for (int i = 0; i < listBuffer.Count; i++)
            {
                a[n] = listBuffer[i].X;
                a[n + 1] = listBuffer[i].Y;
                a[n + 2] = listBuffer[i].Z;
                n += 3;
            }
            listBuffer.Clear();
        }

        /// <summary>
        /// Builds one triangle strip. The band between row r and row r + Subsample is swept left to
        /// right, the next band right to left, so the turning column is shared and the strip
        /// continues. Example with Width 3, Height 3 and Subsample 1: band 0 adds columns 0, 1, 2
        /// and band 1 adds columns 2, 1, 0, for 12 vertices. Row 2 fails rows &lt; Height - 1.
        /// Columns past the last multiple of Subsample not above Width - 1 are left out.
        /// </summary>
        public virtual void ElaborateSurface()
        {
            listBuffer = new List<IVector3>();
            listBufferT = new List<IVector2>();
            listBufferNormal = new List<IVector3>();

            int skiprow = Subsample;
            int skipcol = Subsample;
            int nbuf = 0;

            bool rocktoright = true;
            for (int rows = 0; rows < Height - skiprow; rows += skiprow)
            {
                if (rocktoright)
                {
                    while (true)
                    {
                        int dato = nbuf + rows * Width;

                        float z1 = surface[dato];
                        float z2 = surface[dato + Width * skiprow];

                        AddCouplePoints(nbuf, rows, nbuf, rows + skiprow, z1, z2);
                        nbuf += skipcol;
                        // Steps back onto the last valid column so the reverse sweep starts there.
                        if (nbuf > (Width - 1))
                        {
                            nbuf -= skipcol;
                            break;
                        }
                    }
                    rocktoright = false;
                }
                else
                {
                    while (true)
                    {
                        int dato = nbuf + rows * Width;

                        float z1 = surface[dato + Width * skiprow];
                        float z2 = surface[dato];

                        AddCouplePoints(nbuf, rows + skiprow, nbuf, rows, z1, z2);
                        nbuf -= skipcol;
                        if (nbuf < 0)
                        {
                            nbuf += skipcol;
                            break;
                        }
                    }
                    rocktoright = true;
                }
            }
        }

        /// <summary>
        /// Maps fractions 0 to 1 across the grid to the sample at or below that point. Example:
        /// Width 100 and x 0.5 give Nx 50 and X = Left + 0.5 * Destination.Width; x 1 gives 100,
        /// which is clamped to 99. Only the upper ends are clamped.
        /// </summary>
        public IVector3 GetVertexFromBufferF(float x, float y)
        {
            int Nx = (int)(Width * x);
            int Ny = (int)(Height * y);

            if (!(Nx < Width))
                Nx = Width - 1;
            if (!(Ny < Height))
                Ny = Height - 1;

            int Pos = Nx + Ny * Width;

            if (!(Pos < surface.Length))
                Pos = surface.Length - 1;

            float z = surface[Pos];
            float xxx = Destination.Left + (float)Nx / Width * Destination.Width;
            float yyy = Destination.Top + (float)Ny / Height * Destination.Height;
            
            return OTK.CreateVector3(xxx, yyy, z);
        }

        /// <summary>
        /// Appends two vertices and their texture coordinates. Example: with Width 100,
        /// Destination.Left 0 and Destination.Width 2, column 50 maps to X 1. Texture Y is 1 minus
        /// the scaled row, so row 0 gives 1.
        /// </summary>
        protected void AddCouplePoints(float xpos1, float ypos1, float xpos2, float ypos2, float zpos1, float zpos2)
        {
            zz += zpos2;
            zz += zpos1;
            points += 2;
            Z = zz / points;

            float xx = Destination.Left+(xpos1 / Width * Destination.Width);
            
            float yy = Destination.Top+ypos1 / Height * Destination.Height;
            listBuffer.Add(OTK.CreateVector3(xx, yy, zpos1));

            xx = Destination.Left + (xpos2 / Width * Destination.Width);
            yy = Destination.Top + ypos2 / Height * Destination.Height;
            listBuffer.Add(OTK.CreateVector3(xx, yy, zpos2));

            var x = xpos1 * XXScaleFactor;
            var y = 1f - ypos1 * YYScaleFactor;
            listBufferT.Add(OTK.CreateVector2(x, y));
            
            x = xpos2 * XXScaleFactor;
            y = 1f - ypos2 * YYScaleFactor;
            listBufferT.Add(OTK.CreateVector2(x, y));
        }

        /// <summary>
        /// Each setter stores the value and copies it into the matching shader uniform.
        /// </summary>
        public float YminVisible { get => yminVisible; set { yminVisible = value;_uYMinVisible.Value_float = yminVisible; } }
        public float YmaxVisible { get => ymaxVisible; set { ymaxVisible = value; _uYMaxVisible.Value_float = ymaxVisible; } }
        public float XminVisible { get => xminVisible; set { xminVisible = value; _uXMinVisible.Value_float = xminVisible; } }
        public float XmaxVisible { get => cmaxVisible; set { cmaxVisible = value;_UXMaxVisible.Value_float = cmaxVisible; } }
    }
}
