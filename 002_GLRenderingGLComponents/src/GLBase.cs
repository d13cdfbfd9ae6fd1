/*
 * Base for every drawable node. It holds the shader chosen at construction, draw entries, extra
 * buffers and uniforms, per-slot texture queues and a parent/child tree. A node's Destination is
 * relative to its father's absolute rectangle. Setting it recomputes the absolute rectangle,
 * cascades to all descendants and asks the derived class to refill its vertex buffer. Tree edits
 * take the renderer's draw lock and rebuild a flattened pre-order list of the subtree and of every
 * ancestor's subtree. Many flag and transform setters push the value down to children. Services
 * are resolved lazily through the MvvmCross IoC container.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GLRendering.GLComponents.Interfaces;
using GLComponents.Interfaces;
using GLComponents.Models;
using MvvmCross;

namespace GLRendering.GLComponents
{
    public abstract class GLBase : IGLBase, System.IDisposable
    {
        /// <summary>
        /// Renderer that owns this node; it supplies the draw lock, screen size and deletion
        /// queues, and is cleared on Dispose.
        /// </summary>
        protected IMultiRender multirender;
        protected readonly IUtilityDomain UtilityDomain;
        protected GLShader shader;

        /// <summary>
        /// Each is resolved on first access and cached in a static field, so all nodes share one
        /// instance.
        /// </summary>
        private static IGLShaderHelper _shaderhelper;
        private static IColorFactory _ColorFactory;
        private static IOTK _OTK;
        
        protected List<DrawInfo> drawInfo;
        private float z;
        public int Type_generic { get; set; } = 0;

        protected bool disposed = false;

        private GLBase father;
        /// <summary>
        /// Read by Initialize and the Father setter. The Destination setter clears it, and
        /// Initialize sets it back.
        /// </summary>
        private bool FirstDestination = true;

        /// <summary>
        /// Rectangle as given, in fractions of the father's absolute rectangle when there is a
        /// father.
        /// </summary>
        private RectangleF insidedestination;
        /// <summary>
        /// Absolute rectangle derived from insidedestination and the chain of fathers; it is used
        /// for touch tests, MediumPoint and the percentage conversions.
        /// </summary>
        protected RectangleF outsidedestination;
        private IVector3 _MediumPoint;
        protected bool Initialized { get; set; } = false;
        /// <summary>
        /// This node followed by its descendants in pre-order, rebuilt by ElaborateSubGraphicsTree.
        /// Destination cascades over it.
        /// </summary>
        public List<IGLBase> subGraphicsTree = new List<IGLBase>();
        private RectangleF source;
        private int interval;
        private float step;
        public bool AlwaysOnTop { get; set; } = false;

        protected Pair<string, BitmapAndTexture> batid;

        /// <summary>
        /// One texture queue per slot; the constructor creates index 0, and derived types may add
        /// more.
        /// </summary>
        protected List<GLBatBufferManager> batBuffers = new List<GLBatBufferManager>();

        private bool _ShadowMappingEnabled = false;

        private float fatherApectRatio = 1;
        private int width;
        private int height;
        protected bool depthTestEnable = true;
        public bool isthis = false;
        protected List<GLBase> childs = new List<GLBase>();
        private float alpha = 1;
        protected List<GLBuffer> extraBuffers;
        protected readonly float[] identity = new float[]
        {
            1.0f, 0, 0, 0,
            0, 1.0f, 0, 0,
            0, 0, 1.0f, 0,
            0, 0, 0, 1f, };
        protected float percentualProjection = 1;
        protected List<GLUniform> extraUniforms = new List<GLUniform>();
        private IVector3 rotation;
        /// <summary>
        /// Rotation relative to the father, kept so the absolute rotation can be rebuilt when the
        /// father rotates.
        /// </summary>
        private IVector3 subrotation;
        private IVector3 translation;
        private IVector3 subtranslation;
        private IVector3 scale;
        private IMatrix4 modelM;
        protected bool enableCulling = true;
        protected bool frontFaceCulling = true;
        public bool InvisibleTouch { get; set; } = false;
        
        /// <summary>
        /// Factor that grows or shrinks the touch rectangle about its centre in PointIsInside.
        /// </summary>
        private float touchAreaScale = 1;

        private bool _TouchTransparent = true;
        public int ID { get; set; } = 0;
        /// <summary>
        /// Set by FireTouchBegan and cleared by FireTouchOut or FireTouchUp, so a click fires only
        /// for a touch that began here and never left.
        /// </summary>
        private bool touchinside = false;
        private float lineWidth = 1;
        /// <summary>
        /// Called from the Destination and Source setters, including during Initialize, so
        /// overrides must cope with being called before their data exists.
        /// </summary>
        protected abstract void SetVertexBuffer();
        protected abstract void SetTextureBuffer();

        public IMultiRender Multirender { get => multirender; set => multirender = value; }
        protected static IGLShaderHelper Shaderhelper
        {
            get
            {
                if (_shaderhelper == null)
                    _shaderhelper = Mvx.IoCProvider.Resolve<IGLShaderHelper>();
                return _shaderhelper;
            }
        }

        public static IColorFactory ColorFactory
        {
            get
            {
                if (_ColorFactory == null)
                    _ColorFactory = Mvx.IoCProvider.Resolve<IColorFactory>();
                return _ColorFactory;
            }
        }

        public static IOTK OTK
        {
            get
            {
                if (_OTK == null)
                    _OTK = Mvx.IoCProvider.Resolve<IOTK>();
                return _OTK;
            }
        }

        /// <summary>
        /// Virtual members such as MVPLight are set here, so their overrides run before the derived
        /// constructor body. The shader is looked up by type in the shared register.
        /// </summary>
        public GLBase(GLShadersType shadertype,IMultiRender multirender)
        {
            subGraphicsTree.Clear();
            subGraphicsTree.Add(this);
            modelM = OTK.CreateIdentity4();
            MVPLight = OTK.CreateIdentity4();

            UtilityDomain = Mvx.IoCProvider.Resolve<IUtilityDomain>();
            drawInfo = new List<DrawInfo>();
            this.multirender = multirender;
            batBuffers.Add(new GLBatBufferManager(Multirender) { NBatToRetain = 1 });
            Visible = true;
            scale = OTK.CreateVector3(1, 1, 1);
            translation = OTK.CreateVector3(0, 0, 0);
            rotation = OTK.CreateVector3(0, 0, 0);
            subrotation = OTK.CreateVector3(0, 0, 0);
            subtranslation = OTK.CreateVector3(0, 0, 0);
            shader = Shaderhelper.ShadersRegister[shadertype];
        }

        /// <summary>
        /// With no renderer this returns a fresh object on each call, so locking it excludes
        /// nothing.
        /// </summary>
        protected object LockMRObj
        {
            get
            {
                object l = new object();
                if (Multirender!=null)
                    l=Multirender.LockDuringDraw;
                return l;
            }
        }

        public virtual int ShadowMapTextureID { get; set; }

        public event System.EventHandler ShadowMappingEnableChanged;
        /// <summary>
        /// The event is raised only when the value actually changes.
        /// </summary>
        public virtual bool ShadowMappingEnabled
        {
            get { return _ShadowMappingEnabled; }
            set
            {
                if (_ShadowMappingEnabled != value)
                {
                    _ShadowMappingEnabled = value;
                    if (ShadowMappingEnableChanged != null)
                        ShadowMappingEnableChanged(this, new System.EventArgs());
                }
            }
        }

        public virtual IMatrix4 MVPLight { get; set; }

        protected bool visible { get; set; }
        /// <summary>
        /// Moves this node to the end of its father's children, or asks the renderer when it has no
        /// father.
        /// </summary>
        public void SetMeOnTop()
        {
            if (Father != null)
            {
                Father.SetChildOnTop(this);
            }
            else if (Multirender != null)
                Multirender.SetOnTop(this);
        }

        /// <summary>
        /// Follows father links to the root; a node without a father returns itself.
        /// </summary>
        public GLBase FatherContainer
        {
            get
            {
                GLBase container = this;
                while (container.father!=null)
                {
                    container = container.father;
                }
                return container;
            }
        }
        public virtual bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                // Children are updated first; the same pattern is used by the other propagating
                // setters but Rotation, whose children read this node's new rotation.
                foreach (var item in childs)
                    item.Visible = value;
                visible = value;
            }
        }

        public List<DrawInfo> DrawInfo
        {
            get => drawInfo;
            set
            {
                drawInfo = value;
            }
        }
        /// <summary>
        /// Empty finalizer; unmanaged resources are released only through Dispose.
        /// </summary>
        ~GLBase()
        {
        }

        /// <summary>
        /// Passes every queued texture, both live and deferred, to the renderer for removal, then
        /// detaches. Multirender must still be set if any queue holds textures.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (GLBatBufferManager b in batBuffers)
            {
                foreach (Pair<string, BitmapAndTexture> batAndProgID in b.batAndProgIDBuffer)
                    Multirender.AddTextureToRemove(batAndProgID.Second);
                foreach (BitmapAndTexture bat in b.ToRemoveAtEnd)
                    Multirender.AddTextureToRemove(bat);
                b.Dispose();
            }
            multirender = null;
            disposed = true;
        }

        public event System.EventHandler Removed;
        /// <summary>
        /// CALLED ON SCREEN THREAD!!!
        /// </summary>
        public event TouchEventHandler TouchUp;
        /// <summary>
        /// CALLED ON SCREEN THREAD!!!
        /// </summary>
        public event TouchEventHandler TouchBegan;
        /// <summary>
        /// CALLED ON SCREEN THREAD!!!
        /// </summary>
        public event TouchEventHandler TouchMove;
        /// <summary>
        /// CALLED ON SCREEN THREAD!!!
        /// </summary>
        public event TouchEventHandler TouchClick;
        /// <summary>
        /// CALLED ON SCREEN THREAD!!!
        /// </summary>
        public event TouchEventHandler TouchOut;

        public event ZoomEventHandler ZoomApplied;
        public event PanEventHandler PanApplied;

        public virtual void RemoveFromMR()
        {
            if (multirender != null)
                multirender.RemoveBaseRender(this);
        }

        /// <summary>
        /// The first destination is SourceWidth and SourceHeight over the screen size, doubled for
        /// a node with no father. Resetting FirstDestination to true after the setter has cleared
        /// it lets a later Father assignment halve the rectangle, which undoes that doubling.
        /// </summary>
        public virtual void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            Width = SourceWidth;
            Height = SourceHeight;
            this.Z = Z;

            Source = new RectangleF(0, 0, Width, Height);
            if (FirstDestination)
            {
                float extraScaleFactorToPowerof2 = 1;
                if (father == null)
                    extraScaleFactorToPowerof2 = 2;

                Destination = new RectangleF(0, 0, SourceWidth / Multirender.ScreenWidth * extraScaleFactorToPowerof2, SourceHeight / Multirender.ScreenHeight * extraScaleFactorToPowerof2);
                FirstDestination = true;
            }
            Initialized = true;
        }

        /// <summary>
        /// Resizes Source only; the Destination rectangle is left as it was.
        /// </summary>
        public virtual void ChangeSize(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            Source = new RectangleF(0, 0, Width, Height);
        }

        public List<IGLBase> ChildTree => subGraphicsTree;

        /// <summary>
        /// Each level rebuilds its whole list, so a change deep in the tree is rebuilt once per
        /// ancestor.
        /// </summary>
        protected void ElaborateSubGraphicsTree()
        {
            subGraphicsTree.Clear();
            elabSGT(subGraphicsTree);
            if (Father != null)
                Father.ElaborateSubGraphicsTree();
        }
        void elabSGT(List<IGLBase> treeSG)
        {
            treeSG.Add(this);
            for (int i = 0; i < childs.Count; i++)
            {
                childs[i].elabSGT(treeSG);
            }
        }

        public float Z
        {
            get => z;
            set => z = value;
        }
        #region struttura
        public void Destroy()
        {

        }
        /// <summary>
        /// On a node that was never given a Destination after Initialize and had no father, this
        /// halves its rectangle before linking.
        /// </summary>
        public GLBase Father
        {
            get
            {
                return father;
            }

            set
            {
                if (FirstDestination)
                    if (father == null)
                        Destination = new RectangleF(0, 0, Destination.Width / 2, Destination.Height / 2);
                father = value;
            }
        }

        public RectangleF Outsidedestination => outsidedestination;

        /// <summary>
        /// Width over Height as a float: for example Width 3 and Height 2 give 1.5.
        /// </summary>
        public float FatherApectRatio { get => (float)Width / Height ; }
        public event System.EventHandler DestinationChanged;
        public event System.EventHandler AddedToMultirender;
        /// <summary>
        /// The absolute rectangle is recomputed from the father, and every descendant reassigns its
        /// own Destination to follow. Grandchildren are visited both from here and from their
        /// parent's cascade.
        /// </summary>
        public virtual RectangleF Destination
        {
            get
            {
                return insidedestination;
            }
            set
            {
                var previous = outsidedestination;
                insidedestination = value;
                outsidedestination = value;
                if (Father != null)
                    outsidedestination = OutsideDestinationFromFather();
                // The event fires only when the absolute rectangle differs from the previous one,
                // once it holds the new value.
                if(outsidedestination!=previous)
                    if(DestinationChanged!=null)
                    DestinationChanged(this, null);
                var l = ChildTree.Where(gl => gl != this);
                foreach (IGLBase c in l)
                    c.Destination = c.Destination;
                SetVertexBuffer();
                FirstDestination = false;
            }
        }

        /// <summary>
        /// Scales this node's relative rectangle by the father's absolute size and offsets it by
        /// the father's corner. Example: father (0, 0, 2, 2) and inside (0.25, 0.25, 0.5, 0.5) give
        /// (0.5, 0.5, 1, 1).
        /// </summary>
        protected virtual RectangleF OutsideDestinationFromFather()
        {
            var insideF = Father.outsidedestination;
            double width = insideF.Width;
            double height = insideF.Height;
            return new RectangleF((float)(insidedestination.Left * width) + insideF.Left, (float)(insidedestination.Top * height) + insideF.Top, (float)(insidedestination.Width * width), (float)(insidedestination.Height * height));
        }

        public bool DepthTestEnable { get => depthTestEnable;
            set
            {
                foreach (GLBase child in childs)
                    child.DepthTestEnable = value;
                depthTestEnable = value;
            }
        }

        /// <summary>
        /// Returns the same vector instance on every call and updates it in place, so a held
        /// reference changes with later calls.
        /// </summary>
        public virtual IVector3 MediumPoint
        {
            get
            {
                var mediumPointX = (outsidedestination.Left + outsidedestination.Right) / (2f);
                var mediumPointY = (outsidedestination.Top + outsidedestination.Bottom) / (2f);

                if (_MediumPoint == null)
                    _MediumPoint = OTK.CreateVector3(mediumPointX, mediumPointY, Z);
                else
                {
                    _MediumPoint.X = mediumPointX;
                    _MediumPoint.Y = mediumPointY;
                    _MediumPoint.Z = Z;
                }
                return _MediumPoint;
            }
        }

        /// <summary>
        /// Unlike MediumPoint, this builds a new vector each time, from the relative rectangle.
        /// </summary>
        public virtual IVector3 MediumPointInside
        {
            get
            {
                return OTK.CreateVector3((insidedestination.Left + insidedestination.Right) / 2f,(insidedestination.Top + insidedestination.Bottom) / 2f, Z);
            }
        }

        /// <summary>
        /// Width and Height are truncated to int before the texture buffer is refreshed.
        /// </summary>
        public RectangleF Source
        {
            get { return source; }
            set
            {
                Width = (int)value.Width;
                Height = (int)value.Height;
                source = value;
                SetTextureBuffer();
            }
        }
        
        public int Interval { get => interval; set => interval = value; }
        public float Step { get; set; }
        #endregion

        #region rendering
        /// <summary>
        /// A child already present is ignored. Father is set before the Destination
        /// self-assignment, so the child's absolute rectangle is computed against this node.
        /// </summary>
        public void AddChild(GLBase bp)
        {
            lock (LockMRObj)
            {
                if (childs.Contains(bp))
                    return;
                bp.Father = this;
                childs.Add(bp);
                bp.Destination = bp.Destination;
                // Self-assignments push this node's current transforms down to the new child; the
                // local scale is kept, as the getter composes the ancestors' scales.
                Rotation = Rotation;
                Translation = Translation;
                Scale = scale;
                ElaborateSubGraphicsTree();
            }
        }

        /// <summary>
        /// Children later in the list come later in the flattened tree; a node that is not a child
        /// is ignored.
        /// </summary>
        public void SetChildOnTop(GLBase bp)
        {
            lock (LockMRObj)
            {
                if (!childs.Contains(bp))
                    return;
                childs.Remove(bp);
                childs.Add(bp);

                ElaborateSubGraphicsTree();
            }
        }

        /// <summary>
        /// Like AddChild, this takes the draw lock; a child removed from this node has no Father
        /// any more.
        /// </summary>
        public void RemoveChild(GLBase bp)
        {
            lock (LockMRObj)
            {
                if (childs.Remove(bp))
                    bp.Father = null;
                // The tree is rebuilt even when the node was not a child.
                ElaborateSubGraphicsTree();
            }
        }

        public float Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public int getNTextures()
        {
            return batBuffers.Count;
        }

        /// <summary>
        /// An index without a queue throws, as does GetBatAndProgID on an empty queue.
        /// </summary>
        public bool IsTexturePresent(int index)
        {
            if (batBuffers[index].batAndProgIDBuffer.Count > 0)
                return true;
            return false;
        }

        public void SetNBatToRetain(int index, int NBatToRetain)
        {
            batBuffers[index].NBatToRetain = NBatToRetain;
        }
        public Pair<string,BitmapAndTexture> GetBatAndProgID(int id)
        {
            return batBuffers[id].GetNextBat();
        }

        /// <summary>
        /// Adds the texture to the slot's queue under the given sampler name, or TEXTURE1 when none
        /// is given, then trims the oldest entry if more than NBatToRetain are held. RemoveLast
        /// true sends the trimmed texture to the renderer at once; false defers it to Dispose.
        /// </summary>
        public virtual void SetBitmatAndTexture(BitmapAndTexture bat, bool RemoveLast = true, string TextureParam = null, int index = 0)
        {
            if (TextureParam == null)
                TextureParam = GLParameterHelper.TEXTURE1;

            object l = new object();
            if (Multirender != null)
                l = Multirender.LockDuringDraw;

            lock (l)
            {
                batid = new Pair<string, BitmapAndTexture>(TextureParam, bat);
                batBuffers[index].AddBat(batid);
                batBuffers[index].RemoveBat(RemoveLast);
            }
        }

        /// <summary>
        /// Returns the same matrix instance it was given, after passing it with
        /// percentualProjection to OTK.
        /// </summary>
        public IMatrix4 DistortProjectionView(IMatrix4 pVMatrix)
        {
                OTK.DistortProjectionViewMatrix(pVMatrix, percentualProjection);
                return pVMatrix;
        }

        /// <summary>
        /// Each component goes through Utility.InterpolaDaA with 0 and 1 - PercentualProjection; a
        /// new vector is returned.
        /// </summary>
        public IVector3 DistortRotation(IVector3 pv)
        {
            var x = Utility.InterpolaDaA(pv.X, 0f, 1 - PercentualProjection);
            var y = Utility.InterpolaDaA(pv.Y, 0f, 1 - PercentualProjection);
            var z = Utility.InterpolaDaA(pv.Z, 0f, 1 - PercentualProjection);
            return OTK.CreateVector3(x, y, z);
        }

        public IVector3 DistortTranslation(IVector3 pv)
        {
            var x = Utility.InterpolaDaA(pv.X, 0f, 1 - PercentualProjection);
            var y = Utility.InterpolaDaA(pv.Y, 0f, 1 - PercentualProjection);
            var z = Utility.InterpolaDaA(pv.Z, 0f, 1 - PercentualProjection);
            return OTK.CreateVector3(x, y, z);
        }

        public float PercentualProjection
        {
            get => percentualProjection;
            set
            {
                foreach (GLBase child in childs)
                    child.PercentualProjection = value;
                percentualProjection = value;
            }
        }

        #endregion 

        public int Width { get => width; set => width = value; }
        public int Height { get => height; set => height = value; }
        public List<GLUniform> ExtraUniforms { get => extraUniforms; }
        public virtual List<GLBuffer> ExtraBuffers { get => extraBuffers; }
        public GLShader ShProgram => shader;

        public bool EnableCulling
        {
            get => enableCulling;
            set
            {
                foreach (GLBase child in childs)
                    child.EnableCulling = value;
                enableCulling = value;
            }
        }
        public bool FrontFaceCulling
        {
            get => frontFaceCulling;
            set
            {
                foreach (GLBase child in childs)
                    child.FrontFaceCulling = value;
                frontFaceCulling = value;
            }
        }

        public virtual IVector3 Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                // The value is absolute; subrotation keeps it relative to the father, and each
                // child (and so each grandchild) gets its own subrotation added to it.
                subrotation = Father == null ? value : value.Sub(Father.rotation);
                rotation = value;
                foreach (GLBase child in childs)
                    child.Rotation =child.subrotation.Sum(value);
            }
        }
        /// <summary>
        /// Every child receives the same absolute value; unlike Rotation, no offset relative to the
        /// father is kept.
        /// </summary>
        public virtual IVector3 Translation {
            get
            {
                return translation;
            }
            set
            {
                foreach (GLBase child in childs)
                    child.Translation=value;
                translation = value;
            }
        }
        /// <summary>
        /// The getter composes the scales from this node up to the root; the setter stores only the
        /// local scale.
        /// </summary>
        public virtual IVector3 Scale
        {
            get
            {
                var r = scale;
                var c = Father;
                while (c!=null)
                {
                    r = OTK.Multiply(c.scale, r);
                    c = c.Father;
                }
                return r;
            }
            set
            {
                scale = value;
            }
        }

        public float ZPlanarIntersection
        {
            get
            {
                return Z;
            }
        }

        public float TouchAreaScale { get => touchAreaScale; set => touchAreaScale = value; }

        /// <summary>
        /// Grows the chosen rectangle about its centre by touchAreaScale. Example: width 2 at scale
        /// 1.5 gives width 3, with Left moved back by 0.5. x and y receive normalised coordinates
        /// even for points outside, and points exactly on an edge count as outside.
        /// </summary>
        public virtual bool PointIsInside(PointF point, ref float x, ref float y,bool isachild=false)
        {
            var selectedDestination = outsidedestination;
            if (isachild)
                selectedDestination = insidedestination;
            var x1 = selectedDestination.Width * touchAreaScale;
            var y1 = selectedDestination.Height * touchAreaScale;
            var dx = x1 - selectedDestination.Width;
            var dy = y1 - selectedDestination.Height;
           var rect = new RectangleF(selectedDestination.Left - dx / 2, selectedDestination.Top - dy / 2, x1, y1);
            float width = System.Math.Abs(rect.Right - rect.Left);
            float height = System.Math.Abs(rect.Bottom - rect.Top);

            x = (point.X - System.Math.Min(rect.Right, rect.Left)) / width;
            y = (point.Y - System.Math.Min(rect.Top, rect.Bottom)) / height;
            if (point.X < System.Math.Max(rect.Right, rect.Left) && point.X > System.Math.Min(rect.Right, rect.Left) && point.Y < System.Math.Max(rect.Top, rect.Bottom) && point.Y > System.Math.Min(rect.Top, rect.Bottom))
                return true;
            return false;
        }

        /// <summary>
        /// Fires on this node and its direct children only; grandchildren are not notified.
        /// </summary>
        public void FireAddedToMultirender(System.EventArgs e)
        {
            AddedToMultirender?.Invoke(this, e);
            foreach (GLBase c in childs)
                c.AddedToMultirender?.Invoke(c, e);
        }

        public bool TouchPropagate { get => _TouchTransparent;
            set
            {
                foreach (GLBase child in childs)
                    child.TouchPropagate = value;
                _TouchTransparent = value;
            }
        }
        /// <summary>
        /// A click is raised before TouchUp only when the touch began here and did not leave.
        /// </summary>
        public void FireTouchUp(TouchEventArgs e)
        {
            if (touchinside)
            {
                FireTouchClick(e);
                touchinside = false;
            }
            TouchUp?.Invoke(this, e);
        }
        public void FireTouchClick(TouchEventArgs e)
        {
            TouchClick?.Invoke(this,e);
        }
        public void FireTouchMove(TouchEventArgs e)
        {
            TouchMove?.Invoke(this, e);
        }

        public void FireTouchBegan(TouchEventArgs e)
        {
            touchinside = true;
            TouchBegan?.Invoke(this, e);
        }
        public void FireTouchOut(TouchEventArgs e)
        {
            touchinside = false;
            TouchOut?.Invoke(this, e);
        }

        public virtual IMatrix4 ModelM { get => modelM; set=>modelM=value; }

        public float LineWidth { get => lineWidth; set => lineWidth = value; }

        /// <summary>
        /// Conversion for the render_shader. The shader needs to scale the absolute value by the width of the outsidedestination of the element
        /// Does the opposite (the opposite of what is needed)
        /// </summary>
        public float WToPerc(float val)
        {
            if (Father != null)
                return val / ((outsidedestination.Width / 2) * Multirender.ScreenWidth);
            else
                return Multirender.WToPerc(val) /outsidedestination.Width;
        }

        /// <summary>
        /// Conversion for the render_shader. The shader needs to scale the absolute value by the width of the outsidedestination of the element
        /// Does the opposite (the opposite of what is needed)
        /// </summary>
        public float HToPerc(float val)
        {
            if (Father != null)
                return val / ((outsidedestination.Height / 2) * Multirender.ScreenHeight);
            else
                return Multirender.HToPerc(val) / outsidedestination.Height;
        }
        /// <summary>
        /// For a node with a father this is the inverse of WToPerc. Example: absolute width 0.5 and
        /// ScreenWidth 800 give 200 for perc 1, and WToPerc(200) gives 1.
        /// </summary>
        public float WFromPerc(float perc)
        {
            return perc * outsidedestination.Width/2 * Multirender.ScreenWidth;
        }

        public float HFromPerc(float perc)
        {
            return perc * outsidedestination.Height/2 * Multirender.ScreenHeight;
        }

        /// <summary>
        /// Multiplies this node's width/height ratio by the renderer's ratio and by each ancestor's
        /// Destination ratio, up to the root.
        /// </summary>
        public virtual float WidthHeightRatio()
        {
                float r = Destination.Width /Destination.Height * multirender.WidthHeightRatio;
                r = MultWithFatherWHRatio(r);
                return r;
        }

        private float MultWithFatherWHRatio(float value)
        {
            if(father!=null)
            {
                value *= father.Destination.Width / father.Destination.Height;
                return father.MultWithFatherWHRatio(value);
            }
            return value;
        }

        public void FireRemovedFromMultirender()
        {
            if (Removed != null)
                Removed(this, new System.EventArgs());
        }

        public void FireZoomApplied(ZoomEventArgs e)
        {
            ZoomApplied?.Invoke(this, e);
        }
        public void FirePanApplied(PanEventArgs e)
        {
            PanApplied?.Invoke(this, e);
        }
    }
}
