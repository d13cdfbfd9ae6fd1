/*
 * Builds a triangle-strip mesh over the rectangle Destination for a shadow shader. Heights come
 * coarsely from a vector source outside an inner rectangle DestinationMap, and finely from a
 * height map inside it. SetSurface drives the build: ElaborateSurface walks rows top to bottom,
 * GetElevFromPoint gives each sample's height, texture fractions, slope and inside flag, and
 * AddStripeToMesh joins each row to the one before it, resampling so both rows have the same
 * count. AllocateBuffers then copies positions, texture coordinates, accumulated normals, inside
 * flags and slopes into unmanaged buffers. Model or camera changes recompute the model-view
 * matrix, the normal matrix and the light uniforms.
 */
using System;
using GLRendering;
using GLRendering.GLComponents;
using GLComponents.Models;

using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using App3.Domain;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// Extends the base surface with normals, slopes, a per-vertex inside flag and a variable
    /// sample spacing. MapSize, DestinationMap, Destination, SurfaceMap and the base Width and
    /// Height must all be set before SetSurface, since ElaborateSurface and GetElevFromPoint divide
    /// by them.
    /// </summary>
    public class GL3DSurfaceShadowsEx : GL3DSurfaceShadows
    {
        private GLBuffer slopeBuffer;
        private GLBuffer normalBuffer;

        /// <summary>
        /// Set to half of Destination's width whenever Destination is assigned.
        /// </summary>
        GLUniform raggiolimite;

        private GLUniform ModeSelection;		

        private GLUniform MaxZValue;		
        private GLUniform MinZValue;
        
        private GLUniform NormalMatrix;
        private GLUniform LightPos;
        private GLUniform MVMatrix;


        /// <summary>
        /// Running extremes over vertices with a positive inside flag only, reset by SetSurface. If
        /// no vertex is inside, they keep float.MinValue and float.MaxValue, and those values reach
        /// the uniforms.
        /// </summary>
        float maxZ = float.MinValue;
        float minZ = float.MaxValue;

        /// <summary>
        /// One mesh sample. ISInside is 0 outside DestinationMap, 1 inside it and 2 in its border
        /// band. Normal starts at zero and gathers unnormalized face normals from every quad that
        /// touches the sample.
        /// </summary>
        public class PixelInfo
        {

            public IVector3 Position { get; set; }
            public float XText { get; set; }
            public float YText { get; set; }
            public float ISInside { get; set; }
            public float Slope { get; set; }
            public IVector3 Normal { get; set; } = GLBase.OTK.CreateVector3(0, 0, 0);

        }

        public GL3DSurfaceShadowsEx(IMultiRender multirender) : base(multirender)
        {

            listBufferInsideOuside = new List<float>();
            listSlopes = new List<float>();

            this.batBuffers.Add(new GLBatBufferManager(this.Multirender) { NBatToRetain = 1 });
            this.batBuffers.Add(new GLBatBufferManager(this.Multirender) { NBatToRetain = 2 });

            PixelInfoList = new List<Tuple<PixelInfo, PixelInfo>>();
            this.batBuffers.Add(new GLBatBufferManager(this.Multirender) { NBatToRetain = 1 });

            this.shader = Shaderhelper.ShadersRegister[GLShadersType.Map3DShadow];

            TextureChoiseBuffer = new GLBuffer(1, GLParameterHelper.TEXTURE_CHOISE_POSREF);

            normalBuffer = new GLBuffer(3, GLParameterHelper.NORMAL);
            slopeBuffer = new GLBuffer(1, GLParameterHelper.SLOPE);

            this.ExtraBuffers.Add(TextureChoiseBuffer);
            this.ExtraBuffers.Add(slopeBuffer);
            this.ExtraBuffers.Add(normalBuffer);

            this.enableCulling = false;

            // drawInfo starts empty; strips are added to it only by AddStripeToMesh.
            this.drawInfo.Clear();

            raggiolimite = new GLUniform(GLParameterHelper.RaggioLimite);

            MaxZValue = new GLUniform(GLParameterHelper.MAX_Z_VALUE);
            MinZValue = new GLUniform(GLParameterHelper.MIN_Z_VALUE);


            NormalMatrix = new GLUniform(GLParameterHelper.NORMALMATRIX);
            this.MVMatrix = new GLUniform(GLParameterHelper.MV_MATRIX);


            ModeSelection = new GLUniform(GLParameterHelper.MAP_MODE_SELECTION);


            LightPos = new GLUniform(GLParameterHelper.LIGHT_POS);



            this.extraUniforms.Add(this.raggiolimite);


            this.extraUniforms.Add(this.MaxZValue);
            this.extraUniforms.Add(this.MinZValue);


            this.extraUniforms.Add(this.NormalMatrix);
            this.extraUniforms.Add(this.LightPos);
            this.extraUniforms.Add(this.MVMatrix);
            this.extraUniforms.Add(this.ModeSelection);

            // Assigning through the property also sets the ModeSelection uniform.
            this.ViewMode = MapSurfaceViewMode.TextureReal;

            // Both handlers recompute the model-view matrix, the normal matrix and the light
            // position. Until the first such change, LightPos holds the camera eye as set below.
            this.ModelM.ValueChanged += this.ModelM_ValueChanged;
            multirender._CameraView.VIewChanged += _CameraView_VIewChanged;

            LightPos.Value_Vector3 = multirender._CameraView.Eye;


        }

        public override void Dispose()
        {


            // Handlers are removed first, so the camera view no longer holds a reference to this
            // instance or calls RefreshLightPos on it after disposal.
            this.ModelM.ValueChanged -= ModelM_ValueChanged;
            multirender._CameraView.VIewChanged -= _CameraView_VIewChanged;

            base.Dispose();
        }


        private void _CameraView_VIewChanged(object sender)
        {

            RefreshLightPos();

        }

        private void ModelM_ValueChanged(object sender)
        {

            RefreshLightPos();
        }

       

        /// <summary>
        /// mod is the model matrix combined with the camera's final view. The normal matrix is the
        /// inverse transpose of mod, which keeps normals perpendicular to surfaces even when mod
        /// scales unevenly.
        /// </summary>
        void RefreshLightPos()
        {
            var mod = ModelM.Mult(multirender._CameraView.FinalView);


            NormalMatrix.Value_Matrix4 = GLBase.OTK.Transpose(GLBase.OTK.Invert(mod));
            MVMatrix.Value_Matrix4 = mod;

            // When following, the scene light position is extended with w = 1, so translation
            // applies, and is carried through mod. Otherwise the light uniform is the origin.
            if (this.LightFollowingCamera)
                LightPos.Value_Vector3 = GLBase.OTK.CreateVector3(GLBase.OTK.Transform(GLBase.OTK.CreateVector4(multirender.LightPosition, 1), mod));
            else
                LightPos.Value_Vector3 = GLBase.OTK.CreateVector3(0,0,0);
        }


        bool _lightFollowingCamera;

        public bool LightFollowingCamera
        {
            get
            {
                return _lightFollowingCamera;
            }
            set
            {
                // Setting the flag recomputes the light at once, rather than waiting for a camera
                // or model change.
                _lightFollowingCamera = value;

                RefreshLightPos();
            }
        }  


        MapSurfaceViewMode viewMode;

        public MapSurfaceViewMode ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                viewMode = value;

                // The enum's integer value is passed as a tenth; for example, a value of 3 gives
                // 0.3.
                ModeSelection.Value_float = (int)value / 10.0f;

            }
        }


        public override RectangleF Destination
        {
            get => base.Destination;
            set
            {
                // Half the width is taken from the incoming value before the base setter runs.
                raggiolimite.Value_float = value.Width / 2f;
                base.Destination = value;

            }
        }

        /// <summary>
        /// Each texture is registered under its own shader name with a distinct number: shadow map
        /// 1, map 2, paths 3 and palette 4. The paths and shadow-map calls pass true, and the
        /// others pass false.
        /// </summary>
        public void SetMapTexture(BitmapAndTexture bmap)
        {
            this.SetBitmatAndTexture(bmap, false, GLParameterHelper.TEXTUREMAP, 2);
        }





        public void SetPathsTexture(BitmapAndTexture bpaths)
        {
            this.SetBitmatAndTexture(bpaths, true, GLParameterHelper.TEXTUREPATHS, 3);
        }


        public void SetPaletteTexture(BitmapAndTexture batpalette)
        {
            this.SetBitmatAndTexture(batpalette, false, GLParameterHelper.TEXTUREPALETTE, 4);
        }


        public Size MapSize { get; set; }

        public float[] SurfaceMap { get; set; }

        public RectangleF DestinationMap { get; set; }


        protected List<float> listBufferInsideOuside;
        protected List<float> listSlopes;


        List<Tuple<PixelInfo, PixelInfo>> PixelInfoList;


        IVectorSource surfaceSource;

        float[] slopemap;

        /// <summary>
        /// Order matters here. The slope map and the source must be in place before
        /// ElaborateSurface samples them, and AllocateBuffers sizes everything from the drawInfo
        /// that ElaborateSurface fills.
        /// </summary>
        public void SetSurface(IVectorSource surface)
        {

            // Old per-vertex data, strips and height range are cleared before rebuilding.
            PixelInfoList.Clear();
            listSlopes.Clear();
            listBufferInsideOuside.Clear();
            drawInfo.Clear();
            maxZ = float.MinValue;
            minZ = float.MaxValue;

            // GetElevFromPoint reads slopemap with the same index it uses for SurfaceMap, which is
            // clamped only to SurfaceMap's length, so slopemap needs at least that many entries.
            this.slopemap = ProjectUtility.GetSlopeMap();
            this.surfaceSource = surface;

            ElaborateSurface();

            AllocateBuffers();

            
            // The uniforms receive the range only after the mesh build has updated maxZ and minZ.
            MaxZValue.Value_float = maxZ;
            MinZValue.Value_float = minZ;

        }


        GLBuffer TextureChoiseBuffer;
        public void SetCustomShadowMap(BitmapAndTexture bat)
        {
            this.SetBitmatAndTexture(bat, true, GLParameterHelper.TEXTURE_SHADOWMAP, 1);
        }

        /// <summary>
        /// Every strip contributes VertexNumber vertices, so nvert is the total. For example, two
        /// strips of 40 columns give nvert = 160, a 480-float position buffer and 640 bytes for the
        /// inside flags.
        /// </summary>
        protected override unsafe void AllocateBuffers()
        {



            int nvert = 0;
            foreach (var r in drawInfo)
                nvert += r.VertexNumber;


            this.vertexBuffer.Size = 3 * nvert;
            // Sizes are counted in floats, while AllocHGlobal takes bytes, hence 4 bytes per
            // float.
            vertexBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * vertexBuffer.Size);


            this.textureBuffer.Size = 2 * nvert;
            textureBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * textureBuffer.Size);



            normalBuffer.Size = 3 * nvert;
            normalBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * normalBuffer.Size);


            // surfaceSet is raised before the fills, because SetTextureChoiseBuffer and
            // SetSlopeBuffer return without writing while it is false.
            surfaceSet = true;



            this.SetTextureBuffer();
            this.SetVertexBuffer();


            SetNormalBuffer();



            this.TextureChoiseBuffer.Size = nvert;
            TextureChoiseBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * TextureChoiseBuffer.Size);


            this.slopeBuffer.Size = nvert;
            slopeBuffer.Buffer = (float*)System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * slopeBuffer.Size);

            this.SetTextureChoiseBuffer();

            this.SetSlopeBuffer();


        }

        /// <summary>
        /// Writes each pair in the order it was added, previous-row sample first, matching the
        /// zigzag order of the strip vertices. Normals are written as accumulated; they are not
        /// normalized here.
        /// </summary>
        unsafe void SetNormalBuffer()
        {
            var NormalBuffer = normalBuffer.Buffer;
            int k = 0;

            foreach (var p in this.PixelInfoList)
            {
                NormalBuffer[k++] = p.Item1.Normal.X;
                NormalBuffer[k++] = p.Item1.Normal.Y;
                NormalBuffer[k++] = p.Item1.Normal.Z;


                NormalBuffer[k++] = p.Item2.Normal.X;
                NormalBuffer[k++] = p.Item2.Normal.Y;
                NormalBuffer[k++] = p.Item2.Normal.Z;


            }
        }






        /// <summary>
        /// Splits the quad into triangles (p1, p2, p3) and (p3, p2, p4) and adds each triangle's
        /// normal to its three corners, so p2 and p3 receive both. The cross products are not
        /// normalized, so larger triangles weigh more in the sum.
        /// </summary>
        void CalculateNormalVector(PixelInfo p1, PixelInfo p2, PixelInfo p3, PixelInfo p4)
        {
            var norm1 = CalculateNormalVector(p1.Position, p2.Position, p3.Position);

            var norm2 = CalculateNormalVector(p3.Position, p2.Position, p4.Position);

            p1.Normal = p1.Normal.Sum(norm1);
            p2.Normal = p2.Normal.Sum(norm1);
            p3.Normal = p3.Normal.Sum(norm1);

            p2.Normal = p2.Normal.Sum(norm2);
            p3.Normal = p3.Normal.Sum(norm2);
            p4.Normal = p4.Normal.Sum(norm2);


        }

        /// <summary>
        /// Takes the cross product of the two edges leaving vec1. Its length is twice the
        /// triangle's area, and its direction follows the vertex order.
        /// </summary>
        IVector3 CalculateNormalVector(IVector3 vec1, IVector3 vec2, IVector3 vec3)
        {

            var pt1 = vec2.Sub(vec1);
            var pt2 = vec3.Sub(vec1);

            return GLBase.OTK.Cross(pt1, pt2);

        }


        /// <summary>
        /// Copies one slope per vertex, in the same order as the vertices: two per strip column.
        /// </summary>
        protected unsafe void SetSlopeBuffer()
        {

            if (!surfaceSet) return;

            var SlpBuffer = slopeBuffer.Buffer;

            var count = this.listSlopes.Count;

            for (int i = 0; i < count; i++)
            {
                SlpBuffer[i] = this.listSlopes[i];
            }


        }


        protected unsafe void SetTextureChoiseBuffer()
        {

            if (!surfaceSet) return;

            var TxChBuffer = TextureChoiseBuffer.Buffer;

            var count = this.listBufferInsideOuside.Count;

            for (int i = 0; i < count; i++)
            {
                TxChBuffer[i] = this.listBufferInsideOuside[i];
            }


        }



        /// <summary>
        /// Records one strip column: the two vertices, their sample pair for the normal buffer, two
        /// scaled slopes, and the same inside flag for both vertices.
        /// </summary>
        private void AddCouplePoints(PixelInfo pinfo1, PixelInfo pinfo2, float inside)
        {


            AddCouplePoints(pinfo1.Position.X, pinfo1.Position.Y, pinfo2.Position.X, pinfo2.Position.Y, pinfo1.Position.Z, pinfo2.Position.Z,
                           pinfo1.XText, pinfo1.YText, pinfo2.XText, pinfo2.YText, inside);

            this.PixelInfoList.Add(new Tuple<PixelInfo, PixelInfo>(pinfo1, pinfo2));
            // Slopes are scaled by 1/120; for example, 60 becomes 0.5.
            this.listSlopes.Add(pinfo1.Slope / 120f);
            this.listSlopes.Add(pinfo2.Slope / 120f);

            this.listBufferInsideOuside.Add(inside);
            this.listBufferInsideOuside.Add(inside);


        }

        /// <summary>
        /// Only vertices with a positive inside flag feed zz, points, the mean Z and the height
        /// range.
        /// </summary>
        protected void AddCouplePoints(float xpos1, float ypos1, float xpos2, float ypos2, float zpos1, float zpos2, float xtext1, float ytext1, float xtext2, float ytext2, float inside)
        {

            if (inside > 0)
            {
                zz += zpos2;
                zz += zpos1;
                points += 2;
                Z = zz / points;
                maxZ = Math.Max(Math.Max(maxZ, zpos1), zpos2);
                minZ = Math.Min(Math.Min(minZ, zpos1), zpos2);

            }

            listBuffer.Add(GLBase.OTK.CreateVector3(xpos1, ypos1, zpos1));
            listBuffer.Add(GLBase.OTK.CreateVector3(xpos2, ypos2, zpos2));



            var xnormalized = xtext1;
            // V is flipped, so a sample with YText 0 gets V = 1.
            var ynormalized = 1 - ytext1;
            listBufferT.Add(GLBase.OTK.CreateVector2(xnormalized, ynormalized));


            var xnormalized2 = xtext2;
            var ynormalized2 = 1 - ytext2;
            listBufferT.Add(GLBase.OTK.CreateVector2(xnormalized2, ynormalized2));

        }





        float _widthscalefact;
        float _heightscalefact;

        float _widthmapscalefact;
        float _heightmapscalefact;

        float _isinside;

        /// <summary>
        /// Returns the height at (x, y) together with texture fractions and slope. Inside
        /// DestinationMap it reads SurfaceMap and slopemap; elsewhere it reads surfaceSource and
        /// reports slope 0. It also sets _isinside for the caller, which must read it before the
        /// next call.
        /// </summary>
        public float GetElevFromPoint(float x, float y, out float xperc, out float yperc, out float slope, bool crescendo)
        {
            int xEff;
            int yEff;

            int index;



            if (x <= DestinationMap.Right
                && x >= DestinationMap.Left
                && y <= DestinationMap.Bottom
                && y >= DestinationMap.Top)
            {

                // Offsets from the map's top-left corner scale to map pixels. With MapSize.Width
                // 101 over a 50-wide DestinationMap the factor is 2, so x = Left + 25 gives xm =
                // 50 and xperc = 50 / 101.
                var xm = (int)(Math.Abs(DestinationMap.Left - x) * _widthmapscalefact);
                var ym = (int)(Math.Abs(DestinationMap.Top - y) * _heightmapscalefact);

                xperc = (float)xm / (float)MapSize.Width;
                yperc = (float)ym / (float)MapSize.Height;

                this._isinside = 1;
                // Samples within 7 map-pixel widths of the left or right edge, or within 4
                // map-pixel heights of the top or bottom edge, are marked 2 instead of 1.
                if (Math.Abs(x - DestinationMap.Right) < _bordSizeW
                    || Math.Abs(x - DestinationMap.Left) < _bordSizeW
                    || Math.Abs(y - DestinationMap.Top) < _bordSizeH
                    || Math.Abs(y - DestinationMap.Bottom) < _bordSizeH
                    )
                    this._isinside = 2;

                // On an exact map edge, the texture fraction is measured over Destination instead,
                // using the same formula as for points outside the map.
                if (x == DestinationMap.Right
                    || x == DestinationMap.Left
                    || y == DestinationMap.Bottom
                    || y == DestinationMap.Top)
                {
                    xperc = (Math.Abs(Destination.Left - x)) / Destination.Width;
                    yperc = (Math.Abs(Destination.Top - y)) / Destination.Height;

                }

                // The index is clamped to the array end but is not otherwise checked.
                index = xm + (ym * MapSize.Width);


                if (index >= SurfaceMap.Length)
                    index = SurfaceMap.Length - 1;

                slope = this.slopemap[index];

                return SurfaceMap[index];

            }

            // Outside the map, the position scales to the base grid of Width by Height samples.
            this._isinside = 0;

            xEff = (int)(Math.Abs(Destination.Left - x) * _widthscalefact);
            yEff = (int)(Math.Abs(Destination.Top - y) * _heightscalefact);
            // The right and bottom edges take the last sample of their row and column.
            xEff = Math.Min(xEff, this.Width - 1);
            yEff = Math.Min(yEff, this.Height - 1);




            xperc = (Math.Abs(Destination.Left - x)) / Destination.Width;
            yperc = (Math.Abs(Destination.Top - y)) / Destination.Height;


            index = xEff + (yEff * this.Width);


            if (index >= surfaceSource.Length)
                index = surfaceSource.Length - 1;


            slope = 0;
            return surfaceSource.GetFloatValueFromIndex(index);

        }


        float _hSubsample;
        float _wSubsample;

        float _wSubsampleMap;
        float _hSubsampleMap;

        float _wactualsubsample;
        float _hactualsubsample;

        float _bordSizeW;
        float _bordSizeH;


        /// <summary>
        /// Walks rows top to bottom and columns left to right. Outside the map, the step is a tenth
        /// of the gap between the bottom edges (for rows) or right edges (for columns) of
        /// Destination and DestinationMap; inside, it is one map pixel. For example,
        /// Destination.Bottom 100 and DestinationMap.Bottom 80 give a coarse row step of 2.
        /// </summary>
        public override void ElaborateSurface()
        {

            // The factors use MapSize minus 1, so the right and bottom edges of DestinationMap map
            // to the last pixel rather than one past it.
            _widthmapscalefact = (MapSize.Width - 1) / DestinationMap.Width;
            _heightmapscalefact = (MapSize.Height - 1) / DestinationMap.Height;



            listBuffer = new List<IVector3>();
            listBufferT = new List<IVector2>();



            _hSubsample = ((Destination.Bottom - DestinationMap.Bottom) / 10);
            _wSubsample = ((Destination.Right - DestinationMap.Right) / 10);


            _wSubsampleMap = DestinationMap.Width / MapSize.Width;
            _hSubsampleMap = DestinationMap.Height / MapSize.Height;

            _bordSizeW = _wSubsampleMap * 7;
            _bordSizeH = _hSubsampleMap * 4;


            _widthscalefact = (this.Width) / Destination.Width;
            _heightscalefact = (this.Height) / Destination.Height;


            _wactualsubsample = _wSubsample;
            _hactualsubsample = _hSubsample;

          



            var x = Destination.Left;
            float xp;
            float yp;
            float slope;


            List<PixelInfo> lastrowordered = null;




            // A row may fall up to one step below Bottom; yEff is clamped for such rows in
            // GetElevFromPoint.
            for (var y = Destination.Top; y < Destination.Bottom + (1 * _hactualsubsample); y += _hactualsubsample)
            {


                List<PixelInfo> actualrow = new List<PixelInfo>();

                // Each row restarts at the coarse step.
                _wactualsubsample = _wSubsample;

                x = Destination.Left;
               

                while (true)
                {

                    var elevation = GetElevFromPoint(x, y, out xp, out yp, out slope, true);


                    actualrow.Add(new PixelInfo() { ISInside = this._isinside, Position = GLBase.OTK.CreateVector3(x, y, elevation), XText = xp, YText = yp, Slope = slope });

                    if (x == Destination.Right)
                        break;

                    // The step switches to map spacing only when x lands exactly on
                    // DestinationMap.Left, and switches back only when it lands exactly on
                    // DestinationMap.Right. The coarse step must therefore carry x onto those
                    // edges for the fine band to be used.
                    if (this._isinside > 0)
                    {
                        if (x == DestinationMap.Left)
                        {
                            _wactualsubsample = _wSubsampleMap;
                        }
                        if (x == DestinationMap.Right)
                        {
                            _wactualsubsample = _wSubsample;
                        }
                    }

                    // The final step is shortened to hit Destination.Right exactly, which is what
                    // ends the loop.
                    if (x + _wactualsubsample > Destination.Right)
                    {
                        x = Destination.Right;
                    }
                    else
                        x += _wactualsubsample;
                }




                // The first row has no predecessor, so AddStripeToMesh adds nothing for it; each
                // later row makes one strip with the row above it.
                AddStripeToMesh(actualrow, lastrowordered);


                lastrowordered = actualrow;


                // The next row's step is chosen from the current y: map spacing while y is inside
                // the map's vertical band, coarse spacing otherwise.
                if (y < DestinationMap.Bottom && y >= DestinationMap.Top)
                    _hactualsubsample = _hSubsampleMap;
                else
                    _hactualsubsample = _hSubsample;
            

            }



        }

        /// <summary>
        /// Builds a new sample between da and a at the given fraction, using Utility.InterpolaDaA
        /// for position and texture coordinates. ISInside, Slope and Normal keep their defaults.
        /// </summary>
        public static PixelInfo InterpolaVec(PixelInfo da, PixelInfo a, float Percentual)
        {
            PixelInfo p = new PixelInfo()
            {
                Position = GLBase.OTK.CreateVector3(
                Utility.InterpolaDaA(da.Position.X, a.Position.X, Percentual),
                Utility.InterpolaDaA(da.Position.Y, a.Position.Y, Percentual),
                Utility.InterpolaDaA(da.Position.Z, a.Position.Z, Percentual)),
                XText = Utility.InterpolaDaA(da.XText, a.XText, Percentual),
                YText = Utility.InterpolaDaA(da.YText, a.YText, Percentual)

            };

            return p;

        }




        /// <summary>
        /// Resizes a row to finalLenght samples. Growing places the originals at int(index * step)
        /// and fills the gaps linearly; shrinking picks startvect[int(i * step)]. For example, 3
        /// samples to 7 gives step 2.5: s0 at 0, s1 at 2, s2 at 6, with slots 1 and 3 to 5
        /// interpolated. Going from 10 to 4 gives step 2.5 and picks indices 0, 2, 5 and 7.
        /// </summary>
        public static List<PixelInfo> Interpolation(List<PixelInfo> startvect, int finalLenght)
        {
            PixelInfo[] outputvect = new PixelInfo[finalLenght];


            if (finalLenght > startvect.Count)
            {
                double step = ((double)finalLenght - 2) / ((double)startvect.Count - 1);



                outputvect[0] = startvect[0];
                outputvect[outputvect.Length - 1] = startvect[startvect.Count - 1];


                int index = 1;
                for (; index < startvect.Count - 1; index++)
                {
                    outputvect[(int)(index * step)] = startvect[index];
                    InterpolaDaA(ref outputvect, (int)((index - 1) * step), (int)((index) * step));

                }
                // The last original is also written at int(index * step), but the fill below runs
                // from the previous original to the final slot and overwrites that position when
                // it lies before the end.
                outputvect[(int)(index * step)] = startvect[index];


                InterpolaDaA(ref outputvect, (int)((index - 1) * step), outputvect.Length - 1);


            }
            else
            {
                double step = ((double)startvect.Count) / ((double)finalLenght);


                for (int i = 0; i < finalLenght; i++)
                {

                    outputvect[i] = startvect[(int)(i * step)];
                }

            }



            return outputvect.ToList();

        }





        /// <summary>
        /// Replaces every slot strictly between da and a with a fresh sample on the straight line
        /// between the two ends, for both position and texture coordinates. The new samples have
        /// ISInside 0 and Slope 0.
        /// </summary>
        public static void InterpolaDaA(ref PixelInfo[] vect, int da, int a)
        {

            var incrementox = (vect[a].Position.X - vect[da].Position.X) / (a - da);
            var incrementoy = (vect[a].Position.Y - vect[da].Position.Y) / (a - da);
            var incrementoz = (vect[a].Position.Z - vect[da].Position.Z) / (a - da);


            var incrementootx = (vect[a].XText - vect[da].XText) / (a - da);
            var incrementooty = (vect[a].YText - vect[da].YText) / (a - da);



            int incr = 0;
            for (int i = da + 1; i < a; i++)
            {
                incr++;

                vect[i] = new PixelInfo();
                vect[i].Position = GLBase.OTK.CreateVector3(incrementox * incr + vect[da].Position.X, incrementoy * incr + vect[da].Position.Y, incrementoz * incr + vect[da].Position.Z);
                vect[i].XText = incrementootx * incr + vect[da].XText;
                vect[i].YText = incrementooty * incr + vect[da].YText;


            }


        }



        /// <summary>
        /// Makes one triangle strip between the previous row and this one. When the counts differ,
        /// only the part of the shorter row within DestinationMap's x range is resampled, so the
        /// parts before and after that range must already have equal counts in both rows.
        /// </summary>
        void AddStripeToMesh(List<PixelInfo> actualrow, List<PixelInfo> lastrowOrdered)
        {
            if (lastrowOrdered == null)
                return;


            if (actualrow.Count < lastrowOrdered.Count)
            {
                var listinizio = actualrow.Where(item => item.Position.X < DestinationMap.Left).ToList();
                var listzonamappa = actualrow.Where(item => item.Position.X >= DestinationMap.Left && item.Position.X <= DestinationMap.Right).ToList();
                var listfine = actualrow.Where(item => item.Position.X > DestinationMap.Right).ToList();

                listzonamappa = Interpolation(listzonamappa, lastrowOrdered.Count - listinizio.Count - listfine.Count);

                actualrow = new List<PixelInfo>();
                actualrow.AddRange(listinizio);
                actualrow.AddRange(listzonamappa);
                actualrow.AddRange(listfine);

            }
            else if (actualrow.Count > lastrowOrdered.Count)
            {


                var listinizio = lastrowOrdered.Where(item => item.Position.X < DestinationMap.Left).ToList();
                var listzonamappa = lastrowOrdered.Where(item => item.Position.X >= DestinationMap.Left && item.Position.X <= DestinationMap.Right).ToList();
                var listfine = lastrowOrdered.Where(item => item.Position.X > DestinationMap.Right).ToList();


                listzonamappa = Interpolation(listzonamappa.ToList(), actualrow.Count - listinizio.Count - listfine.Count);

                lastrowOrdered = new List<PixelInfo>();
                lastrowOrdered.AddRange(listinizio);
                lastrowOrdered.AddRange(listzonamappa);
                lastrowOrdered.AddRange(listfine);

            }






            // Vertices go in pairs, previous row first, so each column adds two and the strip
            // zigzags between the rows.
            int incr = 0;
            bool previnside = false;

            for (int i = 0; i < actualrow.Count; i++)
            {



                bool pin = true;
                if (i + 1 < actualrow.Count)
                    pin = actualrow[i + 1].ISInside > 0;

                // A column is flagged inside only if this sample and the one above it are inside,
                // and so are its left and right neighbours in this row. The first column is never
                // inside because previnside starts false, and the last column skips the
                // right-neighbour check. The flag carried is this row's value, 1 or 2.
                float inside = (actualrow[i].ISInside > 0 && lastrowOrdered[i].ISInside > 0 && (previnside && pin)) ? actualrow[i].ISInside : 0;



                AddCouplePoints(lastrowOrdered[i], actualrow[i], inside);



                // The last column has no right neighbour, so it adds no quad normals. Where the
                // same PixelInfo objects appear in two strips, their normals sum across both.
                if (i < actualrow.Count - 1)
                    CalculateNormalVector(lastrowOrdered[i], actualrow[i], lastrowOrdered[i + 1], actualrow[i + 1]);

                incr += 2;


                previnside = actualrow[i].ISInside > 0;


            }

            // incr is twice the column count; AllocateBuffers later sums these vertex counts.
            if (incr > 0)
                this.DrawInfo.Add(new DrawInfo() { VertexNumber = incr, DrawMode = DrawMode.TriangeStrip });


        }
    }


}
