/*
 * Android OpenGL ES 2.0 view that keeps an ordered list of renderable objects and draws them every
 * frame through a camera, optionally after a depth-only shadow pass seen from a light, and turns
 * touches into object hit tests, camera pans, rotations and pinch zooms. Callers add, remove and
 * reorder objects and textures by queuing actions on ActionBeforeDrawing. The render loop set up
 * in OnLoad applies those actions, then loads or removes textures, uploads or deletes buffers,
 * updates the camera's final view and calls OnDrawFrame. TransformAndRenderGBList builds each
 * child object's model matrix, stores it on the object for later picking, and passes the MVP to
 * RenderForShadowMapping or RenderForDisplay. Touches are mapped to normalized coordinates and
 * tested by clickObjects, topmost object first, before any remaining gesture moves the camera;
 * Initialize has to run before OnLoad, since SetupGL and the queued actions use the list and
 * camera it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Opengl;
using Android.Content;
using OpenTK.Platform.Android;
using OpenTK.Graphics;
using Android.Content.PM;
using OpenTK.Graphics.ES20;
using GLRendering.GLComponents;
using App3.Domain.GLExtension;
using System.Drawing;
using GLComponents.Models;
using App3.GLModels;
using OpenTK;
using GLRendering.GLComponents.Interfaces;
using GLComponents.Interfaces;
using static Android.Graphics.Bitmap;
using System.Collections.Concurrent;
using Android.Hardware;
using MvvmCross;
using App3.OTKModels;
using Android.Util;
using App3.Droid.Activities;

namespace App3.Droid.GLViews
{
    public class MultiRenderSurfaceView : AndroidGameView, IMultiRender
    {
        /// <summary>
        /// Pairs an object found by a touch hit test with the touch point in that object's own
        /// coordinates: the point PointIsInside reports for screen-space objects, or the ray
        /// intersection for projected ones. Later events are forwarded with touchP rather than the
        /// raw screen point.
        /// </summary>
        private struct GLBaseAndTouchPoint
        {
            public IGLBase glb;
            public PointF touchP;
        }

        /// <summary>
        /// Per-object draw step that TransformAndRenderGBList calls once it has built the MVP;
        /// RenderForShadowMapping and RenderForDisplay both match it, so one traversal serves both
        /// the shadow pass and the display pass.
        /// </summary>
        private delegate void ObjectToRender(IGLBase gb, Matrix4 MVP);

        /// <summary>
        /// Monitor exposed through LockDuringDraw; in this class it guards the reordering in
        /// SetOnTopPriorityObjects and the clearing in DisposeGLBases. Because the public setter
        /// can swap it, two callers exclude each other only while they lock the same instance.
        /// </summary>
        private object lockDuringDraw = new object();
        private static IGLShaderHelper _shaderhelper;
        /// <summary>
        /// Resolved lazily from the MvvmCross IoC container on first use and kept in a static
        /// field, so every instance of the view shares one shader helper and the program ids stored
        /// in its shaders.
        /// </summary>
        protected static IGLShaderHelper Shaderhelper
        {
            get
            {
                if (_shaderhelper == null)
                {
                    _shaderhelper = Mvx.IoCProvider.Resolve<IGLShaderHelper>();
                }
                return _shaderhelper;
            }
        }

        /// <summary>
        /// Sets both draw order and touch priority: objects are drawn from index 0 upward, so later
        /// entries paint over earlier ones, while clickObjects scans from the end, so the last
        /// entry is hit first. Null until Initialize runs.
        /// </summary>
        protected List<IGLBase> list;

        public List<IGLBase> ListGLBases => list;

        public PanMode actualPanMode { get; set; }

        public event ZoomEventHandler ZoomApplied;
        public event PanEventHandler PanGesture;
        public event SwipeEventHandler SwipeGesture;

        /// <summary>
        /// Set whenever the shadow-casting objects, their shadow flag, the light or the screen size
        /// change; OnDrawFrame redraws the depth texture only while it is true and then clears it.
        /// </summary>
        private bool _ShadowMapDirty = false;
        /// <summary>
        /// Projection-view product, rebuilt for every object in TransformAndRenderGBList, so a
        /// DistortProjectionView result for one object never carries over to the next.
        /// </summary>
        private Matrix4 PV;
        private Matrix4 _Projection = new Matrix4();
        private Matrix4 _ProjectionLight;
        /// <summary>
        /// Look-at view from the camera eye toward the origin, built in SetupPerspective; each
        /// frame it is combined with the camera's roto-translation into FinalView, which drawing
        /// and picking both use.
        /// </summary>
        private GLComponents.Models.IMatrix4 _View;
        private Matrix4 _ViewLight;

        protected Vector3 RotationViewZPoint { get; set; } = new Vector3(0, 0, 0);

        /// <summary>
        /// Texture bookkeeping: listBatToAdd and listBatToRemove are filled only by queued actions
        /// and handed to BitmapAndTextureEx once per frame together with listBatActuallyLoaded, and
        /// DeleteAllTextures passes listBatActuallyLoaded to RemoveTextures.
        /// </summary>
        protected List<BitmapAndTexture> listBatActuallyLoaded = new List<BitmapAndTexture>();
        protected List<BitmapAndTexture> listBatToAdd = new List<BitmapAndTexture>();
        protected List<BitmapAndTexture> listBatToRemove = new List<BitmapAndTexture>();
        /// <summary>
        /// Buffers waiting for GL deletion; DeleteBuffers empties it every frame and also frees
        /// each buffer's unmanaged memory. It is created in Initialize, so AddBufferToDelete called
        /// before Initialize throws a NullReferenceException.
        /// </summary>
        private List<GLBuffer> listBufferToDelete;

        private bool firsttime = true;
        private Status actualStatus;
        private System.Drawing.Size sizeScreen = new System.Drawing.Size();
        private float widthHeightRatio;
        private float screenWidth;
        private float screenHeight;
        private ISizeReceiver sizereceiver;

        /// <summary>
        /// Bounds in degrees for the field of view that Zoom accepts; SetLimitsView replaces them.
        /// </summary>
        private float maxFieldOfView = 62f;
        private float minFieldOfView = 21f;

        protected float _initialfieldofview;

        private IOTK _OTK;

        /// <summary>
        /// Factory for the platform vector and matrix wrappers, resolved lazily from the IoC
        /// container on first access and cached per instance.
        /// </summary>
        public IOTK OTK
        {
            get
            {
                if (_OTK == null)
                {
                    _OTK = Mvx.IoCProvider.Resolve<IOTK>();
                }
                return _OTK;
            }
        }

        private Vector3 _lightPos;
        /// <summary>
        /// Work for the render thread: each frame BeforeDrawing drains this queue before textures,
        /// buffers and drawing are touched, so list changes made through it take effect between
        /// frames, never during a traversal.
        /// </summary>
        public ConcurrentQueue<Action> ActionBeforeDrawing = new ConcurrentQueue<Action>();
        private DateTime time = DateTime.Now;
        private DateTime timedrawFPS = DateTime.Now;
        /// <summary>
        /// One-element arrays, because the GL Gen and Delete calls fill and read id arrays. fboId
        /// stays null until generateShadowFBO first runs, and ResizeViewPort checks it to tell
        /// whether a shadow map already exists.
        /// </summary>
        private int[] fboId;
        private int[] depthTextureId;
        private int[] renderTextureId;

        /// <summary>
        /// The context must be an ISizeReceiver, an Android Context and an Activity at once,
        /// because it is cast to each; the screen density read here scales pan distances in
        /// OnTouchEvent.
        /// </summary>
        public MultiRenderSurfaceView(ISizeReceiver context) : base((Context)context)
        {
            _CameraView = new GLMapCameraView();
            sizereceiver = context;
            actualStatus = Status.STATUS_FREE;
            density = ((Activity)Context).ApplicationContext.Resources.DisplayMetrics.Density;
        }

        public bool ShadowEnabled { get; set; }

        /// <summary>
        /// Only Zoom checks these limits; a field of view set through Initialize or directly on
        /// _CameraView is not clamped.
        /// </summary>
        protected void SetLimitsView(float maxFieldOfView, float minFieldOfView)
        {
            this.maxFieldOfView = maxFieldOfView;
            this.minFieldOfView = minFieldOfView;
        }

        /// <summary>
        /// Resets the camera to no rotation, no translation and unit scaling, fixes the clip planes
        /// at 0.1 and 100, and creates an empty object list and buffer deletion list. It sets the
        /// status to free even if it was STATUS_NEW. Calling it again after objects were added
        /// drops them from the list.
        /// </summary>
        public void Initialize(float fieldofview, float displayrange, float eyex, float eyey, float eyez, bool ShadowEnabled = false)
        {
            _initialfieldofview = fieldofview;
            this.ShadowEnabled = ShadowEnabled;
            _CameraView.RotationView = OTK.CreateVector3(0, 0, 0);
            _CameraView.TranslationView = OTK.CreateVector3(0, 0, 0);
            _CameraView.TranslationScaling = OTK.CreateVector3(1, 1, 1);
            list = new List<IGLBase>();
            _CameraView.FieldOfView = fieldofview;
            _CameraView.DisplayRange = displayrange;
            _CameraView.Near = 0.1f;
            _CameraView.Far = 100f;
            _Projection = Matrix4.Identity;
            _View = OTK.CreateIdentity4();
            _CameraView.EyeX = eyex;
            _CameraView.EyeY = eyey;
            _CameraView.EyeZ = eyez;
            actualStatus = Status.STATUS_FREE;
            listBufferToDelete = new List<GLBuffer>();
        }

        /// <summary>
        /// Queued; moving br to the end of the list makes it draw last and makes clickObjects test
        /// it first.
        /// </summary>
        public void SetOnTop(IGLBase br)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                list.Remove(br);
                list.Add(br);
            });
        }

        /// <summary>
        /// Queued, and an object already in the list is ignored. On the render thread it links the
        /// object to this view, subscribes to its shadow flag, marks the shadow map dirty, appends
        /// it, raises its added event and then moves always-on-top objects back to the end.
        /// </summary>
        public void AddBaseRender(IGLBase br)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                if (!list.Contains(br))
                {
                    br.Multirender = this;
                    ShadowMapDirty = true;
                    br.ShadowMappingEnableChanged += Br_ShadowMappingEnableChanged;
                    list.Add(br);
                    br.FireAddedToMultirender(new EventArgs());
                    // Runs after the append, so a newly added ordinary object cannot end up above
                    // objects flagged AlwaysOnTop.
                    SetOnTopPriorityObjects();
                }
            });
        }

        /// <summary>
        /// Same as AddBaseRender but inserts at position, which List.Insert requires to be between
        /// 0 and Count; otherwise ArgumentOutOfRangeException is thrown while the queue is drained.
        /// Always-on-top objects are not moved afterwards, so an object inserted at the end stays
        /// above them until a later plain AddBaseRender.
        /// </summary>
        public void AddBaseRender(IGLBase br, int position)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                if (!list.Contains(br))
                {
                    br.Multirender = this;
                    ShadowMapDirty = true;
                    br.ShadowMappingEnableChanged += Br_ShadowMappingEnableChanged;
                    list.Insert(position, br);
                    br.FireAddedToMultirender(new EventArgs());
                }
            });
        }

        /// <summary>
        /// Moves every AlwaysOnTop object to the end of the list and keeps their relative order:
        /// [A, T1, B, T2] with T1 and T2 flagged becomes [A, B, T2, T1] after the first move and
        /// [A, B, T1, T2] after the second. Each move takes LockDuringDraw separately.
        /// </summary>
        private void SetOnTopPriorityObjects()
        {
            List<IGLBase> items = list.Where(item => item.AlwaysOnTop == true).ToList();
            for (var i = 0; i < items.Count; i++)
            {
                lock (LockDuringDraw)
                {
                    list.Remove(items[i]);
                    list.Add(items[i]);
                }
            }
        }
        /// <summary>
        /// A change to any object's shadow flag only marks the map dirty; the next OnDrawFrame
        /// picks up the new ShadowMappingEnabled values when it filters the list.
        /// </summary>
        private void Br_ShadowMappingEnableChanged(object sender, EventArgs e)
        {
            ShadowMapDirty = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called once from OnLoad with the context current. It enables depth testing and blending,
        /// builds the camera projection, builds every shader program and uploads the buffers of
        /// objects already present. The shadow framebuffer is created here only when ShadowEnabled
        /// is already true.
        /// </summary>
        private void SetupGL()
        {
            //Configuracion base di rendering(Standard config)
            GL.Enable(All.DepthTest);                           // GL_DEPTH_TEST
            GL.Enable(All.Texture2D);                           // GL_TEXTURE_2D
            GL.Enable(All.Blend);                               // GL_BLEND (Servirebbe per le trasparenze ma devo vedere con un cubo 
            //come applicarle in modo che ti mostri anche l'altro cubo.

            SetupPerspective();

            // Programs must exist before any draw, because RenderForDisplay and the shadow pass
            // bind them by the GLID stored during this step.
            PreLoadShaders();
            SetBuffers();

            if (ShadowEnabled)
            {
                generateShadowFBO();
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
        }

        protected override void OnDisposed(EventArgs e)
        {
            base.OnDisposed(e);
        }
        /// <summary>
        /// Disposes and removes every object and releases loaded textures and pending buffers at
        /// once instead of through the queue.
        /// </summary>
        public void CleanGLEnvironment()
        {
            DisposeGLBases();
        }

        protected void DeleteAllTextures()
        {
            BitmapAndTextureEx.RemoveTextures(listBatActuallyLoaded);
        }

        /// <summary>
        /// The object list is cleared under LockDuringDraw. Each entry is cast to GLBase, so an
        /// IGLBase of another class raises InvalidCastException before the list is cleared.
        /// Textures and buffers are released after the lock is released.
        /// </summary>
        protected void DisposeGLBases()
        {
            lock (LockDuringDraw)
            {
                foreach (var gb in list)
                {
                    ((GLBase)gb).Dispose();
                }
                list.Clear();
            }
            DeleteAllTextures();
            DeleteBuffers();
        }

        /// <summary>
        /// Loops until the queue is empty, so an action that enqueues another action has it run in
        /// the same frame. An override that does not call the base leaves queued changes unapplied.
        /// </summary>
        protected virtual void BeforeDrawing()
        {
            while (ActionBeforeDrawing.Count > 0)
            {
                if (ActionBeforeDrawing.TryDequeue(out var action))
                {
                    action.Invoke();
                }
            }
        }
        protected virtual void AfterDrawing()
        {
        }

        /// <summary>
        /// Walks each top-level object's ChildTree rather than the object itself and draws each
        /// visible child. For every child it sets depth testing from DepthTestEnable, builds the
        /// model matrix, lets the subclass and the object adjust the model and the projection view,
        /// stores the model in ModelM for picking and calls Render with the final MVP. The shadow
        /// pass and the display pass both write the same model.
        /// </summary>
        private void TransformAndRenderGBList(List<IGLBase> list, Matrix4 Projection, Matrix4 View, ObjectToRender Render)
        {
            // glGetError returns and clears one pending error flag; the value is dropped here.
            GL.GetError();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    for (int j = 0; j < list[i].ChildTree.Count; j++)
                    {
                        var gb = list[i].ChildTree[j];
                        if (gb.Visible)
                        {
                            if (gb.DepthTestEnable)
                                GL.Enable(All.DepthTest);                  // GL_DEPTH_TEST
                            else
                                GL.Disable(All.DepthTest);

                            Matrix4 model = Matrix4.Identity;

                            // OpenTK multiplies row vectors from the left, so Mult(View,
                            // Projection) applies the view first and the projection second.
                            PV = Matrix4.Mult(View, Projection);

                            // Each call prepends its matrix, so a vertex meets these steps in
                            // reverse: it is shifted by -MediumPoint, rotated, scaled, shifted
                            // back by MediumPoint, then moved by Translation. MediumPoint
                            // therefore acts as the pivot. With MediumPoint (1,0,0) and a 90
                            // degree Z rotation, the vertex (1,0,0) moves to (0,0,0), stays there
                            // under rotation and returns to (1,0,0) before Translation.
                            TranslateModel(ref model, gb.Translation);
                            TranslateModel(ref model, gb.MediumPoint);
                            ScaleModel(ref model, gb.Scale);
                            RotateModel(ref model, gb.Rotation);
                            TranslateModel(ref model, -DroidOTK.FromIVector3(gb.MediumPoint));


                            // Runs after the standard transform, so an override sees, and may
                            // replace, the complete model matrix.
                            ModifyingModel(gb, ref model);
                            // Each object may alter the projection view for itself alone.
                            PV = DroidOTK.FromIMatrix4(gb.DistortProjectionView(DroidOTK.FromMatrix4(PV)));

                            // For a row vector this applies the model, then the view, then the
                            // projection. The model is written back into the object's
                            // DroidMatrix4, so clickObjects and the coordinate conversions use the
                            // matrix from the last drawn frame.
                            Matrix4 MVP = Matrix4.Mult(model, PV);
                            ((DroidMatrix4)gb.ModelM).Value = model;
                            Render(gb, MVP);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default; subclasses can edit each child object's model here, just before that
        /// object's projection distortion.
        /// </summary>
        protected virtual void ModifyingModel(IGLBase gb, ref Matrix4 Model)
        {

        }

        protected Vector3 CameraPosition { get; set; }

        /// <summary>
        /// The aspect ratio comes from the current screen size, so this must run again after a
        /// resize or a field-of-view change; the view looks from the eye position toward the origin
        /// with Y up.
        /// </summary>
        private void SetupPerspective()
        {
            _Projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(_CameraView.FieldOfView),
                ScreenWidth / ScreenHeight, _CameraView.Near, _CameraView.Far
            );
            float eyex = _CameraView.EyeX;
            float eyey = _CameraView.EyeY;
            float eyez = _CameraView.EyeZ;
            CameraPosition = new Vector3(eyex, eyey, eyez);
            _View = DroidOTK.FromMatrix4(Matrix4.LookAt(CameraPosition, new Vector3(0, 0, 0), new Vector3(0, 1, 0)));
        }

        public IVector3 LightPosition => new DroidVector3(_lightPos);
        /// <summary>
        /// The light frustum uses 1.2 times the camera field of view, the screen aspect and the
        /// same clip planes, and looks from the light toward the origin. ResizeViewPort and Zoom do
        /// not call this method, so the light frustum keeps the aspect and field of view it was
        /// built with. Every call marks the shadow map dirty.
        /// </summary>
        public void SetupLightPerspective(IVector3 lightPos1)
        {
            ShadowMapDirty = true;
            var lightPos = DroidOTK.FromIVector3(lightPos1);
            _ProjectionLight = Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(_CameraView.FieldOfView * 1.2f),
                ScreenWidth / ScreenHeight, _CameraView.Near, _CameraView.Far
            );
            _ViewLight = Matrix4.LookAt(lightPos, new Vector3(0, 0, 0), Vector3.UnitY);
            _lightPos = lightPos;
        }

        /// <summary>
        /// Angles are in degrees. Because each rotation is prepended, a row vector is turned about
        /// Z first, then about Y, then about X, and then by the incoming matrix.
        /// </summary>
        protected void RotateModel(ref Matrix4 Model, Vector3 Vector3)
        {
            Model = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new Vector3(1, 0, 0), MathHelper.DegreesToRadians(Vector3.X)), Model);
            Model = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new Vector3(0, 1, 0), MathHelper.DegreesToRadians(Vector3.Y)), Model);
            Model = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new Vector3(0, 0, 1), MathHelper.DegreesToRadians(Vector3.Z)), Model);
        }

        /// <summary>
        /// Prepending puts the translation before whatever the matrix already did, which is why
        /// TransformAndRenderGBList lists its steps in the reverse of the order a vertex meets
        /// them.
        /// </summary>
        protected void TranslateModel(ref Matrix4 Model, Vector3 Vector3)
        {
            Model = Matrix4.Mult(Matrix4.CreateTranslation(Vector3), Model);
        }

        protected void ScaleModel(ref Matrix4 Model, Vector3 Vector3)
        {
            Model = Matrix4.Mult(Matrix4.Scale(Vector3), Model);
        }

        /// <summary>
        /// These overloads unwrap the platform DroidVector3, so passing any other IVector3
        /// implementation makes the cast throw.
        /// </summary>
        protected void RotateModel(ref Matrix4 Model, IVector3 Vector3)
        {
            this.RotateModel(ref Model, ((DroidVector3)Vector3).Value);
        }

        protected void TranslateModel(ref Matrix4 Model, IVector3 Vector3)
        {
            this.TranslateModel(ref Model, ((DroidVector3)Vector3).Value);
        }

        protected void ScaleModel(ref Matrix4 Model, IVector3 Vector3)
        {
            this.ScaleModel(ref Model, ((DroidVector3)Vector3).Value);
        }


        /// <summary>
        /// The first call allocates the id arrays; later calls, such as after a resize, delete the
        /// previous framebuffer, render buffer and texture before creating new ones. The texture is
        /// sized to the screen, uses nearest filtering and edge clamping, and is attached as the
        /// framebuffer's depth attachment, so the shadow pass produces a depth texture. The
        /// framebuffer is still bound when the method returns.
        /// </summary>
        private void generateShadowFBO()
        {
            if (fboId == null)
            {
                fboId = new int[1];
                depthTextureId = new int[1];
                renderTextureId = new int[1];
            }
            else
            {
                GL.DeleteRenderbuffers(1, depthTextureId);
                GL.DeleteFramebuffers(1, fboId);
                GL.DeleteTextures(1, renderTextureId);
            }
            // create a framebuffer object
            GL.GenFramebuffers(1, fboId);

            //create render buffer and bind 16 bit depth buffer
            GL.GenRenderbuffers(1, depthTextureId);
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, depthTextureId[0]);
            GL.RenderbufferStorage(All.Renderbuffer, All.DepthComponent16, (int)ScreenWidth, (int)screenHeight);

            //Create the texture we render to
            GL.GenTextures(1, renderTextureId);
            GL.BindTexture(TextureTarget.Texture2D, renderTextureId[0]);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);


            //bind fbo
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fboId[0]);
            //create 2d texture
            GL.TexImage2D(All.Texture2D, 0
                , All.DepthComponent, (int)ScreenWidth, (int)screenHeight, 0, All.DepthComponent, All.UnsignedInt, IntPtr.Zero);

            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferSlot.DepthAttachment, TextureTarget.Texture2D, renderTextureId[0], 0);

            //check for completeness
            GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
        }

        /// <summary>
        /// Draws one object into the shadow framebuffer with the shared shadow shader, feeding it
        /// only the VERTEX_POSITION buffer. It then stores on the object the light matrix and the
        /// depth texture id for use at display time. An object whose ExtraBuffers have no position
        /// buffer returns before drawing and keeps its previous MVPLight and ShadowMapTextureID.
        /// </summary>
        private void RenderForShadowMapping(IGLBase gb, Matrix4 MVP)
        {
            Matrix4 Model = Matrix4.Identity;
            // Offset of 0.0005 on each axis: positive where the light coordinate is above zero,
            // negative otherwise. For a light at (2, -3, 0) the offset is (0.0005, -0.0005,
            // -0.0005).
            TranslateModel(ref Model, new Vector3(_lightPos.X > 0 ? 0.0005f : -0.0005f, _lightPos.Y > 0 ? 0.0005f : -0.0005f, _lightPos.Z > 0 ? 0.0005f : -0.0005f));

            // MVP comes first, so the offset is applied after projection; since it is scaled by w,
            // it moves the vertex by 0.0005 in normalized device units.
            Model = Matrix4.Mult(MVP, Model);


            GLShader shader = Shaderhelper.ShadersRegister[GLShadersType.GL_GENERATE_SHADOW_MAP_NO_TEXTURES];
            GL.UseProgram(shader.GLID);

            GL.Enable(EnableCap.DepthTest);                     // GL_DEPTH_TEST
            GL.Disable(EnableCap.Blend);                        // GL_BLEND

            GL.Disable(EnableCap.CullFace);

            if (gb.ExtraBuffers != null)
            {
                // Only the position attribute is bound, because the depth-only shader needs
                // nothing else.
                GLBuffer actbuffer = gb.ExtraBuffers.FirstOrDefault(item => item.GLSIndex == GLParameterHelper.VERTEX_POSITION);
                if (actbuffer == null)
                {
                    return;
                }
                GL.UniformMatrix4(shader.GetUniformIndex(GLParameterHelper.MVP_MATRIX.ToString()), false, ref Model);

                int position = shader.GetAttributeIndex(actbuffer.GLSIndex);
                GL.EnableVertexAttribArray(position);
                ValidateBuffer(actbuffer);
                GL.VertexAttribPointer(position, actbuffer.Dimension, VertexAttribPointerType.Float, false, 0, (System.IntPtr)0);
            }

            // DrawInfo entries describe consecutive ranges of one vertex buffer, and sum is the
            // first vertex of each range. For [TRIANGLES 6, LINE_STRIP 4, POINTS 2] the draws
            // start at 0, 6 and 10. An entry of any other mode draws nothing but still advances
            // sum.
            int sum = 0;
            foreach (var drawinfo in gb.DrawInfo)
            {
                if (drawinfo.DrawMode == DrawMode.POINTS)
                {
                    GL.DrawArrays(BeginMode.Points, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.TRIANGLES)
                {
                    GL.DrawArrays(BeginMode.Triangles, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.TRIANGLE_STRIP)
                {
                    GL.DrawArrays(BeginMode.TriangleStrip, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.LINE_STRIP)
                {
                    GL.LineWidth(gb.LineWidth);
                    GL.DrawArrays(BeginMode.LineStrip, sum, drawinfo.VertexNumber);
                }
                sum += drawinfo.VertexNumber;
            }
            // Moves clip coordinates from the -1..1 range into the 0..1 texture range after the
            // divide. With the translation in the last row, x becomes 0.5x + 0.5w, so normalized
            // -1, 0 and 1 land on 0, 0.5 and 1.
            var dimbiasMatrix = new Matrix4(
                0.5f, 0.0f, 0.0f, 0.0f,
                0.0f, 0.5f, 0.0f, 0.0f,
                0.0f, 0.0f, 0.5f, 0.0f,
                0.5f, 0.5f, 0.5f, 1.0f
                );
            // The matrix handed to the object leaves out the 0.0005 offset used when drawing the
            // map.
            gb.MVPLight = new DroidMatrix4(Matrix4.Mult(MVP, dimbiasMatrix));
            gb.ShadowMapTextureID = renderTextureId[0];

            if (gb.ExtraBuffers != null)
            {
                GLBuffer actbuffer = gb.ExtraBuffers.FirstOrDefault(item => item.GLSIndex == GLParameterHelper.VERTEX_POSITION);
                if (actbuffer == null)
                {
                    return;
                }

                GL.DisableVertexAttribArray(shader.GetAttributeIndex(actbuffer.GLSIndex));
            }
        }

        /// <summary>
        /// Draws one object to the screen with its own program. It sets blending and culling, the
        /// optional alpha uniform, the object's extra uniforms, the MVP, its textures and its
        /// vertex attributes, issues the draws from DrawInfo and then disables the attributes it
        /// enabled.
        /// </summary>
        private void RenderForDisplay(IGLBase gb, Matrix4 MVP)
        {
            GL.GetError();
            GL.Enable(EnableCap.Blend);                         // GL_BLEND
            GL.UseProgram(gb.ShProgram.GLID);
            // OnDrawFrame selects back-face culling. So FrontFaceCulling true treats
            // counter-clockwise triangles as front and culls clockwise ones; false does the
            // reverse.
            if (gb.EnableCulling)
            {
                GL.Enable(EnableCap.CullFace);
                if (gb.FrontFaceCulling)
                {
                    GL.FrontFace(FrontFaceDirection.Ccw);
                }
                else
                {
                    GL.FrontFace(FrontFaceDirection.Cw);
                }
            }
            else
            {
                GL.Disable(EnableCap.CullFace);
            }

            // A program whose lookup gives -1 receives no alpha value.
            int actindex = gb.ShProgram.GetUniformIndex(GLParameterHelper.ALPHA.ToString());
            if (actindex != -1)
            {
                GL.Uniform1(actindex, gb.Alpha);
            }
            GL.GetError();

            // Each extra uniform is set according to its type; a type outside the five handled
            // here leaves that uniform untouched.
            for (int i = 0; i < gb.ExtraUniforms.Count; i++)
            {
                if (gb.ExtraUniforms[i].type == UniformType.FLOAT)
                {
                    GL.Uniform1(gb.ShProgram.GetUniformIndex(gb.ExtraUniforms[i].GLSIndex), gb.ExtraUniforms[i].Value_float);
                }
                if (gb.ExtraUniforms[i].type == UniformType.VECTOR3)
                {
                    GL.Uniform3(gb.ShProgram.GetUniformIndex(gb.ExtraUniforms[i].GLSIndex), DroidOTK.FromIVector3(gb.ExtraUniforms[i].Value_Vector3));
                }
                if (gb.ExtraUniforms[i].type == UniformType.VECTOR4)
                {
                    GL.Uniform4(gb.ShProgram.GetUniformIndex(gb.ExtraUniforms[i].GLSIndex), DroidOTK.FromIVector4(gb.ExtraUniforms[i].Value_Vector4));
                }
                if (gb.ExtraUniforms[i].type == UniformType.MATRIX4)
                {
                    Matrix4 matrix = DroidOTK.FromIMatrix4(gb.ExtraUniforms[i].Value_Matrix4);
                    GL.UniformMatrix4(gb.ShProgram
                        .GetUniformIndex(gb.ExtraUniforms[i].GLSIndex), false, ref matrix);
                }
                if (gb.ExtraUniforms[i].type == UniformType.MATRIX3)
                {
                    Matrix3 matrix = DroidOTK.FromIMatrix3(gb.ExtraUniforms[i].Value_Matrix3);
                    GL.UniformMatrix3(gb.ShProgram.GetUniformIndex(gb.ExtraUniforms[i].GLSIndex), false, ref matrix);
                }
            }

            // Set after the extra uniforms, so an extra uniform that uses the MVP name is
            // overwritten by the computed matrix.
            GL.UniformMatrix4(gb.ShProgram.GetUniformIndex(GLParameterHelper.MVP_MATRIX.ToString()), false, ref MVP);

            for (int idtext = 0; idtext < gb.getNTextures(); idtext++)
            {
                if (gb.IsTexturePresent(idtext))
                {
                    GL.GetError();

                    // Texture index n uses unit n, and the sampler uniform is set to the index.
                    if (idtext == 0)
                    {
                        GL.ActiveTexture(TextureUnit.Texture0);
                    }
                    else if (idtext == 1)
                    {
                        GL.ActiveTexture(TextureUnit.Texture1);
                    }
                    else if (idtext == 2)
                    {
                        GL.ActiveTexture(TextureUnit.Texture2);
                    }
                    else if (idtext == 3)
                    {
                        GL.ActiveTexture(TextureUnit.Texture3);
                    }
                    else
                    {
                        GL.ActiveTexture(TextureUnit.Texture0 + idtext);
                    }

                    var progtexid = gb.GetBatAndProgID(idtext);
                    GL.BindTexture(TextureTarget.Texture2D, progtexid.Second.TextureID);
                    GL.Uniform1(gb.ShProgram.GetUniformIndex(progtexid.First), idtext);

                    GL.GetError();
                }
            }

            // ValidateBuffer binds the buffer before VertexAttribPointer, which reads from offset
            // 0 of whichever array buffer is bound. Swapping the two calls would point the
            // attribute at the previous buffer.
            if (gb.ExtraBuffers != null)
            {
                for (int p = 0; p < gb.ExtraBuffers.Count; p++)
                {
                    GLBuffer actbuffer = gb.ExtraBuffers[p];
                    int position = gb.ShProgram.GetAttributeIndex(actbuffer.GLSIndex);
                    GL.EnableVertexAttribArray(position);
                    ValidateBuffer(actbuffer);
                    GL.VertexAttribPointer(position, actbuffer.Dimension, VertexAttribPointerType.Float, false, 0, (System.IntPtr)0);
                }
            }

            int sum = 0;
            foreach (var drawinfo in gb.DrawInfo)
            {
                if (drawinfo.DrawMode == DrawMode.POINTS)
                {
                    GL.DrawArrays(BeginMode.Points, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.TRIANGLES)
                {
                    GL.DrawArrays(BeginMode.Triangles, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.TRIANGLE_STRIP)
                {
                    GL.DrawArrays(BeginMode.TriangleStrip, sum, drawinfo.VertexNumber);
                }
                else if (drawinfo.DrawMode == DrawMode.LINE_STRIP)
                {
                    GL.LineWidth(gb.LineWidth);
                    GL.DrawArrays(BeginMode.LineStrip, sum, drawinfo.VertexNumber);
                }
                sum += drawinfo.VertexNumber;
            }

            // Attribute arrays enabled for this object are turned off again, so they are not left
            // enabled for the next object, which may use another program or fewer buffers.
            if (gb.ExtraBuffers != null)
            {
                for (int p = 0; p < gb.ExtraBuffers.Count; p++)
                {
                    GLBuffer actbuffer = gb.ExtraBuffers[p];
                    GL.DisableVertexAttribArray(gb.ShProgram.GetAttributeIndex(actbuffer.GLSIndex));
                }
            }
        }

        /// <summary>
        /// Builds a program from every registered shader pair through ShaderHelper.LoadShaders and
        /// stores its id in the shared GLShader; the GL context must be current.
        /// </summary>
        private void PreLoadShaders()
        {
            GLShader[] shaders = Shaderhelper.GLAllShaders;
            for (int i = 0; i < shaders.Length; i++)
            {
                shaders[i].GLID = ShaderHelper.LoadShaders(shaders[i].VertexShader, shaders[i].FragmentShader);
            }
        }

        /// <summary>
        /// Gives each child object's not-yet-generated extra buffers a GL buffer and uploads their
        /// data once; later content changes go through ValidateBuffer when IsDirty is set. Because
        /// it runs every frame, objects added through the queue get their buffers before the draw
        /// that follows.
        /// </summary>
        private unsafe void SetBuffers()
        {
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list[i].ChildTree.Count; j++)
                {
                    var gb = list[i].ChildTree[j]; {
                        int buf1;
                        for (int p = 0; p < gb.ExtraBuffers.Count; p++)
                        {
                            GLBuffer actbuffer = gb.ExtraBuffers[p];
                            if (!actbuffer.Generated)
                            {
                                GL.GenBuffers(1, &buf1);
                                GL.BindBuffer(BufferTarget.ArrayBuffer, buf1);
                                actbuffer.ID = buf1;
                                // Size counts 4-byte float elements: a Size of 300 uploads 1200
                                // bytes from the unmanaged pointer Buffer.
                                GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(4 * actbuffer.Size), (IntPtr)(void*)actbuffer.Buffer, BufferUsage.StaticDraw);
                                actbuffer.Generated = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the buffer and, only when it is marked dirty, re-uploads the whole content and
        /// clears the flag; the binding stays in place for the caller.
        /// </summary>
        private unsafe void ValidateBuffer(GLBuffer glbuffer)
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, glbuffer.ID);
            if (glbuffer.IsDirty)
            {
                GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(4 * glbuffer.Size), (IntPtr)(void*)glbuffer.Buffer, BufferUsage.StaticDraw);
                glbuffer.IsDirty = false;
            }
        }

        public bool TouchDisabled { get; set; }
        private TipoTouch ActualTouch;
        float previousX, previousY;

        /// <summary>
        /// Returns true for every event, so the view always consumes touches, and while
        /// TouchDisabled is set nothing else happens. A Down or Move that hits a blocking object is
        /// handled by the objects alone and leaves the camera untouched.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (TouchDisabled)
            {
                return true;
            }
            float x = previousX;
            float y = previousY;
            x = e.GetX();  // returns the X coord of the touch press.
            y = e.GetY();  // returns the Y coord of the touch press.
            MotionEventActions act = e.Action;
            System.Console.WriteLine(act.ToString());
            switch (e.Action)
            {
                case MotionEventActions.Move:

                    if (FireTouchMove(new PointF(e.GetX(), e.GetY())))
                    {
                        return true;
                    }

                    if (ActualTouch == TipoTouch.PAN)
                    {
                        // Pixel deltas since the last handled move, divided by the screen density
                        // and by 4: with density 2, an 80 pixel drag gives 10.
                        float scaleX = (x - previousX) / density / 4f;
                        float scaleY = (y - previousY) / density / 4f;
                        // In translation mode the camera moves by 3 percent of that value, with Y
                        // negated because screen Y grows downward, so the 80 pixel drag above
                        // moves it 0.3 units. Any other pan mode turns the camera instead.
                        // STATUS_NEW blocks both, while the pan events are still raised.
                        if (actualPanMode == PanMode.Translation && actualStatus != Status.STATUS_NEW)
                        {
                            Translate(DroidOTK.FromIVector3(_CameraView.TranslationView), new Vector4(scaleX * 0.03f, -scaleY * 0.03f, 0, 0));
                        }
                        else if (actualStatus != Status.STATUS_NEW)
                        {
                            // A vertical drag tilts the camera about X through Ruota; a horizontal
                            // drag adds to AngleZ.
                            Ruota(OTK.CreateVector3(scaleY, 0, 0));
                            RuotaZ(_CameraView.AngleZ + scaleX);

                        }
                        // Objects hit when the finger went down keep receiving pan and zoom events
                        // for the whole gesture, even after the finger leaves them.
                        if (gclistDown != null)
                        {
                            foreach (var gclist in gclistDown)
                            {
                                gclist.glb.FirePanApplied(new PanEventArgs(scaleX, scaleY, (DateTime.Now - timedown).TotalMilliseconds));
                            }
                        }
                        PanGesture?.Invoke(this, new PanEventArgs(scaleX, scaleY, (DateTime.Now - timedown).TotalMilliseconds));
                        previousX = x;
                        previousY = y;
                    }
                    if (ActualTouch == TipoTouch.ZOOM)
                    {
                        // Distance between the first two pointers. Each zoom step is relative to
                        // the previous move, not to the gesture start, because firstDistance is
                        // updated every time: fingers going from 200 to 250 pixels apart give
                        // 1.25. A zero distance is skipped, so it never becomes the next divisor.
                        float newDist = spacing(e);
                        if (newDist > 0)
                        {
                            float zoomscale = newDist / firstDistance;
                            firstDistance = newDist;
                            if (actualStatus != Status.STATUS_NEW)
                            {
                                ZoomWithTranslation(zoomscale);
                            }
                            if (gclistDown != null)
                            {
                                foreach (var gclist in gclistDown)
                                {
                                    gclist.glb.FireZoomApplied(new ZoomEventArgs(zoomscale));
                                }
                            }
                            ZoomApplied?.Invoke(this, new ZoomEventArgs(zoomscale));
                            // Rotation is incremental as well: the previous angle of the line
                            // between the two fingers minus the new one, in degrees, is added to
                            // AngleZ.
                            var newangle = rotation(e);
                            var scaledif = firstAngle - newangle;
                            if (actualStatus != Status.STATUS_NEW)
                            {
                                RuotaZ(_CameraView.AngleZ + scaledif);

                            }
                            firstAngle = newangle;
                        }
                    }
                    break;
                // The gesture ends; objects under the lifted finger get a touch up and the others
                // get a touch out.
                case MotionEventActions.Up:
                    ActualTouch = TipoTouch.NONE;
                    FireTouchUp(new PointF(e.GetX(), e.GetY()));


                    break;
                // timedown starts the clock whose elapsed milliseconds are sent with every pan
                // event. The objects hit here become the gesture's targets. If one of them blocks
                // propagation, ActualTouch is not set to PAN and no camera gesture starts.
                case MotionEventActions.Down:
                    timedown = DateTime.Now;
                    if (FireTouchDown(new PointF(e.GetX(), e.GetY())))
                    {
                        return true;
                    }
                    firstPoint = new PointF(e.GetX(), e.GetY());
                    previousX = x;
                    previousY = y;
                    ActualTouch = TipoTouch.PAN;


                    break;
                // A second finger turns the gesture into a zoom and records the starting spacing
                // and angle for the incremental steps in the Move branch.
                case MotionEventActions.Pointer2Down:
                    ActualTouch = TipoTouch.ZOOM;
                    firstDistance = spacing(e);
                    firstPoint = new PointF(e.GetX(0), e.GetY(0));
                    secondPoint = new PointF(e.GetX(1), e.GetY(1));
                    mediumPoint = MediumPoint(firstPoint, secondPoint);
                    firstAngle = rotation(e);

                    break;
                // Lifting either finger of a pinch ends the whole gesture, so the remaining finger
                // does not continue as a pan until a new Down.
                case MotionEventActions.PointerUp:
                case MotionEventActions.Pointer2Up:
                    FireTouchUp(new PointF(e.GetX(), e.GetY()));
                    ActualTouch = TipoTouch.NONE;
                    break;
                case MotionEventActions.Cancel:
                    break;

                case MotionEventActions.Outside:
                    break;
                case MotionEventActions.PointerDown:
                    break;
            }

            return true;
        }

        /// <summary>
        /// By default this only logs the step; subclasses decide how a pinch changes the camera.
        /// </summary>
        protected virtual void ZoomWithTranslation(float scale)
        {
            System.Console.WriteLine("scale: " + scale.ToString());
        }

        /// <summary>
        /// Angle in degrees, between -180 and 180 as Atan2 returns it, of the vector from pointer 1
        /// to pointer 0.
        /// </summary>
        private float rotation(MotionEvent e)
        {
            double delta_x = (e.GetX(0) - e.GetX(1));
            return (float)MathHelper.RadiansToDegrees(Math.Atan2(e.GetY(0) - e.GetY(1), delta_x));
        }

        private PointF MediumPoint(PointF f, PointF s)
        {
            var x = Math.Min(f.X, s.X);
            var y = Math.Min(f.Y, s.Y);
            return new PointF(x - Math.Abs(f.X - s.X), y - Math.Abs(f.Y - s.Y));
        }

        /// <summary>
        /// Euclidean distance in pixels between the first two pointers.
        /// </summary>
        private float spacing(MotionEvent e)
        {
            float x = e.GetX(0) - e.GetX(1);
            float y = e.GetY(0) - e.GetY(1);
            return (float)Math.Sqrt(x * x + y * y);
        }

        private float spacing(PointF p1, PointF p2)
        {
            float x = p1.X - p2.X;
            float y = p1.Y - p2.Y;
            return (float)Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Sends a touch move, with the local point, to every object hit at p, and a touch out to
        /// each top-level object that was not hit. It returns true when a hit object blocks
        /// propagation, which stops the camera gesture for this move. It also resets the status to
        /// free, which the ActualStatus setter ignores while the status is STATUS_NEW.
        /// </summary>
        protected virtual bool FireTouchMove(PointF p)
        {
            var px = p.X;
            var py = p.Y;
            bool lockview = false;
            var inside = clickObjects(px, py, ref lockview);
            foreach (var gclist in inside)
            {
                if (gclist.glb != null)
                    gclist.glb.FireTouchMove(new TouchEventArgs(gclist.touchP.X, gclist.touchP.Y));
            }

            var outsizde = list.ToList();
            foreach (var gb in inside)
            {
                outsizde.Remove(gb.glb);
            }
            foreach (var gb in outsizde)
            {
                gb.FireTouchOut(new TouchEventArgs(px, py));
            }

            ActualStatus = Status.STATUS_FREE;
            return lockview;
        }

        /// <summary>
        /// Follows the same pattern as FireTouchMove for a lifted finger, including the status
        /// reset.
        /// </summary>
        protected virtual bool FireTouchUp(PointF p)
        {
            var px = p.X;
            var py = p.Y;
            bool lockview = false;
            var inside = clickObjects(px, py, ref lockview);
            foreach (var gclist in inside)
            {
                if (gclist.glb != null)
                    gclist.glb.FireTouchUp(new TouchEventArgs(gclist.touchP.X, gclist.touchP.Y));
            }
            var outsizde = list.ToList();
            foreach (var gb in inside)
            {
                outsizde.Remove(gb.glb);
            }
            foreach (var gb in outsizde)
            {
                gb.FireTouchOut(new TouchEventArgs(px, py));
            }

            ActualStatus = Status.STATUS_FREE;
            return lockview;
        }
        /// <summary>
        /// Targets of the current gesture, replaced on each Down; pan and zoom events are forwarded
        /// to them.
        /// </summary>
        List<GLBaseAndTouchPoint> gclistDown;
        /// <summary>
        /// Records the hits of a new touch as the gesture's targets, raises touch began on them and
        /// touch out on the other top-level objects; unlike the move and up handlers, it leaves the
        /// status alone.
        /// </summary>
        protected virtual bool FireTouchDown(PointF p)
        {
            var px = p.X;
            var py = p.Y;
            bool lockview = false;
            gclistDown = clickObjects(px, py, ref lockview);
            foreach (var gclist in gclistDown)
            {
                if (gclist.glb != null)
                    gclist.glb.FireTouchBegan(new TouchEventArgs(gclist.touchP.X, gclist.touchP.Y));

            }

            var outsizde = list.ToList();
            foreach (var gb in gclistDown)
            {
                outsizde.Remove(gb.glb);
            }
            foreach (var gb in outsizde)
            {
                gb.FireTouchOut(new TouchEventArgs(px, py));
            }

            return lockview;
        }

        /// <summary>
        /// Works in two passes. The first tests screen-space objects (PercentualProjection 0)
        /// directly in normalized coordinates; if a hit object has TouchPropagate false, only these
        /// hits are returned and lockview is set. Otherwise the second pass casts a ray from the
        /// camera and tests each projected top-level object where the ray meets the plane z = gb.Z
        /// in that object's model space. Both passes run from the end of the list, so later, higher
        /// objects come first in the result.
        /// </summary>
        private List<GLBaseAndTouchPoint> clickObjects(float x, float y, ref bool lockview)
        {
            List<GLBaseAndTouchPoint> selectedGB = new List<GLBaseAndTouchPoint>();
            // Converts pixels to the -1..1 range with Y flipped: on a 1080 by 1920 screen, a touch
            // at (540, 480) becomes (0, 0.5).
            float normalizedX = 2.0f * x / ScreenWidth - 1.0f;
            float normalizedY = 1.0f - 2.0f * y / screenHeight;

            Console.WriteLine(string.Format("Click x: {0} y: {1} ", normalizedX, normalizedY));

            var locked = false;
            // The outer loop stops after the parent whose child blocked propagation, but the
            // remaining children of that parent are still tested.
            for (int o = list.Count - 1; o >= 0 && !locked; o--)
            {
                for (int i = list[o].ChildTree.Count - 1; i >= 0; i--)
                {
                    {
                        var gb = list[o].ChildTree[i];
                        float xn = 0, yn = 0;
                        // The object's translation is subtracted first, so PointIsInside works
                        // relative to the object's position: a touch at (0.2, 0.5) on an object
                        // translated by (0.1, 0.4) is tested at (0.1, 0.1).
                        if (gb.PercentualProjection == 0f && gb.Visible && !gb.InvisibleTouch && gb.PointIsInside(new PointF(normalizedX - gb.Translation.X, normalizedY - gb.Translation.Y), ref xn, ref yn, false))
                        {
                            if (!gb.TouchPropagate)
                            {
                                locked = true;
                            }
                            selectedGB.Add(new GLBaseAndTouchPoint()
                            {
                                glb = gb,
                                touchP = new PointF(xn, yn)
                            });
                        }
                    }

                }
            }
            lockview = locked;
            if (locked)
            {
                return selectedGB;
            }

            // Point on the near plane in clip space; the inverse projection takes it to eye space,
            // where z and w are replaced to make it a direction looking down -Z.
            Vector4 ray_clip = new Vector4(normalizedX, normalizedY, -1.0f, 1.0f);
            var inverseProjection = Matrix4.Invert(_Projection);
            var inverseView = Matrix4.Invert(_CameraView.FinalView.ToMatrix4());
            Vector4 ray_eye = Vector4.Transform(ray_clip, inverseProjection);
            ray_eye = new Vector4(ray_eye.X, ray_eye.Y, -1.0f, 0.0f);
            Vector4 result;
            result = new Vector4();

            for (int i = list.Count - 1; i >= 0; i--)
            {
                var gb = list[i];

                try
                {
                    if (!gb.Visible)
                    {
                        continue;
                    }
                    var ModelM = DroidOTK.FromIMatrix4(gb.ModelM);
                    if (gb.PercentualProjection == 0f)
                    {
                        continue;
                    }
                    // The ray direction and the camera eye are both brought into the object's
                    // model space, so the plane test can use the fixed height gb.Z.
                    Matrix4 invertedmodel = Matrix4.Invert(ModelM);
                    Vector4 ray_worldbApp4 = Vector4.Transform(ray_eye, inverseView);
                    ray_worldbApp4 = Vector4.Transform(ray_worldbApp4, invertedmodel);
                    Vector3 ray_worldbApp = new Vector3(ray_worldbApp4.X, ray_worldbApp4.Y, ray_worldbApp4.Z);

                    ray_worldbApp = Vector3.Normalize(ray_worldbApp);

                    Vector4 camerapos = new Vector4(_CameraView.EyeX, _CameraView.EyeY, _CameraView.EyeZ, 1.0f);
                    camerapos = Vector4.Transform(camerapos, Matrix4.Invert(_CameraView.View_RotoTranslation.ToMatrix4()));
                    camerapos = Vector4.Transform(camerapos, invertedmodel);
                    // Ray-plane intersection: t = (gb.Z - eye.z) / ray.z, and x and y advance by t
                    // along the ray. With the eye at (0, 0, 5), a ray along (0.1, 0, -1) and gb.Z
                    // of 0, the hit is (0.5, 0, 0). A ray with zero z gives non-finite
                    // coordinates.
                    result.X = (camerapos.X) + (ray_worldbApp.X) * (gb.Z - camerapos.Z) / ray_worldbApp.Z;
                    result.Y = (camerapos.Y) + (ray_worldbApp.Y) * (gb.Z - camerapos.Z) / ray_worldbApp.Z;
                    result.Z = gb.Z;
                    result.W = 1.0f;
                    //Here we have to find the intersection with the the normal of the tToucheable mesh of the object, which case by case is the z
                    if (gb.PointIsInside(new PointF(result.X, result.Y), ref x, ref y, true))
                    {
                        x = result.X;
                        y = result.Y;
                        selectedGB.Add(new GLBaseAndTouchPoint()
                        {
                            glb = gb,
                            touchP = new PointF(x, y)
                        });
                    }
                }
                catch (Exception e)
                {

                }
            }

            return selectedGB;
        }

        /// <summary>
        /// Projects a point given in the object's model space, using the object's last stored model
        /// matrix, the current final view and the projection, and divides by w. The result is in
        /// normalized device coordinates (-1..1, Y up), not pixels: clip (0.5, -0.2, z, 2) gives
        /// (0.25, -0.1). Both arguments must be the Droid wrapper types.
        /// </summary>
        public PointF GetScreenCoordinatesFrom3DPosition(IVector4 pos, IGLBase gb)
        {
            var ModelM = (gb.ModelM as DroidMatrix4).Value;

            Matrix4 mvp = Matrix4.Mult(ModelM, Matrix4.Mult(_CameraView.FinalView.ToMatrix4(), _Projection));
            Vector4 pos2d = Vector4.Transform((pos as DroidVector4).Value, mvp);
            pos2d.X /= pos2d.W;
            pos2d.Y /= pos2d.W;

            return new PointF(pos2d.X, pos2d.Y);
        }

        /// <summary>
        /// Inverse of the method above for one object. Here p is already in normalized -1..1
        /// coordinates, unlike clickObjects, which takes pixels. The ray meets the plane at
        /// zintersection, or at gb.Z when zintersection is null, in the object's model space.
        /// Returns null for a hidden or screen-space object, and for a hit outside the object
        /// unless alsonotinside is set.
        /// </summary>
        public IVector3 Get3DpositionFromScreenCoordinates(PointF p, IGLBase glbase, float? zintersection = null, bool alsonotinside = false)
        {
            float normalizedX = p.X;
            float normalizedY = p.Y;
            var inverseProjection = Matrix4.Invert(_Projection);
            var inverseView = Matrix4.Invert(_CameraView.FinalView.ToMatrix4());
            Vector4 ray_clip = new Vector4(p.X, p.Y, -1.0f, 1.0f);

            Vector4 ray_eye = Vector4.Transform(ray_clip, inverseProjection);
            ray_eye = new Vector4(ray_eye.X, ray_eye.Y, -1.0f, 0.0f);
            Vector4 result;
            result = new Vector4();

            var gb = glbase;
            {
                float x = 0, y = 0;
                {
                    if (!gb.Visible)
                    {
                        return null;
                    }
                    var ModelM = DroidOTK.FromIMatrix4(gb.ModelM);
                    if (gb.PercentualProjection == 0f)
                    {
                        return null;
                    }
                    Matrix4 invertedmodel = Matrix4.Invert(ModelM);
                    Vector4 ray_worldbApp4 = Vector4.Transform(ray_eye, inverseView);
                    ray_worldbApp4 = Vector4.Transform(ray_worldbApp4, invertedmodel);
                    Vector3 ray_worldbApp = new Vector3(ray_worldbApp4.X, ray_worldbApp4.Y, ray_worldbApp4.Z);

                    ray_worldbApp = Vector3.Normalize(ray_worldbApp);

                    Vector4 camerapos = new Vector4(_CameraView.EyeX, _CameraView.EyeY, _CameraView.EyeZ, 1.0f);
                    camerapos = Vector4.Transform(camerapos, Matrix4.Invert(_CameraView.View_RotoTranslation.ToMatrix4()));
                    camerapos = Vector4.Transform(camerapos, invertedmodel);
                    result.X = (camerapos.X) + (ray_worldbApp.X) * ((zintersection != null ? (float)zintersection : gb.Z) - camerapos.Z) / ray_worldbApp.Z;
                    result.Y = (camerapos.Y) + (ray_worldbApp.Y) * ((zintersection != null ? (float)zintersection : gb.Z) - camerapos.Z) / ray_worldbApp.Z;
                    result.Z = zintersection != null ? (float)zintersection : gb.Z;
                    result.W = 1.0f;
                    //Here we have to find the intersection with the the normal of the tToucheable mesh of the object, which case by case is the z
                    if (gb.PointIsInside(new PointF(result.X, result.Y), ref x, ref y, true) || alsonotinside)
                    {
                        return OTK.CreateVector3(result.X, result.Y, result.Z);
                    }

                }

            }
            return null;
        }

        public float AngleZ => _CameraView.AngleZ;

        /// <summary>
        /// Stores the new absolute angle with no range limit, unlike the X and Y limits in Ruota.
        /// </summary>
        protected virtual void RuotaZ(float angle)
        {
            System.Console.WriteLine("Camera eye: {0} {1} {2} ", _CameraView.EyeX, _CameraView.EyeY, _CameraView.EyeZ);
            _CameraView.AngleZ = angle;
        }

        /// <summary>
        /// Adds vec to the camera's accumulated rotation in degrees. A step that would take X or Y
        /// beyond 80 degrees in either direction is dropped whole rather than clamped: at X 78, a
        /// step of 5 is ignored and X stays 78.
        /// </summary>
        public virtual void Ruota(IVector3 vec)
        {
            Vector3 vector =
                 DroidOTK.FromIVector3(vec);
            var totalang = DroidOTK.FromIVector3(_CameraView.RotationView) + vector;
            if (Math.Abs(totalang.X) > 80)
            {
                return;
            }
            if (Math.Abs(totalang.Y) > 80)
            {
                return;
            }
            ((DroidVector3)_CameraView.RotationView).Value += vector;

        }

        /// <summary>
        /// vec is the current translation and vectosum is the step. The step is first rotated by
        /// -AngleZ about Z, so it follows the camera's Z rotation. A result outside ±3.5 on X or Y
        /// drops the whole step: from X 3.4, a step of 0.2 is ignored.
        /// </summary>
        protected virtual void Translate(Vector3 vec, Vector4 vectosum)
        {
            if (actualStatus == Status.STATUS_NEW)
                return;
            Matrix4 M = Matrix4.Identity;
            RotateModel(ref M, new Vector3(0, 0, -_CameraView.AngleZ));
            vectosum = Vector4.Transform(vectosum, M);
            if (Math.Abs(vec.X + vectosum.X) > 3.5)
            {
                return;
            }
            if (Math.Abs(vec.Y + vectosum.Y) > 3.5)
            {
                return;
            }
            ((DroidVector3)_CameraView.TranslationView).Value = vec + new Vector3(vectosum);

            return;
        }
        protected Orientation orientationIsPortait;
        protected bool ActuallyVisible;
        public Orientation lastOrientation;
        private float _zoom;
        private GLText2D gltext2D;
        public Orientation OrientationIsPortait
        {
            get { return orientationIsPortait; }
            set
            {
                if (value != orientationIsPortait)
                {
                    this.orientationIsPortait = value;
                }
            }
        }
        /// <summary>
        /// Stores the new size and aspect ratio and rebuilds the camera projection; the light
        /// projection is left as it was.
        /// </summary>
        private void ResizeViewPort(int width, int height)
        {
            screenWidth = width;
            screenHeight = height;
            widthHeightRatio = ScreenWidth / screenHeight;
            SetupPerspective();
            // A shadow map made before is made again at the new size, on the GL thread.
            if (ShadowEnabled && fboId != null)
                ActionBeforeDrawing.Enqueue(() => { generateShadowFBO(); ShadowMapDirty = true; });
        }



        /// <summary>
        /// Divides the field of view by the factor, so factors above 1 narrow it and zoom in.
        /// Results outside the limits are dropped whole: with the default 21..62 limits and 45
        /// degrees, a factor of 1.5 gives 30 and is applied, while 0.5 gives 90 and is ignored.
        /// </summary>
        protected virtual void Zoom(float zoom)
        {
            var newfov = _CameraView.FieldOfView / zoom;
            Console.WriteLine(string.Format("_fieldofView {0}", newfov));
            if (newfov < minFieldOfView || newfov > maxFieldOfView)
            {
                return;
            }
            _CameraView.FieldOfView = newfov;
            SetupPerspective();
        }

        /// <summary>
        /// Not queued; the buffer is deleted at the next frame's DeleteBuffers or in
        /// DisposeGLBases, and a buffer already listed is not added twice.
        /// </summary>
        public void AddBufferToDelete(GLBuffer glBuffer)
        {
            if (!listBufferToDelete.Contains(glBuffer))
            {
                listBufferToDelete.Add(glBuffer);
            }
        }

        /// <summary>
        /// Copies every pending id into an array, deletes them all in one GL call, then frees each
        /// buffer's data with Marshal.FreeHGlobal. Buffer must therefore point to memory from
        /// AllocHGlobal and must not be used afterwards. With nothing pending, the GL call gets a
        /// count of zero.
        /// </summary>
        private unsafe void DeleteBuffers()
        {
            int[] buffers = new int[listBufferToDelete.Count];
            int count = 0;
            List<GLBuffer> tmp = new List<GLBuffer>();
            while (listBufferToDelete.Count > 0)
            {
                buffers[count] = listBufferToDelete[0].ID;
                tmp.Add(listBufferToDelete[0]);
                listBufferToDelete.RemoveAt(0);
                count++;
            }

            GL.DeleteBuffers(count, buffers);
            while (tmp.Count > 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)(void*)tmp[0].Buffer);
                tmp.RemoveAt(0);
            }
        }

        /// <summary>
        /// Queued with no duplicate check; the texture reaches RemoveTextures in the texture step
        /// of the same frame.
        /// </summary>
        public void AddTextureToRemove(BitmapAndTexture bat)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                listBatToRemove.Add(bat);
            });
        }

        /// <summary>
        /// Queued; a texture already pending or already in listBatActuallyLoaded is ignored, so
        /// repeated calls add it once.
        /// </summary>
        public void AddTexture(BitmapAndTexture bat)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                if (!listBatToAdd.Contains(bat) && !listBatActuallyLoaded.Contains(bat))
                {
                    listBatToAdd.Add(bat);
                }
            });
        }

        /// <summary>
        /// Runs the action on the Android UI thread through the activity passed to the constructor,
        /// whereas ActionBeforeDrawing runs on the render thread.
        /// </summary>
        public void InvokeOnMainThread(Action action)
        {
            ((Activity)sizereceiver).RunOnUiThread(action);
        }

        /// <summary>
        /// Both passes share one viewport sized to the screen. With ShadowEnabled, the shadow
        /// framebuffer is bound and may be refilled from the light's view. Then the screen is
        /// cleared to black, every object is drawn with the camera projection and FinalView, and
        /// the buffers are swapped.
        /// </summary>
        public void OnDrawFrame()
        {
            GL.Viewport(0, 0, (int)screenWidth, (int)screenHeight);

            if (ShadowEnabled)
            {
                // The shadow map is redrawn only when marked dirty, meaning an object was added or
                // removed, a shadow flag changed, the light moved or the screen changed size.
                // Otherwise the previous depth texture is reused.
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fboId[0]);
                if (ShadowMapDirty)
                {
                    //Clearing
                    GL.ClearColor(1.0f, 1.0f, 1.0f, 1);
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                    GL.CullFace(CullFaceMode.Front);
                    // Only top-level objects with ShadowMappingEnabled are passed; their children
                    // are drawn because of the parent's flag.
                    TransformAndRenderGBList(
                        list
                            .Where(item => item.ShadowMappingEnabled == true).ToList()
                        , _ProjectionLight, _ViewLight, RenderForShadowMapping);
                    ShadowMapDirty = false;
                }
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.ClearColor(0f, 0f, 0f, 1.0f);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // The source colour is added unscaled and the destination is scaled by one minus the
            // source alpha, which is the blend for colours already multiplied by their alpha.
            GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
            GL.CullFace(CullFaceMode.Back);

            TransformAndRenderGBList(list, this._Projection, _CameraView.FinalView.ToMatrix4(), RenderForDisplay);

            SwapBuffers();
        }
        protected override void OnResize(EventArgs e)
        {
            ActuallyVisible = true;
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }


        /// <summary>
        /// MakeCurrent comes before the guard, so the context is current even on repeated loads,
        /// while setup runs only on the first call. The RenderFrame handler fixes the per-frame
        /// order: queued actions, texture loads and removals, buffer uploads and deletions, camera
        /// update, drawing, then AfterDrawing.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            MakeCurrent();
            if (!firsttime)
            {
                return;
            }
            firsttime = false;
            base.OnLoad(e);

            SetupGL();
            UpdateFrame += (sender, args) =>
            {
            };
            RenderFrame += (sender, args) =>
            {
                MakeCurrent();

                BeforeDrawing();
                BitmapAndTextureEx.LoadTextures(listBatToAdd, listBatActuallyLoaded);
                BitmapAndTextureEx.RemoveTextures(listBatToRemove, listBatActuallyLoaded);
                SetBuffers();
                DeleteBuffers();

                _CameraView.RotoTranslate();
                // FinalView combines the camera's roto-translation with the look-at view;
                // clickObjects, GetScreenCoordinatesFrom3DPosition and
                // Get3DpositionFromScreenCoordinates all read the value built here.
                _CameraView.FinalView = _CameraView.View_RotoTranslation.Mult(_View);

                OnDrawFrame();

                AfterDrawing();

            };
            // Starts the loop at a requested rate of 30 per second.
            this.Run(30);
        }

        /// <summary>
        /// Takes the time since the previous call as the frame time, creates the text object on
        /// first use and queues it, and refreshes its text at most every two seconds. At 0.033
        /// seconds per call it shows an elapsed time of 33.00 and an FPS of 30.30.
        /// </summary>
        private void AddFPSInfoOnScreen()
        {
            var elapsedSeconds = (DateTime.Now - time).TotalMilliseconds / 1000d;
            time = DateTime.Now;

            if (gltext2D == null)
            {
                float scalew = 1f, scaleh = 0.06f;
                IColorFactory colorfac = Mvx.IoCProvider.Resolve<IColorFactory>();
                gltext2D = new GLText2D((int)WFromPerc(scalew), (int)HFromPerc(scaleh), FontType.Arial, colorfac.FromColor(Color.White), colorfac.FromColor(Color.Transparent), this);
                gltext2D.InitialDestination = new RectangleF(0.99f - scalew, 0.99f - scaleh, scalew, scaleh);
                AddBaseRender(gltext2D);
            }
            if ((DateTime.Now - timedrawFPS).TotalSeconds > 2)
            {
                gltext2D.Text = String.Format("Elapsed: {0:0.00},FPS: {1:0.00}", elapsedSeconds * 1000d, 1 / elapsedSeconds);
                timedrawFPS = DateTime.Now;
            }
        }

        /// <summary>
        /// Requests an ES 2.0 context and tries the default settings first, then two explicit
        /// graphics modes. Each failure is logged before the next attempt, and the final exception
        /// is thrown only when all three attempts fail.
        /// </summary>
        protected override void CreateFrameBuffer()
        {
            ContextRenderingApi = GLVersion.ES2;
            try
            {
                Android.Util.Log.Verbose("TexturedCube", "Loading with default settings");

                // if you don't call this, the context won't be created
                base.CreateFrameBuffer();
                return;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Verbose("TexturedCube", "{0}", ex);
            }

            // this is a graphics setting that sets everything to the lowest mode possible so
            // the device returns a reliable graphics setting.
            try
            {
                Android.Util.Log.Verbose("TexturedCube", "Loading with custom Android settings (low mode)");
                GraphicsMode = new AndroidGraphicsMode(new ColorFormat(16), 0, 0, 0, 0, false);
                // if you don't call this, the context won't be created
                base.CreateFrameBuffer();
                return;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Verbose("TexturedCube", "{0}", ex);
            }

            // if everything else fails, do something, anything!
            try
            {
                Android.Util.Log.Verbose("TexturedCube", "Loading with no Android settings");
                GraphicsMode = new AndroidGraphicsMode(new ColorFormat(0, 0, 0, 0), 4, 0, 0, 0, false);
                // if you don't call this, the context won't be created
                base.CreateFrameBuffer();
                return;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Verbose("TexturedCube", "{0}", ex);
            }
            throw new Exception("Can't load egl, aborting");
        }
        public float ScreenWidth => screenWidth;
        public float ScreenHeight => screenHeight;

        /// <summary>
        /// Once the status is STATUS_NEW, the setter ignores every value, so only UnlockStatus
        /// returns it to free; while it lasts, touches cannot pan, rotate or translate the camera.
        /// </summary>
        public virtual Status ActualStatus
        {
            get
            {
                return actualStatus;
            }
            set
            {
                if (actualStatus != Status.STATUS_NEW)
                {
                    actualStatus = value;
                }
            }
        }

        /// <summary>
        /// Rebuilds the projection for the new size, records the size and notifies the size
        /// receiver given to the constructor.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            ResizeViewPort(w, h);
            SizeScreen = new System.Drawing.Size(w, h);
            sizereceiver.SizeChanged(SizeScreen);
        }

        /// <summary>
        /// Setting this also overwrites the width, height and aspect ratio that the viewport,
        /// picking and later projections use, but it does not rebuild the projection.
        /// </summary>
        public System.Drawing.Size SizeScreen
        {
            get { return sizeScreen; }
            set
            {
                sizeScreen = value;
                screenWidth = value.Width;
                screenHeight = value.Height;
                widthHeightRatio = screenWidth / screenHeight;
            }
        }

        /// <summary>
        /// The only way out of STATUS_NEW, because the ActualStatus setter refuses changes while
        /// the status is STATUS_NEW.
        /// </summary>
        public virtual void UnlockStatus() => actualStatus = Status.STATUS_FREE;

        public object LockDuringDraw { get => lockDuringDraw; set => lockDuringDraw = value; }

        public float WidthHeightRatio => widthHeightRatio;

        /// <summary>
        /// Converts a span in normalized units, where the full screen measures 2, into pixels: on a
        /// 1080 pixel wide screen, WFromPerc(1) is 540 and WToPerc(540) gives 1 again.
        /// </summary>
        public float WFromPerc(float perc)
        {
            return ScreenWidth * perc / 2;
        }
        public float HFromPerc(float perc)
        {
            return ScreenHeight * perc / 2;
        }
        public float WToPerc(float value)
        {
            return (value) / ScreenWidth * 2;
        }
        public float HToPerc(float value)
        {
            return (value) / ScreenHeight * 2;
        }

        /// <summary>
        /// Always 0 here.
        /// </summary>
        public float NavigationBarSizeperc()
        {
            return 0f;
        }

        /// <summary>
        /// Queued: removes the object, drops the shadow-flag subscription, marks the shadow map
        /// dirty and raises the object's removed event; the object is not disposed.
        /// </summary>
        public void RemoveBaseRender(IGLBase br)
        {
            ActionBeforeDrawing.Enqueue(() =>
            {
                list.Remove(br);
                br.ShadowMappingEnableChanged -= Br_ShadowMappingEnableChanged;
                ShadowMapDirty = true;
                br.FireRemovedFromMultirender();
            });
        }
        /// <summary>
        /// Display density read in the constructor; pan deltas are divided by it, so equal physical
        /// drags give equal steps on different screens.
        /// </summary>
        private float density;
        private PointF mediumPoint;
        /// <summary>
        /// firstAngle and firstDistance hold the two-finger angle and spacing from the previous
        /// event, not from the start of the gesture.
        /// </summary>
        private float firstAngle;
        private PointF firstPoint;
        private PointF secondPoint;
        private float firstDistance;
        private float secondDistance;
        private DateTime timedown;

        /// <summary>
        /// Private wrapper; set by object changes, light changes and resizes, and cleared by
        /// OnDrawFrame after the map is redrawn.
        /// </summary>
        private bool ShadowMapDirty { get => _ShadowMapDirty; set => _ShadowMapDirty = value; }
        /// <summary>
        /// Camera state shared by drawing and picking; created in the constructor and filled in by
        /// Initialize.
        /// </summary>
        public CameraView _CameraView { get; set; }
    }

}
