/*
 * Builds and runs the main menu screen drawn through the multirender: a full-screen background, a
 * logo, a selected-map banner, a user info strip, four text buttons and a spinning free-map
 * button. Initialize creates every GL object, so it must run before MapSelected, CheckLogin or
 * CheckFreeMap, which all touch those objects; DidAppear calls Initialize and then MapSelected.
 * CheckMap fills the local map database, picks the current map and loads it on a worker task.
 * While the map loads, ButtonDisabled makes button touches do nothing. The free-map button rotates
 * in cycles that restart after a pause unless BackGroundMode is set.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Drawing;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;
using GLImage = GLRendering.GLComponents.Interfaces.IImage;
using FontType = GLRendering.GLComponents.Interfaces.FontType;
using System.IO.Compression;
using Plugin.Connectivity;
using GLComponents.Interfaces;
using System.Threading;
using Newtonsoft.Json;
using App3.JsonCommunication;

namespace App3.Domain.Views
{
    /// <summary>
    /// This class contains all the objects which must be drawn. It implements the IGLview interface, 
    /// so, when you build an object which implements that interface, you can add it to the multirender.
    /// </summary>
    public class GLMainController : GLBaseController, GLRendering.GLComponents.IGLView
    {
        /// <summary>
        /// Fades the logo, the button frames and the button texts in; its alpha range is set near
        /// the end of Initialize.
        /// </summary>
        GLAlphaAnimation glAlpha;
        /// <summary>
        /// Slides the selected-map banner from x -1 to 0; MapSelected adds the banner to it.
        /// </summary>
        GLRotoTranslationAnimation glTranslation;
        GLText2D glSelectedMap;
        GLText2DWithImage glUserInfo;
        GL2DButton glback;		//sfondo
        GLText2D glButtMap;	//pulsanti
        GLText2D GlTermsOfUse;
        GLText2D GlLogin;
        GLText2D glButtSelectMap;
        GL2DButton glFreeMapButton;
        GLRotoTranslationAnimation RotationAnimationViewMode;
        GL2DButton glLogo;
        GLComponents.Interfaces.IColor colorBlue;
        /// <summary>
        /// True while StartLoadingMapThread builds a map; the touch-up handler returns at once
        /// while it is set.
        /// </summary>
        public bool ButtonDisabled { get; set; } = false;
        /// <summary>
        /// Filled in Initialize; index 0 to 3 are also kept as glButtMap, glButtSelectMap, GlLogin
        /// and GlTermsOfUse.
        /// </summary>
        GLText2D[] vectbutton = new GLText2D[4];
        BitmapAndTexture imLogin, newimlogin;
        IUtilityDomain UtilityDomain;
        /// <summary>
        /// Set once per rotation when the animation passes its halfway point, so the mirror flip
        /// happens only once per cycle.
        /// </summary>
        private bool swapped = false;
        /// <summary>
        /// freemapid stays null until CheckFreeMap gets a value; the free-map touch and the
        /// BackGroundMode setter both depend on it.
        /// </summary>
        private int? idMap = 0, freemapid = null;
        public bool _backGroundMode;
        private string lastSession;
        private App3.Domain.Views.interfaces.IMainView Mainview;
        /// <summary>
        /// Rotates glFreeMapButton about Y from 0 to 180.
        /// </summary>
        GLRotoTranslationAnimation.MyGLAnim ButtonViewModeAnim;
        /// <summary>
        /// Holds the pending three-second relaunch; the BackGroundMode setter starts the animation
        /// only when this is null or completed.
        /// </summary>
        private Task relaunchAnimationTask;
        /// <summary>
        /// Only stores the view and the multirender; no GL object exists until Initialize runs.
        /// </summary>
        public GLMainController(App3.Domain.Views.interfaces.IMainView mainview,IMultiRender multirender) : base(multirender)
        {
            ButtonDisabled = false;
            Mainview = mainview;
        }

        public void DidLoad()
        {


        }

        public void Rotated(System.Drawing.Size ScreenSize)
        {

        }

        /// <summary>
        /// All four menu buttons share this handler, and the sender's identity picks the action.
        /// Select resort and Account also need a connection; To the Map and Terms of use do not.
        /// </summary>
        private void UIMainRendering_TouchUp(object sender, TouchEventArgs e)
        {
            if (ButtonDisabled) return;
            if (sender == glButtMap)
                Mainview.LaunchToTheMap();
            else if (sender == glButtSelectMap && CrossConnectivity.Current.IsConnected)
                Mainview.LaunchSelectMap();
            else if (sender == GlLogin && CrossConnectivity.Current.IsConnected)
                
                    Mainview.LaunchLogin();
            else if (sender == GlTermsOfUse)
                    Mainview.LaunchTermOfUse();
            
            // Runs after the dispatch for any button, so an offline tap on To the Map both
            // launches it and shows the dialog.
            if (!CrossConnectivity.Current.IsConnected)
            {
                ProjectUtility.DeviceUtility.DisplayMessageDialog(Mainview,"Connection error", "Check your data connection..");
            }
        }
        private void GlUserInfo_TouchClick(object sender, TouchEventArgs e)
        {
            Mainview.LaunchLogin();
        }
        /// <summary>
        /// Rebuilds every GL object on each appearance, then animates the banner in.
        /// </summary>
        public override async void DidAppear()
        {
            Initialize();
            MapSelected();
        }
        /// <summary>
        /// Hides the strip while the user info and photo requests are awaited. The UI update then
        /// runs on the main thread.
        /// </summary>
        public async void CheckLogin()
        {
            glUserInfo.Visible = false;
            var userinfo =  await App3.JsonCommunication.JSAuthenticator.GetUserInfo();
            var userphoto =  await App3.JsonCommunication.JSInfo.GetUserPhoto();
            ProjectUtility.DeviceUtility.InvokeOnMainThread(()=> 
            {
                // A nickname without a photo is stored, but the strip stays hidden; it shows only
                // when authenticated and a photo arrived.
                if(userinfo.Authenticated)
                {
                    glUserInfo.Text = userinfo.NickName;
                    if(userphoto!=null)
                    {
                        glUserInfo.Visible = true;
                       
                        // The photo bytes are decoded into an image, clipped to a circle and
                        // wrapped as a texture for the strip.
                        var gliamge = ProjectUtility.DeviceUtility.GetImageFromBytes(userphoto);
                        var scircleimage = ProjectUtility.DeviceUtility.GetCircularClip(gliamge);
                        glUserInfo.Image = new BitmapAndTexture(scircleimage, multirender, BitmapAndTexture.BATType.RECTANGULAR);
                    }
                }
                else glUserInfo.Visible = false;
            },Mainview);
        
        }

        
        /// <summary>
        /// Reads MapName, so the banner shows whatever name CheckMap last stored.
        /// </summary>
        public void MapSelected()
        {
            GLComponents.Interfaces.IColor fontcolor = ColorFactory.FromRGBA(255, 255, 255, 170);
            string txt = Translate(" Selected Map: ", 10000) + MapName;
            float wperc = 1.6f;
            float hperc = 0.1f;
            float h = MultiRender.HFromPerc(hperc);
            // The extra "xxxx" makes the fitted font smaller than the bare text needs, which
            // leaves a margin. Both the font height limit and the box height are h.
            float fontsize = UtilityDomain.GetLabelFontSize(MultiRender.WFromPerc(wperc), h, txt + "xxxx", 0, FontType.LIGHT, h);
            glSelectedMap.ForceFontSize(fontsize);
            glSelectedMap.RemoveFromMR();
            glSelectedMap.PaddingFactor = 0.8f;
            glSelectedMap.Text = txt;
            // Starting at x -1 matches the InitialTranslation below, so the banner begins to the
            // left and slides to 0.
            glSelectedMap.Translation = OTK.CreateVector3(-1, 0, 0);
            MultiRender.AddBaseRender(glSelectedMap);
            glTranslation.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim { gb = glSelectedMap, FinalTranslation = OTK.CreateVector3(0, 0, 0), InitialTranslation = OTK.CreateVector3(-1, 0, 0) });
            glAlpha.Start(true);
            glTranslation.Start(true);
        }

        public string MapName { get; set; }
        void Initialize()
        {
            // Must be resolved before any GetLabelFontSize or GetFilledImageWithBord call below.
            UtilityDomain = Mvx.IoCProvider.Resolve<IUtilityDomain>();
            // Debug builds mark every map as bought.
            if (ProjectUtility.Debug())
                ProjectUtility.SetProductIsBought(PRODUCTTYPE.ALLMAPS);
            colorBlue = ColorFactory.FromRGBA(28, 58, 118, 170);
            GLComponents.Interfaces.IColor colorWhite = ColorFactory.FromRGBA(255, 255, 255, 255);
            GLComponents.Interfaces.IColor colorwhiteBlue = ColorFactory.FromRGBA(66, 128, 223, 120);
            GLComponents.Interfaces.IColor colorwhiteBlue2 = ColorFactory.FromRGBA(66, 128, 223, 255);
            GLComponents.Interfaces.IColor ColorGreen = ColorFactory.FromRGBA(67, 245, 147, 255);
            GLComponents.Interfaces.IColor ColorZero = ColorFactory.FromRGBA(0, 0, 0, 0);
            // Sizes and positions use clip-space units, where the full screen spans -1 to 1 in
            // each axis, as the background rectangle shows. vy tracks the next element's vertical
            // position.
            float width = 1.4f;
            float descalev = 0.075f;
            float vy = 0.6f;

            glback = new GL2DButton(MultiRender);
            glLogo = new GL2DButton(MultiRender);
            glSelectedMap = new GLText2D((int)multirender.WFromPerc(width), (int)multirender.HFromPerc(descalev), FontType.LIGHT, colorWhite, colorwhiteBlue, MultiRender, colorwhiteBlue);
            glSelectedMap.PositionAfterDraw = PositionAfterDraw.JUSTAFTERIMAGE;
            glSelectedMap.InitialDestination = new RectangleF(-0.7f, -0.7f, width, descalev);
            glUserInfo = new GLText2DWithImage((int)multirender.WFromPerc(width), (int)multirender.HFromPerc(descalev), FontType.REGULAR, colorWhite, colorwhiteBlue, MultiRender, 3, 70);
            glUserInfo.InitialDestination = new RectangleF(-0.9f, -0.9f, 1.8f, descalev);
            glUserInfo.PaddingFactor = 0.7f;
            glUserInfo.TouchClick += GlUserInfo_TouchClick;
            var im = ProjectUtility.LoadImageFromBundle("sfondomain.jpg");
            var imback = new BitmapAndTexture(im, multirender, BitmapAndTexture.BATType.RECTANGULAR);
            
            
             glback.Initialize(im.Size.Width, im.Size.Height, 0f);
            // The rectangle at -1,-1 with size 2 by 2 covers the whole screen.
            glback.Destination = new System.Drawing.RectangleF(-1, -1, 2, 2);
            glback.PercentualProjection = 0f;
            glback.FrontFaceCulling = false;
            glback.Alpha = 1f;
            MultiRender.AddBaseRender(glback);

          

            glAlpha = new GLAlphaAnimation(30, 0.02f);
            glTranslation = new GLRotoTranslationAnimation(10, 0.02f);

            var imlogo = new BitmapAndTexture((ProjectUtility.LoadImageFromBundle("bunner.png")), MultiRender, BitmapAndTexture.BATType.RECTANGULAR);
            glLogo.Initialize(imlogo.UIBmp.Size.Width, imlogo.UIBmp.Size.Height, 0f);
            glLogo.SetBitmatAndTexture(imlogo, true);
            MultiRender.AddBaseRender(glLogo);
            MultiRender.AddBaseRender(glUserInfo);
            float logosize = 1.8f;
            // Keeps the logo's aspect ratio in clip units. For example, a 1000x250 image with a
            // WidthHeightRatio of 0.5 gives 1.8 / 1000 * 250 * 0.5 = 0.225.
            var heightlogo = logosize / imlogo.width * imlogo.height * multirender.WidthHeightRatio;
            glLogo.Destination = new RectangleF(-0.9f, vy, logosize, heightlogo);
            // Moves the first button down by four text heights: 0.6 - 4 * 0.075 = 0.3.
            vy -= 4f * descalev;
            // Each frame is 1.4 times taller than its text, 0.105 against 0.075.
            float heightbutton = descalev * 1.4f;
            //--------------------------------------------
            // init button
            int widthbutton = (int)multirender.WFromPerc(width);
            int heightbuttonimage = (int)multirender.HFromPerc(descalev);
            var borblue = UtilityDomain.GetFilledImageWithBord(new Size(widthbutton, heightbuttonimage), colorwhiteBlue, colorwhiteBlue2, 4);
            var imborderblue = new BitmapAndTexture(borblue, MultiRender, BitmapAndTexture.BATType.RECTANGULAR);
            // This size is not used later; the button texts get minfontsize instead.
            var fontsize = UtilityDomain.GetLabelFontSize(widthbutton, heightbuttonimage, "xxxxxxxxxxxxxxxxxxxx", 0, FontType.LIGHT, heightbuttonimage);
            // Buttons sit at x -0.7 and step down 0.15 each, giving y values of 0.3, 0.15, 0 and
            // -0.15.
            for (int k = 0; k < vectbutton.Length; k++) //creo i pulsanti posizionandoli
            {
                var r = new RectangleF(-0.7f, vy, width, descalev);
                vectbutton[k] = new GLText2D(widthbutton, heightbuttonimage, FontType.LIGHT, colorWhite, ColorFactory.FromColor(System.Drawing.Color.Transparent), MultiRender, colorBlue);
                vectbutton[k].InitialDestination = r;
                vectbutton[k].TouchedColor = ColorGreen;
                vy -= 2 * descalev;
                vectbutton[k].BorderSize = 1;
                vectbutton[k].PositionAfterDraw = PositionAfterDraw.JUSTAFTERIMAGE;
                vectbutton[k].TouchUp += UIMainRendering_TouchUp;
                // Texts start invisible, and glAlpha fades them in together with their frames.
                vectbutton[k].Alpha = 0f;
                var gl2db = new GL2DButton(MultiRender);
                gl2db.Initialize((int)multirender.WFromPerc(width), (int)multirender.HFromPerc(descalev), 0f);
                // Centers the taller frame on the text vertically: its top is r.Top - (0.105 -
                // 0.075) / 2, which is r.Top - 0.015.
                gl2db.Destination = new RectangleF(r.Left, r.Top - (heightbutton - r.Height) / 2, r.Width, heightbutton);
                // All four frames share one bordered blue texture built above.
                gl2db.SetBitmatAndTexture(imborderblue, true);
                MultiRender.AddBaseRender(gl2db);
                MultiRender.AddBaseRender(vectbutton[k]);
                glAlpha.AddGLBase(gl2db);
                glAlpha.AddGLBase(vectbutton[k]);
            }
            glButtMap = vectbutton[0];
            glButtSelectMap = vectbutton[1];
            GlLogin = vectbutton[2];
            GlTermsOfUse = vectbutton[3];
            // The order of these labels differs from vectbutton: vali[0] goes to vectbutton[3] and
            // vali[3] to vectbutton[1]. The fifth label is only used for sizing.
            string[] vali = new string[] { Translate("Terms of use", 10000), Translate("Account", 10000), Translate("To the Map", 10000),Translate("Select resort", 10000), Translate("Use QR Code", 10000) };
            var vf = vali.Select(item => UtilityDomain.GetLabelFontSize(widthbutton, heightbuttonimage, item + "xxxx", 0, FontType.REGULAR, heightbuttonimage));
            // Every button uses the smallest size that fits all five labels, so the text size
            // matches across buttons.
            var minfontsize = vf.Min();
            GlTermsOfUse.ForceFontSize(minfontsize);
            GlLogin.ForceFontSize(minfontsize);
            glButtMap.ForceFontSize(minfontsize);
            glButtSelectMap.ForceFontSize(minfontsize);
            GlTermsOfUse.Text = vali[0];
            GlLogin.Text = vali[1];
            glButtMap.Text = vali[2];
            glButtSelectMap.Text = vali[3];
            glAlpha.AddGLBase(glLogo);
            //--------------------------------------------
            glback.SetBitmatAndTexture(imback, true);
            glAlpha.FinalAlpha = 1.0f;
            glAlpha.StartAlpha = 0f;
            glTranslation.FinalTranslation = OTK.CreateVector3(1f, 0, 0);


            var imBefreemap = new BitmapAndTexture((ProjectUtility.LoadImageFromBundle("freemap.png")), MultiRender, BitmapAndTexture.BATType.RECTANGULAR);
            // The free-map button is twice the text height, 0.15. Its width keeps the image
            // aspect; for example, a 400x200 image with a ratio of 0.5 gives 0.15 * 2 / 0.5 = 0.6.
            descalev*=2;
            width = descalev * imBefreemap.width / imBefreemap.height / multirender.WidthHeightRatio;
            glFreeMapButton = new GL2DButton(multirender);
            glFreeMapButton.Initialize((int)multirender.WFromPerc(width), (int)multirender.HFromPerc(descalev), 0f);
            // Centered horizontally at -width/2. Vertically it sits halfway into the gap between
            // the banner's bottom and GlTermsOfUse's top, after its own height is taken out.
            glFreeMapButton.Destination =  new System.Drawing.RectangleF(-width / 2, glSelectedMap.InitialDestination.Bottom + 0.5f * (GlTermsOfUse.Destination.Top - glSelectedMap.InitialDestination.Bottom - descalev), width, descalev);
            glFreeMapButton.SetBitmatAndTexture(imBefreemap, true);
            multirender.AddBaseRender(glFreeMapButton);
            glFreeMapButton.TouchClick += GlFreeMapButton_TouchClick;
            // Stays hidden until CheckFreeMap obtains an id.
            glFreeMapButton.Visible = false;
            RotationAnimationViewMode = new GLRotoTranslationAnimation(10, 0.015f);
            RotationAnimationViewMode.AnimationPercentual += RotationAnimationViewMode_AnimationPercentual;
            // The two handlers below flip the button at halfway and restart the cycle when it
            // ends.
            RotationAnimationViewMode.AnimationFinished += RotationAnimationViewMode_AnimationFinished;
            ButtonViewModeAnim=new GLRotoTranslationAnimation.MyGLAnim { InitialRotation = OTK.CreateVector3(0, 0, 0), FinalRotation = OTK.CreateVector3(0, 180, 0), gb = glFreeMapButton };
            RotationAnimationViewMode.AddGLAnim(ButtonViewModeAnim);
        }

        /// <summary>
        /// After each rotation, a background task waits three seconds, restores the unmirrored
        /// scale and clears swapped. It restarts the rotation only if BackGroundMode is off.
        /// </summary>
        private async void RotationAnimationViewMode_AnimationFinished(object sender, EventArgs e)
        {
            relaunchAnimationTask = new Task(()=> {
                Thread.Sleep(3000);
                glFreeMapButton.Scale = OTK.CreateVector3(1, 1, 1);
                swapped = false;
                if (BackGroundMode) return;
                RotationAnimationViewMode.Start(true);
            });
            relaunchAnimationTask.Start();
            
        }

        /// <summary>
        /// At the halfway point the button is edge-on, and negating its X scale there keeps the
        /// second half from showing a reversed image. For example, at 0.4 swapped is cleared; at
        /// 0.5 X goes from 1 to -1; at 0.7 nothing changes.
        /// </summary>
        private void RotationAnimationViewMode_AnimationPercentual(object sender, double percentual)
        {
            if (percentual < 0.5) swapped = false;
            if (percentual >= 0.5)
                if (!swapped)
                {
                    glFreeMapButton.Scale = OTK.CreateVector3(-glFreeMapButton.Scale.X, 1, 1);
                    swapped = true;
                }
        }

        private void GlFreeMapButton_TouchClick(object sender, TouchEventArgs e)
        {
            if (freemapid.HasValue) Mainview.LaunchDownloadFreeMap(freemapid.Value);
        }
        /// <summary>
        /// Builds the Map on the thread pool, and ButtonDisabled stays true until that finishes, on
        /// success or failure. The returned task completes only after the flag is cleared.
        /// </summary>
        private Task StartLoadingMapThread(int idmap)
        {
            ButtonDisabled = true;
            var t= Task.Run(() =>
           {
                   try
                   {
                       var m = new Map(idmap);
                   }
                   catch (Exception ex)
                   {
                       // The dialog is marshalled to the main thread because this catch runs on
                       // the worker.
                       ProjectUtility.DeviceUtility.InvokeOnMainThread(() =>
                       {
                           ProjectUtility.DeviceUtility.DisplayMessageDialog(Mainview, "Error", "Map not loaded, try to download again!");
                       },Mainview);
                   }
                ButtonDisabled = false;

            });
            return t;
            
        }
     
        /// <summary>
        /// The spinner stays up for the whole sequence, and CheckLogin is started without being
        /// awaited.
        /// </summary>
        public async Task CheckMap()
        {
            ProjectUtility.DeviceUtility.ShowSpinner(Mainview, Translate("Rendering Mountains..Could take a while!", 10000),true);
            CheckLogin();
            idMap = ProjectUtility.GetConfigActualMap();
            // Any returned maps are inserted or updated in the local database; a null result skips
            // this step.
            var l = await ProjectUtility.TryGetMaps();
            if (l != null)
            {
                foreach (var ex in l)
                    App3.sqlite.DBMapWrapper.Instance.InsertOrUpdateDB2(ex);
            }
            // With no configured map, the bundled zip is copied over the map zip path, and id 59
            // is saved as the current map.
            if (!idMap.HasValue)
            {
                //Copy the resource which is contained in the assets directory
                var destfile = ProjectUtility.DeviceUtility.GetMapZipFile("Arabba");
                var source = ProjectUtility.DeviceUtility.GetFileFromBundle("arabba.zip");
                File.Copy(source, destfile, true);
                var ex = File.Exists(destfile);
                idMap = 59;
                ProjectUtility.SetConfigActualMap(idMap.Value);

            }
            string strMap = "";
            if (idMap!=null)
            {
                strMap =App3.sqlite.DBMapWrapper.Instance.GetMapNameToDislpayFromID(idMap.Value);
                var loadmap = false;
                // Loads only when no map is loaded or the loaded map's id differs from the
                // configured one.
                if (Map.ActualMap == null) loadmap = true; else if (Map.ActualMap.IdMap != idMap) loadmap = true;
                if(loadmap) await StartLoadingMapThread(idMap.Value);
            }
            else
            {
                ButtonDisabled = false;
            }
            // Runs only while no free map id is known, and it is not awaited.
            if (!freemapid.HasValue) CheckFreeMap();
            MapName = strMap;
            ProjectUtility.DeviceUtility.HideSpinner(Mainview);
        }
        /// <summary>
        /// Works only when the local database has records. A null id leaves the button hidden and
        /// the rotation stopped.
        /// </summary>
        public async void CheckFreeMap()
        {
            if (App3.sqlite.DBMapWrapper.Instance.GetNRecords() > 0)
            {
                freemapid = await ProjectUtility.GetFreeMap();
                if (freemapid == null) return;
                glFreeMapButton.Visible = true;
                RotationAnimationViewMode.Start(true);
            }
           
        }

       /// <summary>
       /// Setting true stops the pending relaunch task from restarting the rotation. Setting false
       /// restarts it at once only when a free map exists and no relaunch is pending.
       /// </summary>
       public bool BackGroundMode
        {
            get
            {
                return _backGroundMode;
            }
            set
            {
               
                _backGroundMode = value;
                if (!_backGroundMode && (relaunchAnimationTask==null||relaunchAnimationTask.IsCompleted) && freemapid!=null)
                {
                    RotationAnimationViewMode.Start(true);
                }
            }
        }


    }
}
