/*
 * Builds and drives an interactive 3D map scene on a shared multirender. OnLoad starts a
 * light-angle loop and calls LoadGLBases, which loads the textures, builds the terrain surface
 * with its path lines, labels and markers, and then sets up the menu, buttons, graph, slider
 * player and info panels. Touch and view events are routed through UpdateGraphics, a small state
 * machine that hides the elements of the current GraphicState, shows those of the next one and
 * remembers the previous state for going back. Camera moves are rarely applied at once: MoveCamera
 * fills the Translations queue in steps, and work that needs fresh matrices goes into
 * AfterMVPElaboration. ModifyingModel rewrites the model matrix of tagged objects on every draw,
 * so labels, flags and the location marker turn toward the viewer and keep their size while
 * zooming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using GLRendering.GLComponents;
using App3.Domain.GLExtension;
using App3.Domain.Models;
using App3.Serializable;
using App3.Domain.sqlite;
using System.Threading;
using System.Threading.Tasks;
using App3.Domain.Intefaces;
using GLRendering.GLComponents.Animation;
using App3.Models;
using App3.Domain.Models.DB;
using System.IO;
using App3.sqlite;
using App3.Domain.Team;
using App3.Domain.Weather;
using App3.Domain.Views.interfaces;
using GLComponents.Models;
using MvvmCross;

namespace App3.Domain.Views
{
    public class GLMapController : GLBaseController, Controllers.Interfaces.IThresholdGather
    {
        /// <summary>
        /// Map name read from the database by the current map id; LoadMap uses it to pull the
        /// background images out of the map's zip.
        /// </summary>
        string mapname;
        /// <summary>
        /// Renders all paths into one 1000x1000 image that becomes the surface's paths texture;
        /// ListPaths is switched between the map's paths and a recorded run's paths.
        /// </summary>
        IPathTextureCreator ibmp;
        /// <summary>
        /// Time axis shared by the monitoring plots; ReinitializeMonitoringValues seeds it with
        /// five timestamps.
        /// </summary>
        List<DateTime> listHMonitoring;
        List<double> listVMonitoringSpeed;
        List<double> listVMonitoringAltitudes;
        /// <summary>
        /// Monitoring plot packets, built only once, the first time ReinitializeMonitoringValues
        /// runs.
        /// </summary>
        ValuesPacket vpSpeedsMonitoring;
        ValuesPacket vpAltitudesMonitoring;
        GLItineraryViewer glItineraryViewer;
        /// <summary>
        /// Set by Dispose to end the light-angle loop started in OnLoad; OnLoad clears it before
        /// starting a new loop.
        /// </summary>
        bool _exitt = false;
        GLMenu glMenu;
        public GL2DButton Compass;
        GL2DButton glbuttonexituserPath;
        GL2DButton gbRotateTranlate;
        GL2DButton gbViewMode2;
        GL2DButton gbGestureInstruction;
        GL2DButton glmarkerpositionflymode;

        GLRotoTranslationAnimation CubeAnimation;
        GLRotoTranslationAnimation RotationAnimation;
        GLRotoTranslationAnimation RotationAnimationViewMode;
        GLRotoTranslationAnimation PanelAnimation;

        /// <summary>
        /// Fade-in and fade-out pairs, one for the weather panel and one for the path buttons, each
        /// driven through an AlphaAnimationToggle.
        /// </summary>
        GLAlphaAnimation MakeVisibleWeather, MakeInvisibleWeather, MakeInvisibleGLPathButtons, MakeVisibleGLPathButtons;

        AlphaAnimationToggle AlphaAnimationToggleWeather;
        AlphaAnimationToggle AlphaAnimationTogglePathButtons;

        /// <summary>
        /// Terrain surface that everything else is placed against: DestinationMap maps normalized
        /// map coordinates (0..1) onto the square -1..1, and its Scale, Translation and Rotation
        /// are copied onto labels, lines and cubes.
        /// </summary>
        GL3DSurfaceShadowsEx gls;
        GLGraph glgraph;
        GLTransparent glLocation;
        Map _map;
        GLConi glconi;
        GLReviewText glreviewText;
        IRouteMonitoring routeMonitoring;
        /// <summary>
        /// Sky box drawn around the terrain; its texture is day clouds or night, chosen by
        /// SetSfondo from the hour.
        /// </summary>
        App3.Domain.GLExtension.GLBoxSurface glsBoxClouds;
        /// <summary>
        /// When true, ZoomWithTranslation stretches the surface's z scale instead of moving the
        /// camera.
        /// </summary>
        bool DebugZExaggeration { get; set; }
        BitmapAndTexture batracc, batinfo, batup, bathotel, batrestaurant, batviewmodealt, batviewmodetree, batviewmodedef, batviewmodeslopes;
        BitmapAndTexture batstar, battrophy, batshare, batrighttrasp, batupload, batbuffer, batteam, batbufferWhite, batlogo, batexit, batr2, batfly, batcolors, batclose;
        BitmapAndTexture batlocateme, batcamera, batrec, batdetail, batstop, menuitem, menuitemcheck, menuitemuncheck, mainbutton, batlocation, batfuntext, batflagv, batrouteflag, batmaxalt;
        BitmapAndTexture batl, batr, batrotate, batpan, batclouds, batnight, batcompass, batshowtags, batshowtagssel, batsearchpath, batlefttrasp, batback;
        BitmapAndTexture batgestpinch, batgestrotate, batgestpan;
        BitmapAndTexture speedIcon, slopeIcon, altitudeIcon, timeIcon, timerIcon, bluepathIcon, redPathIcon, blackpathIcon, cablewayIcon, distanceIcon;
        /// <summary>
        /// Flag that marks the map's highest point; ZoomWithScale shows it only when zoomed out
        /// past the tag threshold.
        /// </summary>
        App3.Domain.GLExtension.GLFlag glflag;
        App3.Domain.GLExtension.GLSliderPlayerEx glsliderplayer;

        /// <summary>
        /// GLPath lines; AddPath creates them only for cable types, so the OverWriteColor loops in
        /// SetScenario touch only those lines.
        /// </summary>
        List<IGLBase> _listGLPaths;
        GLSelectedPathInfo GLSelectedPathInfo;
        GLColorSlider colorslider;
        /// <summary>
        /// Bottom panel that swaps between the path info component and the color slider component.
        /// </summary>
        public UpperSliderPanelContainer GLSelectedPathInfoContainer;
        GLPathButtons GLPathButtons;
        UppedSideComponent pathinfoComponent;
        UppedSideComponent colorsliderComponent;
        GLRecordingInfo GLRecordingInfo;

        IMapView _MapView;

        /// <summary>
        /// Surface scale as first set in LoadMap; ZoomWithScale divides this saved value, so
        /// repeated zooms do not compound.
        /// </summary>
        GLComponents.Models.IVector3 initialglsScale;
        float previousscale = 1;
        /// <summary>
        /// Vertical and horizontal exaggeration of the surface, computed in LoadMap and never below
        /// 1; label and flag sizes are divided by it.
        /// </summary>
        float percamplMap;
        /// <summary>
        /// Height of every text label in scene units, 0.07 divided by percamplMap.
        /// </summary>
        float hlabel;
        /// <summary>
        /// Paths that already have a label; the tag-visibility loops walk this list.
        /// </summary>
        List<Path> pathsAdded;
        Path _selectedPath = null;

        ILocationManager locationManager;

        double heading = 0;

        Path pathSelectedFlyMode = null;
        List<PointF> pathSelectedFlypoints;
        List<double> pendenzeSelectedFlypoints;
        List<double> speedsSelectedFlypoints;
        /// <summary>
        /// Graph packets last handed to the slider player, kept so ReinitializeComponents can hand
        /// them to the rebuilt player.
        /// </summary>
        ValuesPacket[] lastvpSlideplayer;

        public System.Collections.Concurrent.ConcurrentQueue<Action> AfterMVPElaboration = new System.Collections.Concurrent.ConcurrentQueue<Action>();   // filled on the main thread, drained on the GL one
        /// <summary>
        /// Actions that must run only after the camera has finished moving; MoveCamera moves them
        /// behind its own step actions in Translations.
        /// </summary>
        public Queue<Action> AfterTranslations = new Queue<Action>();
        /// <summary>
        /// Each queued action shifts the camera by one step; the slider handler does not move the
        /// camera while this queue still has items.
        /// </summary>
        public Queue<Action> Translations = new Queue<Action>();

        /// <summary>
        /// Last device position in normalized map coordinates, with z set to the screen elevation;
        /// null until the first location update.
        /// </summary>
        GLComponents.Models.IVector3 posscreenlocation;
        Raccordo _selectedRacc = null;
        App3.Models.Result _selectedPoi = null;
        /// <summary>
        /// Everything a tap on the map can select, whether path, Raccordo or place; ShowPOIS
        /// replaces it with places and HidePOIS puts the saved list back.
        /// </summary>
        List<InTheMap> listSelectable = new List<InTheMap>();
        /// <summary>
        /// Guards memorywarning and DataInitialized between background switches and the altitude
        /// text written on location updates.
        /// </summary>
        Object objSync = new object();

        /// <summary>
        /// Counts WillAppear calls against WillDisappear calls.
        /// </summary>
        int ncountregister = 0;
        GLTeamUserMarker teamUserMarker;

        public ITeamLocationService TeamLocationServiceClient { get; }

        float Circularbuttonsize, Circularbuttonsize2;
        /// <summary>
        /// Time of the last touch-down on the surface; Gls_TouchClick treats only touches shorter
        /// than 400 ms as taps.
        /// </summary>
        DateTime dateDown = DateTime.Now;
        /// <summary>
        /// Chooses which selector callback acts: true after Fly on Track, so
        /// PathSelector_PathSelectedToFly runs; false after Track Graph, so
        /// PathSelector_PathSelected runs.
        /// </summary>
        private bool bsearchpath;

        private readonly string SHADOW_ENABLED = "ShadowEnabled";
        private GLRotoTranslationAnimation.MyGLAnim ButtonViewModeAnim;
        private GLRotoTranslationAnimation.MyGLAnim ButtonRotPanAnim;
        private GL2DButton backButton;
        private BitmapAndTexture BackIcon;
        /// <summary>
        /// While false, a path or Raccordo label is hidden again once another one is selected.
        /// </summary>
        bool bshowpathsnames = true;

        /// <summary>
        /// Zoom factor used by ModifyingModel to scale tags, Raccordo icons and the location
        /// marker; set by SetZcamera, ZoomWithTranslation (capped at 4) and ZoomWithScale.
        /// </summary>
        float _ratiofieldofview = 1.0f;
        /// <summary>
        /// Last compass angle, reapplied after a selection refreshes the panel.
        /// </summary>
        float lastangle = 0;
        /// <summary>
        /// Set while the app is in the background so the location handler skips writing the
        /// altitude text.
        /// </summary>
        bool memorywarning = false;
        public bool DataInitialized = false;
        Path _lastselectedPath;
        GLWeatherInfo weatherinfo;
        /// <summary>
        /// Place labels and icons, built once on the first entry into POI_VIEW and re-added on
        /// later entries.
        /// </summary>
        List<IGLBase> _listGLPOIS;
        /// <summary>
        /// Selectable list saved on entry into POI_VIEW and restored on exit.
        /// </summary>
        List<InTheMap> lastselctable;
        List<GLFlag> itineraryflags;
        /// <summary>
        /// State the exit button returns to when tapped; it is set each time the button is rebuilt.
        /// </summary>
        GraphicState statusToComeBackExitButton;
        List<Path> Lastlistitinerary;
        RecordedPathList lastrecpath;
        IVector4 lastmarkpos;
        /// <summary>
        /// One logo texture per path type, created the first time a path of that type is selected
        /// and reused afterwards.
        /// </summary>
        Dictionary<Percorso, BitmapAndTexture> dictimages = new Dictionary<Percorso, BitmapAndTexture>();

        /// <summary>
        /// Cable cubes whose move animation is still to be created; each one is removed once
        /// ModifyingModel first sees it and can build the animation from its real model matrix.
        /// </summary>
        List<GLCubeCustomAnim> listcubeaniToadd = new List<GLCubeCustomAnim>();
        /// <summary>
        /// Step of the gesture tutorial: 0 pan, 1 pinch, 2 rotate, and any higher value removes the
        /// tutorial.
        /// </summary>
        int indexbatgest = 0;
        ViewMode ActualViewMode = ViewMode.DEFAULT;
        /// <summary>
        /// tagsvisible is the menu's Tags switch; swapped makes the pan/rotate icon swap happen
        /// only once per rotation run.
        /// </summary>
        bool tagsvisible = true, swapped = false;
        /// <summary>
        /// Set when the path buttons open the graph, so the touch-out raised by that same tap does
        /// not close the graph again at once.
        /// </summary>
        bool bypasstouchout = false;
        /// <summary>
        /// Current and previous GraphicState; only UpdateGraphics writes them, and the previous one
        /// is where the close actions go back to.
        /// </summary>
        GraphicState actualgraphicState = GraphicState.NONE;
        GraphicState lastgraphicsstate = GraphicState.NONE;

        DateTime StartTimePlot = DateTime.Now;
        bool waitingforhide = false;
        /// <summary>
        /// Resolves routing, location and team services from the IoC container and follows camera
        /// changes so overlays can be placed again. Scene objects are built later, in OnLoad.
        /// </summary>
        public GLMapController(App3.Domain.Views.interfaces.IMapView MapView, GLRendering.GLComponents.IMultiRender multirender) : base(multirender)
        {
            this._MapView = MapView;
            routeMonitoring = Mvx.IoCProvider.Resolve<IRouteMonitoring>();
            locationManager = Mvx.IoCProvider.Resolve<ILocationManager>();
            multirender._CameraView.VIewChanged += _CameraView_VIewChanged;

            TeamLocationServiceClient = Mvx.IoCProvider.Resolve<ITeamLocationService>();
        }

        /// <summary>
        /// Places a team member's marker when a new position arrives. Updates are dropped until the
        /// surface exists and for users outside the current visible set.
        /// </summary>
        private async void TeamLocationServiceClient_NewLocation(object sender, TeamUserLocationUpdatedEventArgs e)
        {
            if (gls == null)
                return;
            if (_visibleUserTeam == null)
                return;
            if (!_visibleUserTeam.Any(user => user.TeamUserID == e.User.TeamUserID))
                return;

            // Awaited, so the rest of the handler runs once the marker exists.
            App3.Domain.GLExtension.GL2DButtonAndPosition marker = await teamUserMarker.CreateMarkerIfNotExist( e.User);

            // Normalized map point with z from the terrain; the next two lines map it onto
            // DestinationMap, for example X 0.25 on a -1..1 map gives -1 + 0.25*2 = -0.5.
            GLComponents.Models.IVector3 posscreenlocation = _map.GetScreenPointFromLngLat(e.Position);

            var xonmap = gls.DestinationMap.Left + posscreenlocation.X * gls.DestinationMap.Width;
            var yonmap = gls.DestinationMap.Top + posscreenlocation.Y * gls.DestinationMap.Height;

            GLComponents.Models.IVector4 pos4 = OTK.CreateVector4(xonmap, yonmap, posscreenlocation.Z, 1.0f);

            marker.Position = pos4;

            // Projects the new 3D position to screen space at once, so the marker does not wait
            // for the next AfterDraw.
            CalculateMarkerPosition(marker);


            MultiRender.AddBaseRender(marker);
        }

        /// <summary>
        /// Runs after each frame and projects every placed marker again, so markers follow camera
        /// moves; markers with no position yet are skipped.
        /// </summary>
        public void AfterDraw()
        {


            if (teamUserMarker != null)
            {
                teamUserMarker.Markers.Where(mark => mark.Position != null).ToList().ForEach(marker => CalculateMarkerPosition(marker));
            }
        }


        /// <summary>
        /// Projects the marker's 3D position through the surface's matrices and centers the
        /// marker's rectangle on that screen point, keeping its current width and height.
        /// </summary>
        private void CalculateMarkerPosition(GL2DButtonAndPosition marker)
        {



            PointF markerscreencoord = MultiRender.GetScreenCoordinatesFrom3DPosition(marker.Position, gls);
            float width = marker.Destination.Width;
            float height = marker.Destination.Height;
            marker.Destination = new RectangleF(new PointF(markerscreencoord.X - width / 2f, markerscreencoord.Y - height / 2f), new SizeF(width, height));

        }

        /// <summary>
        /// When the camera changes, the screen-space overlays that sit on 3D points are placed
        /// again: the path buttons under the selected tag and, in fly mode, the position marker.
        /// </summary>
        private void _CameraView_VIewChanged(object sender)
        {

            RelocatePathButtons();

            if (lastmarkpos != null)
                SetMarkerPositioFlyModeDest(lastmarkpos);
        }

        /// <summary>
        /// Undoes what WillAppear set up: stops receiving team positions and takes all team markers
        /// out of the scene.
        /// </summary>
        public override void WillDisappear()
        {
            ncountregister--;


            TeamLocationServiceClient.NewLocation -= TeamLocationServiceClient_NewLocation;

            if (teamUserMarker != null)
                teamUserMarker.Markers.ToList().ForEach(m => m.RemoveFromMR());
        }

        /// <summary>
        /// Deferred work that re-adds team markers and refreshes their visibility; when the marker
        /// holder does not exist yet, LoadGLBases or ReinitializeComponents runs it after creating
        /// one.
        /// </summary>
        System.Action _ToDoMarkerCreation;

        /// <summary>
        /// Called each time the view appears: restores team markers, subscribes to team positions
        /// and connects or disconnects position sharing from the saved setting.
        /// </summary>
        public override async void WillAppear()
        {
            ncountregister++;

            _ToDoMarkerCreation = new System.Action(() =>
            {
                teamUserMarker.Markers.ToList().ForEach(m => multirender.AddBaseRender(m));

                // The previous visible set is kept so that users who dropped out of it can have
                // their markers hidden.
                var _prevvisibleUserTeam = _visibleUserTeam;
                _visibleUserTeam = DBTeamUserWrapper.GetVisibleUsers();
                if(_prevvisibleUserTeam != null)
                {
                    // Users present in the previous set but missing from the new one lose their
                    // marker; users in the new set get it shown again.
                    var userwhichdissapeared = _prevvisibleUserTeam.Except(_visibleUserTeam);
                    foreach(var user in userwhichdissapeared)
                    {
                        var teamuser = teamUserMarker.GetMarker(user);
                        if (teamuser != null)
                            teamuser.Visible = false;
                    }
                }
                foreach (var user in _visibleUserTeam)
                {
                    var teamuser = teamUserMarker.GetMarker(user);
                    if (teamuser != null)
                        teamuser.Visible = true;
                }
                
            });

            // Runs at once only when markers already exist, and is then cleared; otherwise it
            // stays set for LoadGLBases to run.
            if (teamUserMarker != null)
            {
                _ToDoMarkerCreation();
                _ToDoMarkerCreation = null;
            }


            TeamLocationServiceClient.NewLocation += TeamLocationServiceClient_NewLocation;
            // Not awaited, so the rest of WillAppear goes on while the receive connection is being
            // set up.
            TeamLocationServiceClient.ConnectToReceiveAsync();

            // Sharing defaults to off; when it is on, sending starts only after location
            // permission is granted.
            bool sharepos = ProjectUtility.GetConfigBool(ConfigurationHelper.SHAREMYPOSITION, false);
            if (sharepos)
                _MapView.AskPermissionLocation((ok) =>
                {
                    if (ok) TeamLocationServiceClient.ConnectToSend();
                });
            else
                TeamLocationServiceClient.DisconnectToSend();


            // Returning while the review is open puts the review panel back on top of anything
            // added since.
            if (actualgraphicState == GraphicState.REVIEW_MAIN)
                glreviewText.SetMeOnTop();


        }

        /// <summary>
        /// Team users whose markers may be shown; position updates for anyone else are ignored.
        /// </summary>
        IEnumerable<TeamUserModel> _visibleUserTeam;

        /// <summary>
        /// Builds the whole scene once. The order matters: LoadMap creates the surface before the
        /// flags use it, the menu must exist before the pan/rotate button is placed against its
        /// main button, that button before the view-mode button and slider player, the graph before
        /// the review panel, and the bottom panel before SelectPath and SetScenario use it.
        /// </summary>
        void LoadGLBases()
        {

            _listGLPaths = new List<IGLBase>();

            // Weather panel fades; the toggle built from them is started by every SetScenario
            // branch.
            MakeVisibleWeather = new GLAlphaAnimation(25, 0.03f);
            MakeInvisibleWeather = new GLAlphaAnimation(25, 0.03f);

            MakeVisibleWeather.StartAlpha = 0.0f; MakeVisibleWeather.FinalAlpha = 1.0f;
            MakeInvisibleWeather.FinalAlpha = 0.0f; MakeInvisibleWeather.StartAlpha = 1.0f;
            AlphaAnimationToggleWeather = new AlphaAnimationToggle(MakeVisibleWeather, MakeInvisibleWeather, 9000);

            // Shared animations: CubeAnimation carries the cable cubes and runs on a loop, and the
            // two rotation animations spin the pan/rotate and view-mode buttons.
            PanelAnimation = new GLRotoTranslationAnimation(10, 0.03f);
            CubeAnimation = new GLRotoTranslationAnimation(10, 0.001f);
            RotationAnimation = new GLRotoTranslationAnimation(10, 0.015f);
            RotationAnimationViewMode = new GLRotoTranslationAnimation(10, 0.015f);
            // Small dark gray fill used as the background of the bottom panel, the weather panel
            // and the itinerary viewer.
            batback = new BitmapAndTexture(UtilityDomain.GetFilledImage(new System.Drawing.Size(5, 5), ProjectUtility.GetDarkGrayBackColor()), multirender, BitmapAndTexture.BATType.SHARED);

            mapname = DBMapWrapper.Instance.GetMapNameFromID(Map.ActualMap.IdMap);

            bathotel = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("hotel.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batrestaurant = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("restaurant.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batclose = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("close.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batr2 = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("right2.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batfly = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("fly.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batcolors = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("colors.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batrec = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("record.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batlogo = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("logorect.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batstop = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("stop.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batdetail = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("areag.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batcamera = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("camera.png"), multirender, BitmapAndTexture.BATType.SHARED);
            menuitem = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("menuitem.png"), multirender, BitmapAndTexture.BATType.SHARED);
            menuitemcheck = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("menuitemcheck.png"), multirender, BitmapAndTexture.BATType.SHARED);
            menuitemuncheck = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("menuitemuncheck.png"), multirender, BitmapAndTexture.BATType.SHARED);


            mainbutton = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("mainbutton.png"), multirender, BitmapAndTexture.BATType.SHARED);

            batlocation = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("location.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batfuntext = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("funtext.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batexit = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("exit.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batflagv = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("flagv.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batrouteflag = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("routeflag.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batmaxalt = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("maxaltitude.png"), multirender, BitmapAndTexture.BATType.SHARED);

            batrotate = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("rotatebutt.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batpan = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("panbutton.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batcompass = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("compass.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batshowtags = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("showtags.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batshowtagssel = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("showtagssel.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batlefttrasp = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("lefttrasp.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batupload = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("upload.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batrighttrasp = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("pod.png"), multirender, BitmapAndTexture.BATType.SHARED);
            battrophy = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("trophy.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batshare = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("chartbar.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batstar = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("star.png"), multirender, BitmapAndTexture.BATType.SHARED);

            batviewmodealt = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("viewmodealt.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batviewmodetree = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("viewmodetree.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batviewmodedef = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("viewmodedef.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batviewmodeslopes = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("viewmodeslope.png"), multirender, BitmapAndTexture.BATType.SHARED);

            batl = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("left.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batr = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("right.png"), multirender, BitmapAndTexture.BATType.SHARED);


            batgestpinch = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("gestures_pinch.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batgestrotate = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("gestures_rotate.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batgestpan = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("gestures_pan.png"), multirender, BitmapAndTexture.BATType.SHARED);


            batsearchpath = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("searchpath.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batteam = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("team.png"), multirender, BitmapAndTexture.BATType.SHARED);


            speedIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("speedicon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            slopeIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("slopeicon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            altitudeIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("altitudeicon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            timeIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("timeicon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            timerIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("timericon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            bluepathIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("blue.png"), multirender, BitmapAndTexture.BATType.SHARED);
            redPathIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("red.png"), multirender, BitmapAndTexture.BATType.SHARED);
            blackpathIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("black.png"), multirender, BitmapAndTexture.BATType.SHARED);


            cablewayIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("funivia.png"), multirender, BitmapAndTexture.BATType.SHARED);
            distanceIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("distanceicon.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batlocateme = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("locateme.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batinfo = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("info.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batup = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("up.png"), multirender, BitmapAndTexture.BATType.SHARED);


            // Kept as a field so later handlers use the map that was current when the scene was
            // built.
            _map = Map.ActualMap;
            Console.WriteLine("InvokeOnMainThread");


            LoadMap();
            // Flag on the map's highest point, e.g. a maximum of 2345.67 is shown as "2345.7 m ".
            InitializeFlag(out glflag, batmaxalt, string.Format("{0:0.0} m ", Map.ActualMap.MaxAltitude), Map.ActualMap.GetScreenPointFromLngLat(Map.ActualMap.MaxAltitudePosition), 0, percamplMap, 0);

            InitializeButtonPath();
            InitializeGlLocation();
            InitializeMenu();
            InitializeButtonPanRotate();
            InitializeButtonViewMode();
            InitializeGraph();
            InitializeReviewText();
            InitializeItineraryViewer();

            // Needs the bottom panel's compass and button size, so it comes after
            // InitializeButtonPath.
            AddBackButton();


            multirender.AddBaseRender(glLocation);


            // Counter saved across runs that starts at 3 when missing and drops by one on every
            // load: loads one to three see the gesture tutorial (values 2, 1, 0) and later loads
            // go negative and skip it.
            int? nb = ProjectUtility.GetConfigInt("NRun");
            if (nb == null)
                nb = 3;
            nb = nb - 1;
            ProjectUtility.SetConfigInt("NRun", nb.Value);
            if (nb >= 0)
                InitializeGestureInstructionButton();

            InitializeSliderPlayer();
            ShowWeatherConditions();
            // Selects the map's first path at startup; the map is expected to have at least one.
            SelectPath(Map.ActualMap.GetPaths()[0]);
            // Restores the last view mode, 0 when none is saved; SetScenario then writes it back.
            int? viewmode = ProjectUtility.GetConfigInt("viewmode");
            if (viewmode == null)
                viewmode = 0;
            ActualViewMode = (ViewMode)viewmode.Value;
            SetScenario();

            if (teamUserMarker != null)
                teamUserMarker.Markers.ToList().ForEach(m => m.RemoveFromMR());

            // Marker width is 40 dp as a fraction of the screen width; multiplying by the
            // width/height ratio gives the same size in pixels vertically, so markers are square.
            float usermarkersize = ScreenUtility.GetPercWFromDP(40);
            float usermarkersizeh = usermarkersize * multirender.WidthHeightRatio;
            teamUserMarker = new GLTeamUserMarker(new SizeF(usermarkersize, usermarkersizeh));
            teamUserMarker.Multirender = multirender;

            // Runs the marker work that WillAppear deferred because no markers existed yet.
            _ToDoMarkerCreation?.Invoke();
        }

        /// <summary>
        /// Creates the fly-mode slider player, which fills the gap between the pan/rotate button
        /// and the menu's main button at the bottom edge, and the marker that follows the slider's
        /// position on the path. ReinitializeComponents calls it again, which replaces both
        /// objects.
        /// </summary>
        public void InitializeSliderPlayer()
        {
            float slideseparation = 0.2f;

            // Free width between the right edge of the pan/rotate button and the left edge of the
            // main button; in landscape (ratio above 1) only half of it is used.
            float slidewidth = -gbRotateTranlate.Destination.Right + glMenu.MainButtonDestination.Left;

            if (multirender.WidthHeightRatio > 1.0f)
                slidewidth /= 2;


            var horizbat = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("horizline.png"), multirender, BitmapAndTexture.BATType.SHARED);
            var knob = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("knob.png"), multirender, BitmapAndTexture.BATType.SHARED);
            var play = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("play.png"), multirender, BitmapAndTexture.BATType.SHARED);
            var pause = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("pause.png"), multirender, BitmapAndTexture.BATType.SHARED);

            glsliderplayer = new GLExtension.GLSliderPlayerEx(ProjectUtility.GetDarkGrayBackColor(), multirender);
            glsliderplayer.Setup(play, pause, horizbat, knob);
            // The sizes given here are placeholders; Destination below sets the real size.
            glsliderplayer.Initialize(5, 5, 0);
            glsliderplayer.TouchPropagate = false;
            glsliderplayer.Destination = new RectangleF(gbRotateTranlate.Destination.Right, -1, slidewidth, slideseparation);
            glsliderplayer.ProgressChanged += Glsliderplayer_ProgressChanged;

            var knobsliderplayer = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("knob.png"), multirender, BitmapAndTexture.BATType.SHARED);
            glmarkerpositionflymode = new GL2DButton(multirender);
            glmarkerpositionflymode.Initialize(knobsliderplayer.width, knobsliderplayer.height, 0);
        }

        /// <summary>
        /// Moves the fly-mode view along the path when the slider's progress changes. The work is
        /// queued on AfterMVPElaboration so it projects with the matrices of the next frame.
        /// </summary>
        private void Glsliderplayer_ProgressChanged(object sender, GLRendering.GLComponents.ProgressEventArgs e)
        {
            AfterMVPElaboration.Enqueue(new Action(() =>
            {
                // The 3D point under the screen center; when it cannot be found nothing is moved.
                var vec3 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls);
                if (vec3 != null)
                {
                    // Each list is sampled at the same progress fraction by GetItem, so point,
                    // slope, coordinate and speed refer to the same place along the path.
                    PointF? pointonpath = GetItem<PointF>(pathSelectedFlypoints, e.Progress);
                    double? slope = GetItem<double>(pendenzeSelectedFlypoints, e.Progress);
                    LngLat? posonpath = GetItem<LngLat>(pathSelectedFlyMode.getPathCoord().ToList(), e.Progress);
                    double? speed = GetItem<double>(speedsSelectedFlypoints, e.Progress);
                    // GetItem on a null list returns 0 for a double, not null, so speed is cleared
                    // here to leave the speed text empty for paths that have no speeds.
                    if (speedsSelectedFlypoints == null)
                        speed = null;



                    float xonpath = pointonpath.Value.X;
                    float yonpath = pointonpath.Value.Y;
                    // Terrain height under the path point; the screen-center point is then taken
                    // again at that height, so the offset below is measured on the same plane.
                    float terrainz = Map.ActualMap.GetScreenElevation(xonpath, yonpath);

                    var altitude = Map.ActualMap.GetElevationFromLngLat(posonpath.Value);

                    vec3 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls, terrainz);

                    IVector4 point = OTK.CreateVector4(vec3, 1.0f);


                    float xOnMap = gls.DestinationMap.Left + xonpath * gls.DestinationMap.Width;
                    float yOnMap = gls.DestinationMap.Top + yonpath * gls.DestinationMap.Height;

                    // The path point in surface coordinates; its w is 0 while the center point's w
                    // is 1.
                    IVector4 pointonmap = OTK.CreateVector4(xOnMap, yOnMap, terrainz, 0.0f);

                    // The camera is only moved when no MoveCamera steps are pending, so the slider
                    // does not fight an animation already running.
                    if (Translations.Count == 0)
                    {
                        _MapView.InvokeOnMainThread(() =>
                        {
                            // For example a speed of 23.6 becomes "Speed: 24 km/h"; without a
                            // value the text stays empty.
                            string strspeed = speed.HasValue ? string.Format("{3}: {0} {1}/{2}", Math.Round(speed.Value), "km", "h", Translate("Speed",10000)) : "";
                            string strslope = slope.HasValue ? string.Format("{3}: {0} {1}", Math.Round(slope.Value), "%", "", Translate("Slope", 10000)) : "";
                            string straltitude = string.Format("{3}: {0} {1}", Math.Round(altitude), "m", "", Translate("Altitude", 10000));
                            glsliderplayer.SetTexts(strspeed, straltitude, strslope);

                            // Bars are normalized: speed over 50, altitude over the map maximum
                            // and slope over 100, e.g. 1800 m on a 2400 m map gives 0.75.
                            glsliderplayer.SetValues(speed.HasValue ? speed.Value / 50.0 : 0, altitude / Map.ActualMap.MaxAltitude, slope.HasValue ? slope.Value / 100.0 : 0);
                        });

   
                        // Offset from the screen-center point to the path point, turned into world
                        // space by the surface's model matrix and added to the camera translation
                        // so the path point comes to the screen center.
                        IVector4 p = point.Sub(pointonmap);

                        p = OTK.Transform(p, gls.ModelM);

                        multirender._CameraView.TranslationView = multirender._CameraView.TranslationView.Sum(ProjectUtility.OTK.CreateVector3(p.X, p.Y, 0.0f));
                    }
                    // The marker is placed even while Translations is busy, so it keeps moving
                    // with the slider.
                    SetMarkerPositioFlyModeDest(OTK.CreateVector4(xOnMap, yOnMap, terrainz, 1));
                }
            }));
        }

        /// <summary>
        /// Centers the fly-mode marker, 60 dp wide and square on screen, on the projection of a 3D
        /// point. The point is stored so that camera changes can project it again.
        /// </summary>
        void SetMarkerPositioFlyModeDest(IVector4 pos)
        {
            lastmarkpos = pos;

            float markerscreensize = ScreenUtility.GetPercWFromDP(60);
            float markerscreensizeh = markerscreensize * multirender.WidthHeightRatio;

            PointF xandy = multirender.GetScreenCoordinatesFrom3DPosition(pos, gls);
            glmarkerpositionflymode.Destination = new RectangleF(new PointF(xandy.X - markerscreensize / 2f, xandy.Y - markerscreensizeh / 2f), new SizeF(markerscreensize, markerscreensizeh));
        }

        /// <summary>
        /// Maps a progress fraction onto a list element: index = floor(count * perc), capped at the
        /// last index. With 50 items, 0.5 picks index 25 and 1.0 gives 50, capped to 49. A null or
        /// empty list gives the type's default value.
        /// </summary>
        T GetItem<T>(List<T> list, float perc)
        {
            if (list == null)
                return default(T);

            if (list.Count == 0)
                return default(T);

            int index = (int)(list.Count * perc);

            if (index > list.Count - 1)
                index = list.Count - 1;

            return list[index];
        }

        /// <summary>
        /// Builds the terrain and the objects fixed to it: textures from the map zip, the surface
        /// and its scale, the sky box, tree cones, cable paths with labels, Raccordo labels and
        /// icons, and the combined paths texture.
        /// </summary>
        private void LoadMap()
        {

            double distance = ProjectUtility.GetDistance(_map._NO, _map._SE);
            double diagonal = ProjectUtility.GetDistance(_map._NO, new LngLat(_map._NO.Longitude, _map._SE.Latitude)); 
            float exag = 1; 
            Map.MapBackground.AmplFactor = 1.0f / exag ;
            
            // Exaggeration grows with the map's corner-to-corner distance and never goes below 1;
            // a distance of 24090 gives 24090 / 16863 * 1.4 = 2.0.
            percamplMap = (float)(distance / 16863 * 1.4f);
            if (percamplMap < 1.0f) percamplMap = 1.0f;

            float destmapWidth = 2;
            // With percamplMap 2 the labels are 0.035 high; larger maps get smaller labels,
            // matching their larger scale.
            hlabel = 0.07f / percamplMap;

            var buffer = ProjectUtility.GetImageFromZip(mapname, "sfondo.jpg");
            var bufferWhite = ProjectUtility.GetImageFromZip(mapname, "sfondowhite.jpg");


            var buffercol = ProjectUtility.GetSfondoTextureFromZip(mapname);
            var bufferWhitecol = ProjectUtility.GetSfondoWhiteTextureFromZip(mapname);


            // Two surface textures: batbuffer for the DEFAULT view and batbufferWhite for SNOW;
            // SetScenario picks one.
            batbuffer = new BitmapAndTexture( buffer, multirender, BitmapAndTexture.BATType.SHARED);
            batbufferWhite = new BitmapAndTexture(bufferWhite, multirender, BitmapAndTexture.BATType.SHARED);

            var riquadro = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("riq.png"), multirender, BitmapAndTexture.BATType.SHARED);

            // Surface grid sized from the background map; its normalized map area covers -1..1,
            // inside a much larger 22x22 box.
            gls = new GL3DSurfaceShadowsEx(multirender);
            gls.Initialize(Map.MapBackground.Width, Map.MapBackground.Height, 0.0f);
            gls.DestinationMap = new RectangleF(-1, -1, destmapWidth, destmapWidth);
            gls.Destination = new RectangleF(-11, -11, 22, 22);
            gls.SetCustomShadowMap(new BitmapAndTexture(UtilityDomain.GetFilledImage(new System.Drawing.Size(5, 5), ProjectUtility.GetDarkGrayBackColor()), multirender, BitmapAndTexture.BATType.SHARED));
            gls.MapSize = new System.Drawing.Size(Map.ActualMap.Width, Map.ActualMap.Height);
            gls.SurfaceMap = _map.ScreenBuffer;
            gls.SetSurface(Map.MapBackground);
            gls.LightFollowingCamera = ProjectUtility.GetConfigBool(SHADOW_ENABLED, true);
            LngLat _SE = Map.ActualMap.GetSE();
            LngLat _NO = Map.ActualMap.GetNO();
            // North-south and east-west extents in miles, measured from the north-west corner.
            double dist1 = Xamarin.Essentials.Location.CalculateDistance(_NO.Latitude, _NO.Longitude, _SE.Latitude, _NO.Longitude, Xamarin.Essentials.DistanceUnits.Miles);
            double dist2 = Xamarin.Essentials.Location.CalculateDistance(_NO.Latitude, _NO.Longitude, _NO.Latitude, _SE.Longitude, Xamarin.Essentials.DistanceUnits.Miles);

            // The x scale keeps the map's real aspect, e.g. 6 miles wide by 4 high with
            // percamplMap 2 gives 3. The negative y scale flips the map's y axis.
            float scalex = (float)((percamplMap * dist2) / dist1);


            gls.Scale = OTK.CreateVector3(scalex, -percamplMap, percamplMap);

            // Saved before any zoom changes the scale; ZoomWithScale works from this value.
            initialglsScale = gls.Scale;

            gls.TouchClick += Gls_TouchClick;
            gls.TouchBegan += Gls_TouchBegan;

            batclouds = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("nn2.png"), multirender, BitmapAndTexture.BATType.SHARED);
            batnight = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("night.png"), multirender, BitmapAndTexture.BATType.SHARED);
            glsBoxClouds = new GLExtension.GLBoxSurface(multirender);
            // The sky box gets the surface's destination and, once SetSfondo has chosen its
            // texture, the same scale.
            glsBoxClouds.Initialize(512, 512, 0, gls.Destination, -5, 15, false);
            glsBoxClouds.Destination = gls.Destination;
            glsBoxClouds.EnableCulling = false;
            SetSfondo();
            glsBoxClouds.Scale = gls.Scale;



            multirender.AddBaseRender(glsBoxClouds);
            glsBoxClouds.ShadowMappingEnabled = false;


            // Frame texture on the surface; the paths texture is set at the end of LoadMap, once
            // the path list is known.
            gls.SetBitmatAndTexture(riquadro, false, null);
            multirender.AddBaseRender(gls);
            // Tree cones. Each tree's pixel position is divided by the map size to get a
            // normalized point, the cone's base sits on the terrain at that point, and its top is
            // 0.02 higher plus a random 0, 0.01 or 0.02 (random.Next() % 3 divided by 100).
            if (Map.ActualMap.Treepoints != null)
            {
                float ndim = 0.01f;
                Random random = new Random();
                RectangleF[] litrees = new RectangleF[Map.ActualMap.Treepoints.Count];
                float[] base_arrtreeCylString = new float[Map.ActualMap.Treepoints.Count];
                float[] height_arrtreeCylString = new float[Map.ActualMap.Treepoints.Count];
                for (int i = 0; i < Map.ActualMap.Treepoints.Count; i++)
                {
                    System.Drawing.Point p = Map.ActualMap.Treepoints[i];

                    base_arrtreeCylString[i] = Map.ActualMap.GetScreenElevation((float)p.X / (float)Map.ActualMap.Width, (float)p.Y / (float)Map.ActualMap.Height);
                    float cov = ((random.Next() % 3) / 100.0f);

                    height_arrtreeCylString[i] = base_arrtreeCylString[i] + (0.02f + cov) / exag;

                    double x = (double)p.X / (double)Map.ActualMap.Width;
                    double y = (double)p.Y / (double)Map.ActualMap.Height;

                    litrees[i] = new RectangleF((float)x, (float)y, ndim, ndim);
                }

                glconi = new GLConi(20, litrees, base_arrtreeCylString, height_arrtreeCylString, multirender);
                glconi.Initialize(0, 0, gls.MediumPoint.Z);
                glconi.Scale = gls.Scale;
                // Cones stay hidden until the SNOW view mode turns them on.
                glconi.Visible = false;
                glconi.Destination = gls.DestinationMap;
                multirender.AddBaseRender(glconi);
                glconi.ShadowMappingEnabled = false;

            }

            AddPaths();



            // Each Raccordo gets a depth-tested text label and a small icon square that is not
            // depth-tested, so the icon is not hidden by terrain. Both take the surface's
            // translation and rotation and are typed so ModifyingModel orients them.
            List<Raccordo> listracc = Map.ActualMap.GetRaccsToShow();
            batracc = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("casalegno.png"), multirender, BitmapAndTexture.BATType.SHARED);


            float heighttag = 0.05f;
            foreach (Raccordo racc in listracc)
            {

                GLRendering.GLComponents.Interfaces.ILabel normalLabel = null, strokedLabel = null;
                UtilityDomain.GenerateStrokedLabels(racc.Name, 0, GLRendering.GLComponents.Interfaces.FontType.MEDIUM, 18f, true, 3f, ColorFactory.FromRGBA(82, 42, 114, 255), ColorFactory.FromColor(System.Drawing.Color.White), ColorFactory.FromArgb(0, 0, 0, 0), out normalLabel, out strokedLabel);

                GLComponents.Models.IVector3 posflag = Map.ActualMap.GetScreenPointFromLngLat(racc.GetLngLat());

                BitmapAndTexture bmpR = new BitmapAndTexture(UtilityDomain.GetImageFromLabels(normalLabel, strokedLabel), multirender, BitmapAndTexture.BATType.SHARED);

                // Label width keeps the bitmap's aspect: with hlabel 0.035 a 200x40 bitmap gives
                // 0.175.
                float labelwidth = hlabel / bmpR.UIBmp.Size.Height * bmpR.UIBmp.Size.Width;

                GLTransparent glexttext = new GLTransparent(multirender);
                glexttext.Initialize(bmpR.UIBmp.Size.Width, bmpR.UIBmp.Size.Height, posflag.Z);
                // The label is centered horizontally on the point and shifted by half the icon
                // size, heighttag 0.05.
                glexttext.Destination = new RectangleF(gls.DestinationMap.Left + posflag.X * gls.DestinationMap.Width - labelwidth / 2.0f, gls.DestinationMap.Top + posflag.Y * gls.DestinationMap.Height - hlabel / 2.0f + heighttag / 2.0f, labelwidth, hlabel);
                glexttext.DepthTestEnable = true;
                glexttext.FrontFaceCulling = false;

                glexttext.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z);
                glexttext.Rotation = gls.Rotation;

                glexttext.SetBitmatAndTexture(bmpR, true, null);


                // The label is kept on the Raccordo so selection can show or hide it.
                racc.GLTag = glexttext;

                multirender.AddBaseRender(glexttext);


                glexttext.Type_generic = (int)TypeGLBase.PathsTag;


                GLTransparent glFuni = new GLTransparent(multirender);
                glFuni.Initialize(bmpR.UIBmp.Size.Width, bmpR.UIBmp.Size.Height, posflag.Z + 0.01f);
                glFuni.Destination = new RectangleF(gls.DestinationMap.Left + posflag.X * gls.DestinationMap.Width - heighttag / 2.0f, gls.DestinationMap.Top + posflag.Y * gls.DestinationMap.Height - heighttag / 2.0f, heighttag, heighttag);
                glFuni.DepthTestEnable = false;
                glFuni.FrontFaceCulling = false;

                glFuni.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z);
                glFuni.Rotation = gls.Rotation;
                glFuni.SetBitmatAndTexture(batracc, true, null);
                multirender.AddBaseRender(glFuni);

                glFuni.Type_generic = (int)TypeGLBase.Racc;


                listSelectable.Add(racc);


            }
            
            // Draws every map path into the surface's paths texture; -1 is passed when no path is
            // highlighted, and SelectGLPath passes the selected path's ID.
            ibmp = Mvx.IoCProvider.Resolve<IPathTextureCreator>();
            ibmp.ImageWidth = 1000;
            ibmp.ImageHeight = 1000;
            ibmp.ListPaths = Map.ActualMap.GetPaths();
            var btt = ibmp.GetPathsImage(-1);
            gls.SetPathsTexture(new BitmapAndTexture(btt, MultiRender, BitmapAndTexture.BATType.SHARED));


        }

        /// <summary>
        /// Gives each map path its render objects; the Contains check ensures a path is added once
        /// even if the map lists it twice.
        /// </summary>
        void AddPaths()
        {
            pathsAdded = new List<Path>();

         
            foreach(var path in Map.ActualMap.GetPaths())
            {
                if (!pathsAdded.Contains(path))
                    AddPath(path);
            }
           
            foreach (var path in Map.ActualMap.GetPaths())
            {
                if(!pathsAdded.Contains(path))
                    AddPath(path);
            }
        }

       /// <summary>
       /// Creates the render objects for one path. Cable types (SEGGIOVIA, FUNIVIA, SKYLIFT) get
       /// their own 3D line and two moving cubes; every path gets a hidden name label at its middle
       /// point and is made selectable.
       /// </summary>
       void AddPath(Path path)
        {
            GLComponents.Interfaces.IColor color = path.GetColorPath();


            if (path.GetTipoPercorso() == Percorso.SEGGIOVIA || path.GetTipoPercorso() == Percorso.FUNIVIA || path.GetTipoPercorso() == Percorso.SKYLIFT)
            {
                GLPath glpath;
                // The returned points are normalized with terrain z; the cubes below are placed
                // from them.
                IVector3[] pointsl = AddGLPathToRender(path, out glpath); 
                glpath.Type_generic = (int)TypeGLBase.Path;
                _listGLPaths.Add(glpath);

                IVector3 rep = OTK.CreateVector3(0.0f, 0.0f, 0.0f);
                // Two cubes: the first runs from the path's first point to its middle point, the
                // second from the middle to the last point, because rep carries each end point
                // into the next start.
                for (int i = 0; i < 2; i++)
                {

                    GLCube glFuni = new GLCube(multirender);
                    // A normalized point becomes a surface point as left/top plus the point scaled
                    // by DestinationMap's size.
                    if(i == 0)
                        rep = OTK.CreateVector3(gls.DestinationMap.Left, gls.DestinationMap.Top, 0.0f).Sum(pointsl[0].Mult(OTK.CreateVector3(gls.DestinationMap.Width, gls.DestinationMap.Height, 1.0f)));
                    glFuni.Initialize(batfuntext.UIBmp.Size.Width, batfuntext.UIBmp.Size.Height, rep, 0.007f);
                    glFuni.Rotation = gls.Rotation;

                    // Integer division picks the middle, e.g. 9 points give index 4, and the
                    // second cube ends at index 8.
                    float pos = i == 0 ? pointsl.Length / 2 : pointsl.Length -1;
                    IVector3 p = OTK.CreateVector3(gls.DestinationMap.Left, gls.DestinationMap.Top, 0.0f).Sum(pointsl[(int)pos].Mult(OTK.CreateVector3(gls.DestinationMap.Width, gls.DestinationMap.Height, 1.0f)));


                    glFuni.DepthTestEnable = true;

                    // The move animation is not created here: ModifyingModel builds it when it
                    // first sees this cube's model matrix.
                    listcubeaniToadd.Add(new GLCubeCustomAnim() { initialpoint = rep, finalpoint = p, gb = glFuni });
                    rep = p;//riassegna punto iniziale

                    glFuni.SetBitmatAndTexture(batfuntext, false, null);
                    multirender.AddBaseRender(glFuni);
                    glFuni.Type_generic = (int)TypeGLBase.Cube;

                }
                // Cable labels are drawn in dark green instead of the path's own color.
                color = ColorFactory.FromColor(System.Drawing.Color.DarkGreen);
            }

            GLRendering.GLComponents.Interfaces.ILabel normalLabel = null, strokedLabel = null;
            UtilityDomain.GenerateStrokedLabels(path.PathNameShort, 0, GLRendering.GLComponents.Interfaces.FontType.MEDIUM, 18f, true, 3f, color, ColorFactory.FromColor(System.Drawing.Color.White), ColorFactory.FromArgb(0, 0, 0, 0), out normalLabel, out strokedLabel);

            PointF mediumpoint = path.GetMediumScreenPoint();

            BitmapAndTexture bmpR = new BitmapAndTexture(UtilityDomain.GetImageFromLabels(normalLabel, strokedLabel), multirender, BitmapAndTexture.BATType.SHARED);

            float labelwidth = hlabel / bmpR.UIBmp.Size.Height * bmpR.UIBmp.Size.Width;
            // Label placed on the terrain at the path's middle point, 0.01 above it.
            GLComponents.Models.IVector3 posflag = OTK.CreateVector3(mediumpoint.X, mediumpoint.Y, _map.GetScreenElevation(mediumpoint.X, mediumpoint.Y));
            GLTransparent glexttext = new GLTransparent(multirender);
            glexttext.Initialize(bmpR.UIBmp.Size.Width, bmpR.UIBmp.Size.Height, posflag.Z + 0.01f);
            glexttext.Destination = new RectangleF(gls.DestinationMap.Left + posflag.X * gls.DestinationMap.Width - labelwidth / 2.0f, gls.DestinationMap.Top + posflag.Y * gls.DestinationMap.Height - hlabel / 2.0f, labelwidth, hlabel);
            glexttext.DepthTestEnable = true;
            glexttext.FrontFaceCulling = false;
            glexttext.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z);
            glexttext.Rotation = gls.Rotation;
            glexttext.SetBitmatAndTexture(bmpR, true, null);
            // Labels start hidden; selection, the Tags switch and zoom decide when they show.
            glexttext.Visible = false;
            multirender.AddBaseRender(glexttext);

            glexttext.Type_generic = (int)TypeGLBase.PathsTag;


            path.GLTag = glexttext;

            listSelectable.Add(path);

            pathsAdded.Add(path);
           
        }
        public void StartInvisThread(bool selected=false)
        {
   

        }

        /// <summary>
        /// Full-screen gesture tutorial: full width in portrait, full height in landscape, the
        /// other side derived from the screen ratio so the image keeps its proportions. It stays
        /// hidden until the startup warning is dismissed.
        /// </summary>
        private void InitializeGestureInstructionButton()
        {
            float heightinperc = 0;
            float widthinperc = 0;
            if(multirender.OrientationIsPortait == Orientation.PORTAIT)
            {
                widthinperc = 1;
                heightinperc = widthinperc * multirender.WidthHeightRatio;
            }
            else
            {
                heightinperc = 1;
                widthinperc = heightinperc / multirender.WidthHeightRatio;
            }
            gbGestureInstruction = new GL2DButton(multirender);
            gbGestureInstruction.Initialize((int)multirender.WFromPerc(widthinperc), (int)multirender.HFromPerc(heightinperc), 0);
            gbGestureInstruction.Destination = new RectangleF(-0.5f, 1 - multirender.NavigationBarSizeperc() - 1, widthinperc, heightinperc);
            gbGestureInstruction.SetBitmatAndTexture(batgestpan, true, null);
            gbGestureInstruction.TouchBegan += GbGestureInstruction_TouchClick;
            gbGestureInstruction.Visible = false;

            multirender.AddBaseRender(gbGestureInstruction);
        }

        private void GbGestureInstruction_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            toggleInstruction();

        }

        /// <summary>
        /// Each call shows the next tutorial picture (pan, pinch, rotate); the fourth call removes
        /// the tutorial.
        /// </summary>
        private void toggleInstruction()
        {
            gbGestureInstruction.Visible = true;
            switch (indexbatgest)
            {
                case 0:
                    AnimateGestInstr(batgestpan);
                    break;
                case 1:
                    AnimateGestInstr(batgestpinch);
                    break;
                case 2:
                    AnimateGestInstr(batgestrotate);
                    break;
                default:
                    RemoveFromMR(gbGestureInstruction);
                    break;
            }
            indexbatgest++;
        }

        /// <summary>
        /// Crossfades the tutorial on a background task: alpha drops by 0.01 about every 5 ms, the
        /// texture is swapped, and alpha then rises back to 1, about 100 steps each way.
        /// </summary>
        private void AnimateGestInstr(BitmapAndTexture bat)
        {
            Task.Run( async () =>
            {
                while (gbGestureInstruction.Alpha > 0)
                {
                    gbGestureInstruction.Alpha -= 0.01f;
                    await Task.Delay(5);
                }
                gbGestureInstruction.SetBitmatAndTexture(bat, true, null);

                while (gbGestureInstruction.Alpha < 1)
                {
                    gbGestureInstruction.Alpha += 0.01f;
                    await Task.Delay(5);
                }
            });

        }

        public void StartVis()
        {

        }

        /// <summary>
        /// Builds the itinerary panel. Its height follows the image's aspect times the screen
        /// ratio, and the three button images pair in order with close, back-to-selection and
        /// show-on-map.
        /// </summary>
        private void InitializeItineraryViewer()
        {
            GLRendering.GLComponents.Interfaces.IImage itineraryimage = ProjectUtility.LoadImageFromBundle("itineraryred.png");
            float wt = 1.0f;
            float ht = (wt * itineraryimage.Size.Height / itineraryimage.Size.Width) * multirender.WidthHeightRatio;
            glItineraryViewer = new GLItineraryViewer(batback, 1.9f, 1.5f, wt, ht, new BitmapAndTexture[] { batclose, batlefttrasp, batlogo }, new TouchEventHandler[] { Itinerary_ToClose, SliderPanel_BackToItinerary, SliderPanel_ShowOnMap }, multirender);

        }

        private void SliderPanel_BackToItinerary(object sender, TouchEventArgs e)
        {
            _MapView.LaunchSelectItinerary();
        }

        private void SliderPanel_ShowOnMap(object sender, TouchEventArgs e)
        {

            // Show-on-map moves from the itinerary list to the itinerary drawn on the map.
            UpdateGraphics(GraphicState.ITINERARY);
        }

        private void SliderPanel_ToClose(object sender, TouchEventArgs e)
        {
            UpdateGraphics(lastgraphicsstate);
        }

        private void Itinerary_ToClose(object sender, TouchEventArgs e)
        {
            UpdateGraphics(GraphicState.NONE);
        }

        void RemoveFlag(App3.Domain.GLExtension.GLFlag glflag)
        {
            glflag.Remove();
        }


        /// <summary>
        /// The heading only rotates the location marker, inside ModifyingModel.
        /// </summary>
        public void LocManager_HeadingUpdatedToGUI(object sender, HeadingUpdatedEventArgs e)
        {
            heading = e.Heading;
        }



        /// <summary>
        /// Callback from the path selector; acts only when it was opened from Fly on Track.
        /// </summary>
        public void PathSelector_PathSelectedToFly(Path pathSelected)
        {
            if (!bsearchpath)
                return;


            FlyOnPath(pathSelected);
        }

        /// <summary>
        /// Centers the view on the device position. Without a fix, or outside the normalized 0..1
        /// map area, the user gets a message instead.
        /// </summary>
        private void GLSelectedPathInfo_LocateMeRequest(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (glLocation == null)
                return;

            if (posscreenlocation == null || posscreenlocation.X > 1 || posscreenlocation.X < 0 || posscreenlocation.Y > 1 || posscreenlocation.Y < 0)
            {
                ProjectUtility.DeviceUtility.DisplayMessageDialog(_MapView, Translate("Info",10000), Translate("You are outside the map", 10000));
                return;
            }
            // First sets the camera height to one unit above the marker, then moves it sideways
            // once the new matrices exist.
            SetZcamera(multirender._CameraView.EyeTranslated.Z, glLocation.Z + 1);

            AfterMVPElaboration.Enqueue(new Action(() =>
            {
                var vec3 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls);
                if (vec3 != null)
                {
                    IVector4 P = OTK.CreateVector4(glLocation.Destination.X + glLocation.Destination.Width / 2.0f, glLocation.Destination.Y + glLocation.Destination.Height / 2f, 0, 1.0f);
                    IVector4 head = OTK.CreateVector4(vec3, 1.0f);
                    // Moves in 10 steps so the marker center comes under the screen center; x is
                    // negated and y is not, which matches the flipped y axis. With the center at x
                    // 0.2 and the marker at x 0.5 the step total is -0.3.
                    MoveCamera(-P.X + head.X, P.Y - head.Y, 10);

                }
            }));

        }



        /// <summary>
        /// Starts fly mode on a path: prepares the slider's samples and graph, lifts the camera to
        /// the path's start, then (after the matrices update) selects the path, shows a blinking
        /// start flag and slides the camera to the first point.
        /// </summary>
        void FlyOnPath(Path pathSelected)
        {
            if (pathSelected == null)
                return;

            pathSelectedFlyMode = pathSelected;
            pathSelectedFlypoints = this.pathSelectedFlyMode.GetScreenPath().ToList();
            var altitudes = this.pathSelectedFlyMode.getPathAltitudes();
            // Altitudes are resampled with Utility.Interpolation before slopes are derived from
            // them; speeds are cleared because a map path has no recorded speeds.
            altitudes = Utility.Interpolation(altitudes, 100);
            pendenzeSelectedFlypoints = ProjectUtility.GetPendenzeFromElevations(altitudes, this.pathSelectedFlyMode.getPathCoord()).ToList();
            speedsSelectedFlypoints = null;

            // Altitude graph between the path's lowest value and the map's maximum; slope graph
            // over 0..100.
            var vpalt = new ValuesPacket("", "", "", "", ProjectUtility.GetBlueGraphColor(), altitudes.ToList(), null, null, Map.ActualMap.MaxAltitude, altitudes.Min());
            var vpslope = new ValuesPacket("", "", "", "", ProjectUtility.GetGreenGraphColor(), pendenzeSelectedFlypoints, null, null, 100, 0);


            lastvpSlideplayer = new ValuesPacket[] { vpalt, vpslope };
            glsliderplayer.SetGraph(lastvpSlideplayer);

            glmarkerpositionflymode.SetBitmatAndTexture(new BitmapAndTexture(pathSelected.GetLogoPath(), multirender, BitmapAndTexture.BATType.SHARED), true, null);


            var pathpoint = Map.ActualMap.GetScreenPointFromLngLat(pathSelected.getPathCoord()[0]);
            SetZcamera(multirender._CameraView.EyeTranslated.Z, pathpoint.Z + 1);

            AfterMVPElaboration.Enqueue(new Action(() =>
            {
                SelectPath(pathSelected);
                // Start flag with the path's full name and first altitude, half size (percamplMap
                // * 2) and its text raised by 0.13.
                InitializeFlag(out GLFlag flagselectedpath, batrouteflag, string.Format("{0}: {1} m ", pathSelected.GetNameComplete(), pathSelected.getFirstAltitude()), pathpoint, 0, percamplMap * 2, 0.13f);

                var vec31 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls);



                var pcscreen = vec31 == null ? null : OTK.CreateVector3((vec31.X - gls.DestinationMap.Left) / gls.DestinationMap.Width, (vec31.Y - gls.DestinationMap.Top) / gls.DestinationMap.Height, 0);

                GLBlinkingAnimation Anim = new GLBlinkingAnimation(8, 0.01f);
                Anim.AddGLBase(flagselectedpath.glhorizontal);
                Anim.AddGLBase(flagselectedpath.glhorizontalText);
                Anim.AddGLBase(flagselectedpath.glvertical);
                // After its timeout the blinking stops and its finished handler removes the flag.
                Anim.Timeout = 20;
                Anim.AnimationFinished += (object sender, EventArgs ev) =>
                {
                    RemoveFlag(flagselectedpath);

                };
                Anim.Start(true);




                Console.WriteLine(string.Format("Point path x: {0} y: {1} Point center x: {2} y: {3}", pathSelected.GetScreenPath().First().X, pathSelected.GetScreenPath().First().Y, pcscreen?.X, pcscreen?.Y));
                

                // Queued to run after the camera move: switch to FLY_MODE, then push progress 0 so
                // the view and marker start at the path's first point. When no center point is
                // found, MoveCamera is not called and these stay queued until a later call.
                AfterTranslations.Enqueue(new Action(() => UpdateGraphics(GraphicState.FLY_MODE)));
                AfterTranslations.Enqueue(new Action(() => Glsliderplayer_ProgressChanged(this, new ProgressEventArgs(0))));
                AfterTranslations.Enqueue(new Action(() => Glsliderplayer_ProgressChanged(this, new ProgressEventArgs(0))));
                if (vec31 != null)
                {
                    IVector4 P = OTK.CreateVector4(gls.DestinationMap.Left + pathSelected.GetScreenPath().First().X * gls.DestinationMap.Width, gls.DestinationMap.Top + pathSelected.GetScreenPath().First().Y * gls.DestinationMap.Height, 0, 1.0f);
                    IVector4 head = OTK.CreateVector4(vec31, 1.0f);
                    MoveCamera(-P.X + head.X, P.Y - head.Y, 10);
                }
            }));
        }

        /// <summary>
        /// Splits a camera shift into step equal parts queued on Translations, e.g. x 0.5 with step
        /// 10 gives ten moves of 0.05. Pending AfterTranslations actions are moved in behind them,
        /// so they run when the camera has arrived.
        /// </summary>
        public void MoveCamera(float x, float y, float step)
        {

            float xstep = x / step;
            float ystep = y / step;
            for (int i = 0; i < step; i++)
                Translations.Enqueue(new Action(() => {multirender._CameraView.TranslationView = multirender._CameraView.TranslationView.Sum(ProjectUtility.OTK.CreateVector3(xstep, ystep, 0.0f));  }));

            while(AfterTranslations.Count > 0)
                Translations.Enqueue(AfterTranslations.Dequeue());
        }



        /// <summary>
        /// Shows a place chosen in the place screen: enters POI_VIEW (which builds the place list),
        /// selects the matching place by IntID, adds a blinking flag with its name and altitude,
        /// and slides the camera to it.
        /// </summary>
        public void Webcontroller_ShowDetailOnMapSelected(object sender, Result placeDetail)
        {
            UpdateGraphics(GraphicState.POI_VIEW); 

            // Only Result items are compared, and nothing is selected when the place is not in the
            // list.
            var item = listSelectable.Where(x => x is Result).FirstOrDefault(x => ((Result)x).IntID == placeDetail.IntID);
            if (item != null)
                SelectPOI(item as Result);


            LngLat p = new LngLat(placeDetail.geometry.location.lng, placeDetail.geometry.location.lat);
            var pathpoint = Map.ActualMap.GetScreenPointFromLngLat(p);

            var float_altdetail = Map.ActualMap.GetElevationFromLngLat(p);
            InitializeFlag(out GLFlag flagselectedpath, batrouteflag, string.Format("{0}: {1} m ", placeDetail.name, float_altdetail), pathpoint, 0, percamplMap * 2, 0.13f, ColorFactory.FromColor(System.Drawing.Color.Black));


            var vec3 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls);


            var pcscreen = vec3 == null ? null : OTK.CreateVector3((vec3.X - gls.DestinationMap.Left) / gls.DestinationMap.Width, (vec3.Y - gls.DestinationMap.Top) / gls.DestinationMap.Height, 0);

            GLBlinkingAnimation Anim = new GLBlinkingAnimation(8, 0.01f);
            Anim.AddGLBase(flagselectedpath.glhorizontal);
            Anim.AddGLBase(flagselectedpath.glhorizontalText);
            Anim.AddGLBase(flagselectedpath.glvertical);
            Anim.Timeout = 20;
            Anim.AnimationFinished += (object s, EventArgs ev) =>
            {
                RemoveFlag(flagselectedpath);

            };
            Anim.Start(true);

            if (vec3 != null)
            {
                IVector4 P = OTK.CreateVector4(gls.DestinationMap.Left + pathpoint.X * gls.DestinationMap.Width, gls.DestinationMap.Top + pathpoint.Y * gls.DestinationMap.Height, 0, 1.0f);
                IVector4 head = OTK.CreateVector4(vec3, 1.0f);

                MoveCamera(-P.X + head.X, P.Y - head.Y, 10);
            }


        }

        /// <summary>
        /// Track Graph menu item: opens the path selector in graph mode.
        /// </summary>
        private void MenuSelectPath_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (!CanClickOnMenu)
                return;
            bsearchpath = false;
            _MapView.LaunchPathSelector();
        }

        /// <summary>
        /// Graph-mode selection: highlights the path, opens its graph and blinks its label. Ignored
        /// when the selector was opened for flying.
        /// </summary>
        public void PathSelector_PathSelected(Path pathSelected)
        {

            if (bsearchpath)
                return;


            SelectGLPath(pathSelected);

            ShowGraph(pathSelected);

            GLBlinkingAnimation Anim = new GLBlinkingAnimation(10, 0.01f);
            Anim.AddGLBase(pathSelected.GLTag);

            Anim.Timeout = 6;

            Anim.Start(true);


        }

        private void MenuReviewMonitoring_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (!CanClickOnMenu)
                return;
            _MapView.LaunchRecordPathList();
        }

        /// <summary>
        /// Moves the location marker to a new fix: normalized point to surface coordinates,
        /// centered on the marker's current size, with z from the terrain. The altitude text is
        /// written on the main thread.
        /// </summary>
        public void LocManager_LocationUpdatedToGUI(object sender, LocationUpdatedEventArgs e)
        {

            if (glLocation == null)
                return;


            LngLat p = e.Location;
            posscreenlocation = _map.GetScreenPointFromLngLat(p);
            glLocation.Destination = new RectangleF(new PointF(gls.DestinationMap.Left + posscreenlocation.X * gls.DestinationMap.Width - glLocation.Destination.Width / 2.0f, gls.DestinationMap.Top + posscreenlocation.Y * gls.DestinationMap.Height - glLocation.Destination.Height / 2.0f), glLocation.Destination.Size);
            glLocation.Z = posscreenlocation.Z;

            float altitude = Map.ActualMap.GetElevationFromLngLat(p);

            _MapView.InvokeOnMainThread(() =>
            {
                // Under the lock so a background switch cannot happen between the memorywarning
                // check and the write.
                lock (objSync)
                {
                    if (memorywarning)
                        return;

                    GLSelectedPathInfo.SetActualAltitude(string.Format("  {1}: {0:0.0} m  ", Math.Round(altitude, 1), Translate("Actual altitude",10000))); 
                }
            });
        }

        /// <summary>
        /// Rebuilds the graph panel at full screen width and half its height, in the lower part of
        /// the scene; it is only added to the renderer when a graph view is shown.
        /// </summary>
        void InitializeGraph()
        {
            RemoveFromMR(glgraph);
            glgraph = new GLGraph(4, new System.Drawing.Size((int)multirender.ScreenWidth, (int)(multirender.ScreenHeight / 2.0f)), ProjectUtility.GetDarkGrayBackColor(), multirender.WidthHeightRatio < 1 ? 14 : 7, 10, multirender);
            glgraph.Destination = new RectangleF(-1, -1, 2, 1);
            glgraph.AddedToMultirender += Glgraph_AddedToMultirender;
        }

        /// <summary>
        /// Same saved countdown as NRun: the zoom/pan hint shows on the first three graph displays
        /// and is skipped in debug builds.
        /// </summary>
        private void Glgraph_AddedToMultirender(object sender, EventArgs e)
        {
            int? nb = ProjectUtility.GetConfigInt("NGraph");
            if (nb == null)
                nb = 3;
            nb = nb - 1;
            ProjectUtility.SetConfigInt("NGraph", nb.Value);
            if (nb >= 0)
                if (!ProjectUtility.Debug())
                    ProjectUtility.DeviceUtility.DisplayMessageDialog(_MapView, Translate("Info",10000), Translate("You can zoom and pan the graph", 10000));
        }

        private void Gls_TouchBegan(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            dateDown = DateTime.Now;
        }

        /// <summary>
        /// Turns a short tap on the surface into a selection. Taps are ignored while a panel holds
        /// the status, and touches of 400 ms or longer are not taps.
        /// </summary>
        private void Gls_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (ActualStatus == Status.ON_PROBLEM)
                return;
            if ((DateTime.Now - dateDown).TotalMilliseconds < 400)
            {
                PointF p = new PointF(e.x, e.y);

                InTheMap pminimum = null;
                // Starts at a large distance so any enabled item wins; if every item is disabled
                // nothing is chosen.
                float mindist = 100000;
                foreach (InTheMap pa in listSelectable)//prende la via più vicina al punto di tocco
                {
                    if (!pa.SelectionEnabled)
                        continue;
                    PointF pmin = pa.GetMediumScreenPoint();
                    // Item middle points are normalized, so they are mapped onto DestinationMap
                    // before measuring the distance to the touch.
                    pmin = new PointF(gls.DestinationMap.Left + pmin.X * gls.DestinationMap.Width, gls.DestinationMap.Top + pmin.Y * gls.DestinationMap.Height);
                    float dist = ProjectUtility.GetDistance(pmin, p);
                    if (dist < mindist)
                    {
                        mindist = dist;
                        pminimum = pa;
                    }
                }


                // The nearest item's type decides which selection runs.
                if (pminimum is Path)
                {
                    Path pathmin = (Path)pminimum;
                    SelectPath(pathmin);
                }
                else if (pminimum is Raccordo)
                {
                    SelectRacc((Raccordo)pminimum);
                }
                else if (pminimum is Result)
                {
                    SelectPOI((Result)pminimum);
                       
                }

            }
        }

        /// <summary>
        /// Selects a path and fills the bottom panel with its type logo, name and length, e.g. "
        /// Name, Length: 1234 m    ".
        /// </summary>
        void SelectPath(Path pathmin)
        {

            GLSelectedPathInfoContainer.SetComponent(pathinfoComponent);

            SelectGLPath(pathmin);


            if(!dictimages.ContainsKey(pathmin.GetTipoPercorso()))
                dictimages[pathmin.GetTipoPercorso()] = new BitmapAndTexture(pathmin.GetLogoPath(), multirender, BitmapAndTexture.BATType.SHARED);

            GLSelectedPathInfo.SetIconAndPath(dictimages[pathmin.GetTipoPercorso()], "  " + pathmin.GetNameComplete() + ", " + Translate("Length",10000) + ": " + Math.Round(pathmin.GetLenghtInMeters()).ToString() + " m    ");
            // Panel content changed, so the compass angle is applied again.
            Compass.RotatePoints(lastangle);
        }

        /// <summary>
        /// Closes the graph on a touch outside it, unless the flag shows the graph was opened by
        /// this same tap; the flag is cleared either way.
        /// </summary>
        private void Glgraph_TouchOut(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if(!bypasstouchout)
                UpdateGraphics(lastgraphicsstate);
            bypasstouchout = false;
        }


        /// <summary>
        /// Highlights a path: the paths texture is redrawn with it marked, the previous cable line
        /// goes back to width 4 and the new one gets 7. After 900 ms on a background task the path
        /// buttons are placed under its label and faded in, but only when no view is open.
        /// </summary>
        void SelectGLPath(Path path)
        {
            if (ibmp != null)
                gls.SetPathsTexture(new BitmapAndTexture(ibmp.GetPathsImage(path.ID), MultiRender, BitmapAndTexture.BATType.SHARED));

            if (_selectedPath != null)
                if (_selectedPath.GLPath != null)
                {
                    _selectedPath.GLPath.LineWidth = 4;
                    if (!bshowpathsnames)
                        _selectedPath.GLTag.Visible = false;
                }

            _selectedPath = path;

            // The selected path's label is always shown, whatever the Tags switch says.
            _selectedPath.GLTag.Visible = true;
            if (_selectedPath.GLPath != null)
            {
                _selectedPath.GLPath.LineWidth = 7;


            }

            Task ta = Task.Run(() =>
            {
                if (actualgraphicState != GraphicState.NONE)
                    return;

                Thread.Sleep(900);
                RelocatePathButtons();




                AlphaAnimationTogglePathButtons.StartVisible();




            });



        }

        /// <summary>
        /// Places the path buttons under the selected label (the place's label in POI mode,
        /// otherwise the path's). The projection is queued so it uses the current frame's matrices.
        /// </summary>
        void RelocatePathButtons()
        {
            IGLBase gltag = null;
            if(GLPathButtons == null)
                return; 

            if (GLPathButtons.PoiMode)
            {

                if (_selectedPoi != null)
                    gltag = _selectedPoi.GLTag;
            }
            else
            {
                if (_selectedPath != null)
                    gltag = _selectedPath.GLTag;
            }

            if (gltag == null)
                return;


            AfterMVPElaboration.Enqueue(new Action(() =>
            {

                // Bottom middle of the label, at the label's z.
                GLComponents.Models.IVector3 middledown = OTK.CreateVector3((gltag.Outsidedestination.Left + gltag.Outsidedestination.Right )/2.0f, gltag.Outsidedestination.Bottom, gltag.Z);


                var xandyleft = MultiRender.GetScreenCoordinatesFrom3DPosition(OTK.CreateVector4(middledown, 1.0f), gltag);

                float y = xandyleft.Y;


                float x = xandyleft.X;

                // Right of screen center the buttons move left by their own width so they stay on
                // screen; otherwise their left edge sits on the point.
                if (xandyleft.X > 0)
                    x = xandyleft.X - GLPathButtons.Destination.Width;

                var density = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

                GLPathButtons.Destination = new RectangleF(x,y,GLPathButtons.Destination.Width, GLPathButtons.Destination.Height);
            }));
        }

        /// <summary>
        /// Makes a Raccordo the selected one and shows its label; the previous one's label is
        /// hidden only while path names are turned off.
        /// </summary>
        void SelectRacc(Raccordo racc)
        {


            if (_selectedRacc != null)
                if (_selectedRacc.GLTag != null)
                {

                    if (!bshowpathsnames)
                        _selectedRacc.GLTag.Visible = false;
                }



            _selectedRacc = racc;
            if (_selectedRacc.GLTag != null)
            {
                _selectedRacc.GLTag.Visible = true;


            }




        }

        /// <summary>
        /// Makes a place the selected one, shows its label and writes its name into the bottom
        /// panel; the path buttons are placed and faded in after 900 ms, with no check of the
        /// current view.
        /// </summary>
        void SelectPOI(Result poi)
        {


            if (_selectedRacc != null)
                if (_selectedRacc.GLTag != null)
                {

                    if (!bshowpathsnames)
                        _selectedRacc.GLTag.Visible = false;
                }



            _selectedPoi = poi;
            if (_selectedPoi.GLTag != null)
            {
                _selectedPoi.GLTag.Visible = true;


            }


            GLSelectedPathInfo.SetIconAndPath(batrestaurant, poi.name);

            Task ta = Task.Run(() =>
            {
                Thread.Sleep(900);
                RelocatePathButtons();



                AlphaAnimationTogglePathButtons.StartVisible();




            });

            Compass.RotatePoints(lastangle);
        }


        /// <summary>
        /// Rebuilds the radial menu for the current orientation. Button sizes come from the longer
        /// screen side: one tenth of it, e.g. 192 px for 1920, and two thirds of that (128 px) for
        /// the small round buttons.
        /// </summary>
        void InitializeMenu()
        {

            RemoveFromMR(glMenu);

            float shape = (float)menuitem.width / (float)menuitem.height;

            Circularbuttonsize = Math.Max(multirender.ScreenHeight, multirender.ScreenWidth) / 10f;
            Circularbuttonsize2 = Circularbuttonsize / 3.0f * 2.0f;


            float destinationWidth;
            // Item width is half the screen in portrait and a quarter in landscape; the height
            // keeps the item image's aspect.
            if (multirender.OrientationIsPortait == Orientation.PORTAIT)
                destinationWidth = multirender.ScreenWidth / 2.0f ;
            else
                destinationWidth = multirender.ScreenWidth / 4.0f;
            float destinationHeight = destinationWidth / shape;


            GLComponents.Interfaces.IColor colortext = ColorFactory.FromArgb(255, 255, 255, 255);
            GLComponents.Interfaces.IColor colortextbgbitmap = ColorFactory.FromArgb(0, 0, 0, 0);
            RectangleF corsa = new RectangleF(0.24f, 0, 0.65f, 1);
            string[] listmenu = new string[] { Translate("Completed Routes",16), Translate("Fly on Track",16), Translate("Toggle Shadow",16),
                Translate("Track Graph",16), Translate("Create Itinerary",16), Translate("Points of Interest",16), Translate("Tags",16) };
            // The longest label is passed to the menu, which sizes its items from it.
            string longestmenu = listmenu.OrderByDescending(s => s.Length).First();

            // The shadow item's check icon mirrors the current shadow setting.
            var bmi = gls.LightFollowingCamera ? menuitemcheck : menuitemuncheck;




            GLMenuItem menurevmonitor = new GLMenuItem(listmenu[0], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, menuitem);
            menurevmonitor.Clicked += MenuReviewMonitoring_Clicked;



            GLMenuItem menuselectPath = new GLMenuItem(listmenu[1], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, batsearchpath);
            menuselectPath.Clicked += MenuSearchPath_Clicked;



            GLMenuItem menushadow = new GLMenuItem(listmenu[2], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, bmi);
            menushadow.Clicked += MenuShadow_Clicked;





            GLMenuItem menupath = new GLMenuItem(listmenu[3], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, menuitem);
            menupath.Clicked += MenuSelectPath_Clicked;


            GLMenuItem menucreatepath = new GLMenuItem(listmenu[4], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, menuitem);
            menucreatepath.Clicked += Menucreateitinerary_Clicked;

            GLMenuItem menuPOI = new GLMenuItem(listmenu[5], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, menuitem);
            menuPOI.Clicked += MenuPOI_Clicked;


            GLMenuItem menushowtags = new GLMenuItem(listmenu[6], GLRendering.GLComponents.Interfaces.FontType.MEDIUM, colortext, colortextbgbitmap, corsa, destinationWidth, destinationHeight, menuitemcheck);
            menushowtags.Clicked += Menushowtags_Clicked;



            float xoutside = 2;

            // The menu items are passed in a different order from the label array: Track Graph
            // comes third and Toggle Shadow last.
            glMenu = new GLMenu((int)(multirender.ScreenWidth / 2f * xoutside), new System.Drawing.SizeF(Circularbuttonsize, Circularbuttonsize), new GLMenuItem[] { menurevmonitor, menuselectPath, menupath, menucreatepath, menuPOI, menushowtags, menushadow },
                mainbutton, longestmenu, multirender);

            float heigh = glMenu.Height / multirender.ScreenHeight * 2.0f;

            // The menu spans the full width, -1 to 1, with height converted from pixels to the
            // -1..1 range.
            glMenu.Destination = new RectangleF(1 - xoutside, -1, xoutside, heigh);
            multirender.AddBaseRender(glMenu);
        }

        /// <summary>
        /// Tags switch: flips the check icon and sets every path label; zoom changes in
        /// ZoomWithTranslation combine it with the zoom threshold.
        /// </summary>
        private void Menushowtags_Clicked(object sender, TouchEventArgs e)
        {
            tagsvisible = !tagsvisible;

            ((GLMenuItem)sender).Backgroundmenuitem = tagsvisible ? menuitemcheck : menuitemuncheck;

            foreach (Path path in pathsAdded)
                path.GLTag.Visible = tagsvisible;
        }

        /// <summary>
        /// Shadow switch; the choice is saved so LoadMap and the SNOW view read it back.
        /// </summary>
        private void MenuShadow_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (!CanClickOnMenu)
                return;
            if (gls.LightFollowingCamera)
            {
                gls.LightFollowingCamera = false;
                ProjectUtility.SetConfigBool(SHADOW_ENABLED, false);
                ((GLMenuItem)sender).Backgroundmenuitem = menuitemuncheck;
            }
            else
            {
                gls.LightFollowingCamera = true;
                ProjectUtility.SetConfigBool(SHADOW_ENABLED, true);
                ((GLMenuItem)sender).Backgroundmenuitem = menuitemcheck;
            }


        }

        /// <summary>
        /// Fly on Track menu item: opens the path selector in fly mode.
        /// </summary>
        private void MenuSearchPath_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (!CanClickOnMenu)
                return;
            bsearchpath = true;
            _MapView.LaunchPathSelector();
        }

        /// <summary>
        /// Location marker, drawn without depth test so terrain never hides it; it starts off the
        /// map at (-1.2, 0.7) until the first fix moves it. WillAppear is not where it is added;
        /// LoadGLBases adds it.
        /// </summary>
        void InitializeGlLocation()
        {
            glLocation = new GLTransparent(multirender);
            glLocation.Initialize(batr.width, batr.height, 0);
            glLocation.DepthTestEnable = false;
            glLocation.EnableCulling = false;
            float perc = 0.30f;
            glLocation.Destination = new RectangleF(new PointF(-1.2f, 0.7f), new SizeF(perc, perc));
            glLocation.SetBitmatAndTexture(batlocation, true, null);
        }

        /// <summary>
        /// The view-mode button is created once; later calls only place it again, right of the
        /// pan/rotate button at the same height.
        /// </summary>
        void InitializeButtonViewMode()
        {   


            SizeF panbuttsize = new SizeF(multirender.WToPerc(Circularbuttonsize2), multirender.HToPerc(Circularbuttonsize2));

            if(gbViewMode2 == null)
            {
                gbViewMode2 = new GL2DButton(multirender);
                gbViewMode2.Initialize((int)multirender.WFromPerc(panbuttsize.Width), (int)multirender.HFromPerc(panbuttsize.Height), 0f);
                SetViemodeButtonBitmap();
                gbViewMode2.TouchPropagate = false;
                gbViewMode2.TouchClick += GbViewMode2_TouchClick;
                multirender.AddBaseRender(gbViewMode2);

                RotationAnimationViewMode.AnimationPercentual += RotationAnimationViewMode_AnimationPercentual;
                RotationAnimationViewMode.AnimationFinished += RotationAnimationViewMode_AnimationFinished;

                // Each press spins the button half a turn around y; the icon is swapped at the
                // midpoint, when it is edge-on.
                ButtonViewModeAnim = new GLRotoTranslationAnimation.MyGLAnim() { InitialRotation = OTK.CreateVector3(0, 0, 0), FinalRotation = OTK.CreateVector3(0, 180, 0), gb = gbViewMode2 };
                RotationAnimationViewMode.AddGLAnim(ButtonViewModeAnim);

            }
            gbViewMode2.Destination = new RectangleF(new PointF(gbRotateTranlate.Destination.Right + 0.1f, gbRotateTranlate.Outsidedestination.Y), panbuttsize);

        }

        private void SetViemodeButtonBitmap()
        {
            if (ActualViewMode == ViewMode.DEFAULT)
                gbViewMode2.SetBitmatAndTexture(batviewmodedef, false, null);
            else if (ActualViewMode == ViewMode.PALETTE)
                gbViewMode2.SetBitmatAndTexture(batviewmodealt, false, null);
            else if (ActualViewMode == ViewMode.SNOW)
                gbViewMode2.SetBitmatAndTexture(batviewmodetree, false, null);
            else if (ActualViewMode == ViewMode.PALETTE_SLOPES)
                gbViewMode2.SetBitmatAndTexture(batviewmodeslopes, false, null);

        }

        /// <summary>
        /// Creates the pan/rotate button once, starting in PAN mode with the rotate icon, and on
        /// every call centers it vertically on the menu's main button.
        /// </summary>
        void InitializeButtonPanRotate()
        {

            SizeF panbuttsize = new SizeF(multirender.WToPerc(Circularbuttonsize2), multirender.HToPerc(Circularbuttonsize2));
            PointF topleftrotategl = new PointF(-0.95f, -0.95f);
            if (gbRotateTranlate == null)
            {
                multirender.actualPanMode = PanMode.PAN;
                gbRotateTranlate = new GL2DButton(multirender);
                gbRotateTranlate.Initialize((int)multirender.WFromPerc(panbuttsize.Width), (int)multirender.HFromPerc(panbuttsize.Height), 0f);
                gbRotateTranlate.SetBitmatAndTexture(batrotate, true, null);
                gbRotateTranlate.TouchPropagate = false;
                gbRotateTranlate.TouchClick += GbRotateTranlate_TouchClick;
                multirender.AddBaseRender(gbRotateTranlate);

                RotationAnimation.AnimationPercentual += RotationAnimation_AnimationPercentual;
                RotationAnimation.AnimationFinished += RotationAnimation_AnimationFinished;

                ButtonRotPanAnim = new GLRotoTranslationAnimation.MyGLAnim()
                {
                    InitialRotation = OTK.CreateVector3(0, 0, 0),
                    FinalRotation = OTK.CreateVector3(0, 180, 0),
                    gb = gbRotateTranlate
                };
                RotationAnimation.AddGLAnim(ButtonRotPanAnim);
            }
            gbRotateTranlate.Destination = new RectangleF(new PointF(-0.9f, glMenu.MainButton.Outsidedestination.Y + (glMenu.MainButton.Outsidedestination.Height - panbuttsize.Height) / 2f), panbuttsize);


        }


        /// <summary>
        /// Sets the next spin to continue from where this one ended (180 to 360 in ROTATE, else 0
        /// to 180), so the button always turns the same way.
        /// </summary>
        private void RotationAnimation_AnimationFinished(object sender, EventArgs e)
        {
            if (multirender.actualPanMode == PanMode.ROTATE)
            {
                ButtonRotPanAnim.InitialRotation = OTK.CreateVector3(0, 180, 0);
               ButtonRotPanAnim.FinalRotation = OTK.CreateVector3(0, 360, 0);
            }
            else
            {
                ButtonRotPanAnim.InitialRotation = OTK.CreateVector3(0, 0, 0);
                ButtonRotPanAnim.FinalRotation = OTK.CreateVector3(0, 180, 0);

            }
        }

        bool swapped2 = false;
        /// <summary>
        /// Swaps the view-mode icon once per spin, when the spin passes its midpoint; the flag is
        /// reset when a new spin starts below it.
        /// </summary>
        private void RotationAnimationViewMode_AnimationPercentual(object sender, double percentual)
        {
            if (percentual < 0.5)
                swapped2 = false;

            if (percentual >= 0.5)
            {
                if (!swapped2)
                {
                    SetViemodeButtonBitmap();
                    swapped2 = true;
                }
            }
        }

        /// <summary>
        /// At the spin's midpoint the pan mode itself is switched, so the mode and its icon change
        /// together while the button is edge-on.
        /// </summary>
        private void RotationAnimation_AnimationPercentual(object sender, double percentual)
        {
            if (percentual < 0.5)
                swapped = false;

            if (percentual >= 0.5)
            {
                if (!swapped)
                {
                    multirender.actualPanMode = multirender.actualPanMode == PanMode.ROTATE ? PanMode.PAN : PanMode.ROTATE;
                    if (multirender.actualPanMode == PanMode.ROTATE)
                        gbRotateTranlate.SetBitmatAndTexture(batpan, false, null);
                    else
                        gbRotateTranlate.SetBitmatAndTexture(batrotate, false, null);
                    swapped = true;
                }
            }
        }

        /// <summary>
        /// Taps are ignored while a panel holds the status.
        /// </summary>
        private void GbRotateTranlate_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (ActualStatus == Status.ON_PROBLEM)
                return;

            RotationAnimation.Start(true);
        }

        /// <summary>
        /// Applies the current view mode to the surface and panels and saves it. DEFAULT shows the
        /// real texture with shadows off; SNOW the white texture with tree cones and cable colors
        /// overwritten, with shadows from the saved setting; PALETTE colors by altitude over the
        /// map's range; PALETTE_SLOPES colors slopes from 0 to 100%.
        /// </summary>
        private void SetScenario()
        {
            ProjectUtility.SetConfigInt("viewmode", (int)ActualViewMode);

            switch (ActualViewMode)
            {
                case ViewMode.DEFAULT:
                    gls.SetMapTexture(batbuffer);
                    gls.ViewMode = MapSurfaceViewMode.TextureReal;
                    AlphaAnimationToggleWeather.StartVisible();
                    GLSelectedPathInfoContainer.SetComponent(pathinfoComponent);
                    gls.LightFollowingCamera = false;
                    colorsliderComponent.Visible = false;
                    break;
                case ViewMode.SNOW:
                    gls.SetMapTexture(batbufferWhite);
                    gls.ViewMode = MapSurfaceViewMode.TextureWhhite;
                    glconi.Visible = true;
                    foreach (GLPath path in _listGLPaths)
                        path.OverWriteColor = true;
                    AlphaAnimationToggleWeather.StartVisible();
                    gls.LightFollowingCamera = ProjectUtility.GetConfigBool(SHADOW_ENABLED, false);
                    colorsliderComponent.Visible = false;
                    break;
                case ViewMode.PALETTE:
                    colorslider.Gradient = false;
                    setColorPalette(colorslider);
                    gls.ViewMode = MapSurfaceViewMode.Altitudes;
                    glconi.Visible = false;
                    foreach (GLPath path in _listGLPaths)
                        path.OverWriteColor = false;
                    AlphaAnimationToggleWeather.StartVisible();
                    colorslider.Unitmeasure = "m";

                    colorslider.MinValue = (int)Map.ActualMap.MinAltitude;
                    colorslider.MaxValue = (int)Map.ActualMap.MaxAltitude;

                    GLSelectedPathInfoContainer.SetComponent(colorsliderComponent);
                    colorslider.Update();
                    colorsliderComponent.Visible = true;
                    break;
                case ViewMode.PALETTE_SLOPES:
                    colorslider.Gradient = true;
                    setColorPalette(colorslider);
                    gls.ViewMode = MapSurfaceViewMode.Slopes;
                    glconi.Visible = false;
                    foreach (GLPath path in _listGLPaths)
                        path.OverWriteColor = false;
                    AlphaAnimationToggleWeather.StartVisible();
                    colorslider.Unitmeasure = "%";
                    colorslider.MinValue = 0;
                    colorslider.MaxValue = 100;
                    colorslider.Update();
                    GLSelectedPathInfoContainer.SetComponent(colorsliderComponent);
                    colorsliderComponent.Visible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cycles through the four view modes in enum order, wrapping from 3 back to 0.
        /// </summary>
        private void ToggleScenario()
        {

            int scena = ((int)ActualViewMode) + 1;
            if (scena >= 4)
                scena = 0;

            ActualViewMode = (ViewMode)scena;
            SetScenario();
        }

        /// <summary>
        /// Day sky for hours 6 through 18, night sky otherwise, e.g. 19:00 or 05:59 get the night
        /// texture.
        /// </summary>
        void SetSfondo()
        {
            if (DateTime.Now.Hour > 5 && DateTime.Now.Hour < 19)
            {
                glsBoxClouds.SetBitmatAndTexture(batclouds, false, null);
            }
            else
            {
                glsBoxClouds.SetBitmatAndTexture(batnight, false, null);
            }
        }

        /// <summary>
        /// Creates a flag made of a pole, a sheet and its text on the surface. All sizes are
        /// divided by scaleratio and nflag makes the pole taller, so flags next to each other
        /// differ in height: scaleratio 4 with nflag 1 gives a pole of 0.025 by 0.175. The text
        /// color defaults to the blue graph color.
        /// </summary>
        void InitializeFlag(out App3.Domain.GLExtension.GLFlag glflag, BitmapAndTexture horizbat, string flagtext, IVector3 posflag, int nflag, float scaleratio, float ztextoffset = 0.0f, GLComponents.Interfaces.IColor colorText = null)
        {
            if (colorText == null)
                colorText = ProjectUtility.GetBlueGraphColor();

            glflag = new GLExtension.GLFlag();
            glflag.Initialize(multirender, GLRendering.GLComponents.Interfaces.FontType.MEDIUM, gls.DestinationMap, new System.Drawing.SizeF(0.1f / scaleratio, (0.4f + nflag * 0.3f) / scaleratio), new System.Drawing.SizeF(0.7f / scaleratio, 0.7f / scaleratio), batflagv, horizbat);
            glflag.SetPositionAndtext(posflag, flagtext, ztextoffset, colorText);
            glflag.AddToMR();


            // The types let ModifyingModel stand the flag parts upright.
            glflag.glhorizontal.Type_generic = (int)TypeGLBase.FlagsHoriz;
            glflag.glhorizontalText.Type_generic = (int)TypeGLBase.FlagsHoriz;
            glflag.glvertical.Type_generic = (int)TypeGLBase.FlagsVert;
        }

        /// <summary>
        /// Builds the bottom panel once and places it for the current orientation. It holds the
        /// path info and color slider components, the compass, the path buttons and the recording
        /// sheet. The panel is 0.2 high and 1.9 wide in portrait; in landscape the height is
        /// multiplied by the ratio and the width becomes 1.3.
        /// </summary>
        void InitializeButtonPath()
        {

            float shrinkratio = 1.9f;
            float heightinperc = 0.2f;
            if (multirender.WidthHeightRatio > 1.0f)
            {
                heightinperc *= multirender.WidthHeightRatio;
                shrinkratio = 1.3f;
            }
            if (GLSelectedPathInfo == null)
            {

                GLSelectedPathInfo = new GLSelectedPathInfo(multirender);
                GLSelectedPathInfo.Initialize((int)multirender.WFromPerc(shrinkratio), (int)multirender.HFromPerc(heightinperc), 0.0f);
                GLSelectedPathInfo.SetBitmatAndTexture(batback, false, null);

                GLSelectedPathInfo.SetImageLocateMe(batlocateme);
                GLSelectedPathInfo.LocateMeRequest += GLSelectedPathInfo_LocateMeRequest;
                GLSelectedPathInfo.AddUserRequest += GLSelectedPathInfo_AddUserRequest;

                var colslider = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IColorSliderBitmapFactory>();
                colorslider = new GLColorSlider(colslider, multirender);
                colorslider.Initialize(4, 5, 0);
                colorslider.Gradient = false;
                colorslider.TouchPropagate = false;
                colorslider.ValuesChanged += Colorslider_ValuesChanged;
                colorslider.Unitmeasure = "m";
                colorslider.MinValue = (int)Map.ActualMap.MinAltitude;
                colorslider.MaxValue = (int)Map.ActualMap.MaxAltitude;

                GLSelectedPathInfoContainer = new UpperSliderPanelContainer(multirender);
                GLSelectedPathInfoContainer.Initialize((int)multirender.WFromPerc(shrinkratio), (int)multirender.HFromPerc(heightinperc), 0.0f);

                GLSelectedPathInfoContainer.SetComponent(pathinfoComponent);




                Compass = new GL2DButton(multirender);
                GLSelectedPathInfoContainer.AddChild(Compass);
                Compass.SetBitmatAndTexture(batcompass, true, null);

                GLPathButtons = new GLPathButtons(MultiRender);
                GLPathButtons.Initialize(10, 10, 0.0f);
                GLPathButtons.ShowGraphRequest += glButtonPath_TouchClick;
                GLPathButtons.FlyModeRequest += GlFlyPathButton_TouchClick;

                MakeInvisibleGLPathButtons = new GLAlphaAnimation(10, 0.03f);
                MakeVisibleGLPathButtons = new GLAlphaAnimation(10, 0.03f);


                MakeVisibleGLPathButtons.FinalAlpha = 1.0f; MakeVisibleGLPathButtons.StartAlpha = 0.0f;
                MakeInvisibleGLPathButtons.FinalAlpha = 0.0f; MakeInvisibleGLPathButtons.StartAlpha = 1.0f;
                // Fade pair for the path buttons, driven through the toggle after selections.
                AlphaAnimationTogglePathButtons = new AlphaAnimationToggle(MakeVisibleGLPathButtons, MakeInvisibleGLPathButtons, 9000);

                MakeVisibleGLPathButtons.AddGLBase(GLPathButtons);
                MakeInvisibleGLPathButtons.AddGLBase(GLPathButtons);

            }

            float wa = ScreenUtility.GetPercWFromDP(123);
            float ha = ScreenUtility.GetPercHFromDP(50);

            GLPathButtons.Destination = new RectangleF(0, 0, wa, ha);

            GLSelectedPathInfo.Destination = new RectangleF(0, 0, 1, 1);
            // Sits just above the navigation bar at x -0.95.
            GLSelectedPathInfoContainer.Destination = new RectangleF(new PointF(-0.95f, 1 - heightinperc - multirender.NavigationBarSizeperc() / 2.0f - 0.02f), new SizeF(shrinkratio, heightinperc));

            colorslider.Destination = new RectangleF(0, 0, 1, 1); 

            colorslider.SetMeOnTop();

            
            // Components are added once; on later calls the existing ones are kept.
            if (pathinfoComponent == null)
                pathinfoComponent = GLSelectedPathInfoContainer.AddComponent("prova", GLSelectedPathInfo, batup, batinfo);

            if (colorsliderComponent == null)
                colorsliderComponent = GLSelectedPathInfoContainer.AddComponent("prova2", colorslider, batup, batcolors);

            var destinationWitdhInPercentage = multirender.WidthHeightRatio > 1.0f ? 0.15f: 0.2f;
            var destinationHeightInPercentage = destinationWitdhInPercentage * GLSelectedPathInfoContainer.WidthHeightRatio(); 

            Compass.Initialize((int) GLSelectedPathInfoContainer.WFromPerc(destinationWitdhInPercentage), (int) GLSelectedPathInfoContainer.HFromPerc(destinationHeightInPercentage), 0);
            // The compass sits just above the panel, at negative y in the panel's own coordinates.
            Compass.Destination = new RectangleF(0, - destinationHeightInPercentage, destinationWitdhInPercentage, destinationHeightInPercentage);
            
            GLSelectedPathInfo.SetIconAndPath(altitudeIcon, " ");

            GLSelectedPathInfo.SetIconAndActualAltitude(altitudeIcon, string.Format("{0}: -", Translate("Actual Altitude", 10000)));

            multirender.AddBaseRender(GLSelectedPathInfoContainer);
            multirender.AddBaseRender(GLPathButtons); 
            float bottomsheetheightperc = 0.13f;
            if (multirender.WidthHeightRatio > 1.0f)
                bottomsheetheightperc *= multirender.WidthHeightRatio;

            // Recording sheet, created once; its state changes start the performance review.
            if(GLRecordingInfo == null)
            {
                GLRecordingInfo = new GLRecordingInfo(_MapView, locationManager, routeMonitoring, GLSelectedPathInfo.StartRecordButton, GLSelectedPathInfoContainer, multirender);
                GLRecordingInfo.Initialize((int)multirender.WFromPerc(shrinkratio), (int)multirender.HFromPerc(bottomsheetheightperc), 0.0f);

                GLRecordingInfo.RecordingStateChanged += GLRecordingInfo_RecordingStateChanged;

                GLRecordingInfo.InitialDestination = new RectangleF(new PointF(0, -destinationHeightInPercentage - 0.5f), new SizeF(1, 0.5f));
            }


        }

        /// <summary>
        /// Places the back button above the panel, at the compass's left edge, and moves the
        /// compass to its right. The icon's height is 60% of the navigation bar and its width keeps
        /// the icon's aspect.
        /// </summary>
        void AddBackButton()
        {
            if(BackIcon == null)
                BackIcon = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("backios.png"), MultiRender, BitmapAndTexture.BATType.SHARED);

            float heightinperc = MultiRender.NavigationBarSizeperc() * 0.6f;
            float widthinperc = heightinperc / MultiRender.WidthHeightRatio / BackIcon.height * BackIcon.width;

            if(backButton == null)
            {
                backButton = new GL2DButton(MultiRender);
                backButton.Initialize((int)MultiRender.WFromPerc(widthinperc), (int)MultiRender.HFromPerc(heightinperc), 0);
                backButton.SetBitmatAndTexture(BackIcon, false, null);
                backButton.ID = 1;
                backButton.TouchClick += BackButton_TouchClick;
            }


            var bdest = GLSelectedPathInfoContainer.ButtonSize;
            backButton.Destination = new RectangleF(new PointF(Compass.Destination.Left, -1.1428571428f* bdest.Height), bdest);
            Compass.Destination = new RectangleF(backButton.Destination.Right, backButton.Destination.Top, backButton.Destination.Width, backButton.Destination.Height);
            GLSelectedPathInfoContainer.AddChild(backButton);
            Compass.Destination = new RectangleF(backButton.Destination.Right, Compass.Destination.Top, Compass.Destination.Width, Compass.Destination.Height);


        }

        /// <summary>
        /// Returns to the main screen only when BackPressed confirmed an exit; closing an open view
        /// or declining the dialog keeps the map.
        /// </summary>
        private async void BackButton_TouchClick(object sender, TouchEventArgs e)
        {

            var exit = await BackPressed();
            if (!exit)
                return;




            _MapView.LaunchMainActivity();
        }

        private void GLSelectedPathInfo_AddUserRequest(object sender, TouchEventArgs e)
        {
            _MapView.LaunchAddUser();
        }

        private void Colorslider_ValuesChanged(object sender, EventArgs e)
        {
            setColorPalette(colorslider);
        }

        /// <summary>
        /// Sends the slider's palette to the surface as a one-row texture with four components per
        /// entry, so a 1024-element palette gives 256 entries.
        /// </summary>
        void setColorPalette(GLColorSlider colorslider)
        {
            var palette = colorslider.Palette;
            BitmapAndTexture horizPAlette = new BitmapAndTexture(palette, 1, palette.Length / 4, 4, multirender);
            gls.SetPaletteTexture(horizPAlette);
        }

        /// <summary>
        /// When recording stops, waits for the run's ID (checking every 20 ms, up to about 10 s),
        /// then loads the run file, publishes the performance and opens the review. The spinner is
        /// hidden whether or not a run was found.
        /// </summary>
        private async void GLRecordingInfo_RecordingStateChanged(object sender, EventArgs e)
        {
            if (routeMonitoring.MonitoringStatus == MonitoringState.STANDBY)
            {
                ProjectUtility.DeviceUtility.ShowSpinner(_MapView, Translate("Analyzing the performance",10000), true);
                await Task.Run(async () =>
                {
                    DateTime starttime = DateTime.Now;
                    while (!routeMonitoring.LastrecID.HasValue)
                    {
                        await Task.Delay(20);
                        if ((DateTime.Now - starttime).TotalSeconds > 10)
                        {
                            break;
                        }
                    }
                });
                if (routeMonitoring.LastrecID.HasValue)
                {
                    RecordedPathList recpath = new RecordedPathList(Map.ActualMap, routeMonitoring.LastrecID.Value);

                    if (File.Exists(routeMonitoring.FilePath))
                    {
                        recpath.LoadFromFile(routeMonitoring.FilePath);
                        await recpath.PublishPerformance();
                        _MapView.InvokeOnMainThread(() =>
                        {
                            ReviewFromRecordedPath(recpath);
                            UpdateGraphics(GraphicState.REVIEW_MAIN);
                        });
                    }
                }

                ProjectUtility.DeviceUtility.HideSpinner(_MapView);
            }
        }

        private void GlFlyPathButton_TouchClick(object sender, TouchEventArgs e)
        {
            if (ActualStatus == Status.ON_PROBLEM)
                return;
            FlyOnPath(_selectedPath);
        }

        /// <summary>
        /// In the POI view this button opens the place's detail; otherwise it opens the graph and
        /// marks the tap so the graph's touch-out does not close it at once.
        /// </summary>
        private void glButtonPath_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (ActualStatus == Status.ON_PROBLEM)
                return;
            if (actualgraphicState == GraphicState.POI_VIEW)
            {
                _MapView.LaunchPlaceDetail(_selectedPoi.IntID);
            }
            else
            {
                ShowGraph(_selectedPath);
                bypasstouchout = true;
            }
        }

        /// <summary>
        /// Plots altitude and slope for a path and switches to GRAPHPATH. The altitude axis goes a
        /// quarter of the range above the maximum, e.g. 1500..2300 gives an upper bound of 2500;
        /// the distance axis runs from 0 to the path length.
        /// </summary>
        void ShowGraph(Path _selectedPath)
        {
            double[] hp = null;
            if (_selectedPath != null)
            {
                _lastselectedPath = _selectedPath;


                glgraph.ClearGraph();

                hp = _selectedPath.getPathAltitudes();
                hp = Utility.Interpolation(hp, 100);
                double[] hpendenzep = ProjectUtility.GetPendenzeFromElevations(hp, _selectedPath.getPathCoord());
                List<double> vhp = ProjectUtility.ArrayToList(hp);
                float length = _selectedPath.GetLenghtInMeters();

                double[] width = Utility.Interpolation(new double[] { 0, length }, 5);
                double max = hp.Max();
                double min = hp.Min();

                double maxb = max + (max - min) / 4;


                ValuesPacket altitudePacket = new ValuesPacket(string.Format("{2}: {1}, {0}", Translate("Altitude", 10000), _selectedPath.GetNameComplete(), Translate("Track", 10000)), " ", "m", "m", ProjectUtility.GetBlueGraphColor(), vhp, ProjectUtility.ArrayToList(width), null, maxb, hp.Min());
                ValuesPacket slopePacket = new ValuesPacket(string.Format("{2}: {1}, {0}", Translate("Slope", 10000), _selectedPath.GetNameComplete(), Translate("Track", 10000)), " ", "%", "m", ProjectUtility.GetGreenGraphColor(), ProjectUtility.ArrayToList(hpendenzep), ProjectUtility.ArrayToList(width), null, 100, 0);
                glgraph.AddPlot(altitudePacket);
                glgraph.AddPlot(slopePacket);



                UpdateGraphics(GraphicState.GRAPHPATH);
            }
        }

        /// <summary>
        /// Places the weather panel below the menu's main button (full width in portrait, half in
        /// landscape) and fills it once the weather reply arrives. An existing panel is taken out
        /// of the scene and reused rather than built again.
        /// </summary>
        async void ShowWeatherConditions()
        {
            float shrinkratio = 0.1f;
            float widthinperc = 2;
            if (multirender.WidthHeightRatio > 1.0f)
            {
                shrinkratio *= multirender.WidthHeightRatio;
                widthinperc = 1;
            }
            if (weatherinfo != null)
                multirender.RemoveBaseRender(weatherinfo);
            else
            {
                weatherinfo = new GLWeatherInfo(multirender);
                weatherinfo.Initialize((int)multirender.WFromPerc(0.5f), (int)multirender.HFromPerc(0.5f), 0.0f);
                weatherinfo.SetBitmatAndTexture(batback, false, null);

            }
            weatherinfo.Destination = new RectangleF(-1f, glMenu.MainButtonDestination.Bottom + 0.05f, widthinperc, shrinkratio);

            var wm = await WeatherClient.AskWeather(Map.ActualMap.IdMap);

            _MapView.InvokeOnMainThread(() =>
            {
                if (multirender == null)
                    return;

                if (wm == null)
                    return;

                if (wm.weather.Count == 0)
                    return;

                // The icon name keeps "01n" as it is and replaces "n" with "d" in any other code,
                // then becomes "w" + name + ".png".
                string iconname = wm.weather[0].icon != "01n" ? wm.weather[0].icon.Replace("n","d"): wm.weather[0].icon;

                iconname += ".png";
                iconname = "w" + iconname;
                BitmapAndTexture batweatheric = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle(iconname), multirender, BitmapAndTexture.BATType.SHARED);
                BitmapAndTexture batsonrise = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("sunrise.png"), multirender, BitmapAndTexture.BATType.SHARED);
                BitmapAndTexture batsunset = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("sunset.png"), multirender, BitmapAndTexture.BATType.SHARED);
                // The temperature is cast to int, so 4.7 shows as 4; sunrise and sunset use
                // 12-hour times with fixed AM and PM suffixes.
                weatherinfo.SetIconAndTemperature(batweatheric, string.Format("{0} C°", (int)wm.main.temp));
                weatherinfo.SetIconAndSunRise(batsonrise, wm.sys.Sunrise.ToString("hh:mm") + " AM");
                weatherinfo.SetIconAndSunSet(batsunset, wm.sys.Sunset.ToString("hh:mm") + " PM");
                MakeVisibleWeather.AddGLBase(weatherinfo);
                MakeInvisibleWeather.AddGLBase(weatherinfo);
                // Added hidden; the weather fade toggle controls when it appears.
                weatherinfo.Visible = false;
                multirender.AddBaseRender(weatherinfo);

                glMenu.SetMeOnTop();
            });
        }

        /// <summary>
        /// Rebuilds the review panel below the graph area, so InitializeGraph must run first; it
        /// stays hidden until ShowReviewMain adds it.
        /// </summary>
        void InitializeReviewText()
        {
            if (glreviewText != null)
                glreviewText.RemoveFromMR();

            var batriquadro = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("riq2.png"), multirender, BitmapAndTexture.BATType.SHARED);
            glreviewText = new GLExtension.GLReviewText((int)(multirender.ScreenWidth / 2.0f * 1.8f), (int)(multirender.ScreenHeight / 4.0f), 0.0f, 
                batshare, batteam, batlogo, batriquadro, batclose, speedIcon, slopeIcon, altitudeIcon, timeIcon, timerIcon, bluepathIcon, redPathIcon, blackpathIcon, cablewayIcon, distanceIcon, 
                Glrevietext_PAthOnMapPressed, Glrevietext_ClosePressed, _MapView, multirender);
            glreviewText.Visible = false;
            glreviewText.TeamPerformanceSelected += OnTeamPerformance;
            glreviewText.glImageSlider.Closed += GlImageSlider_Closed;
            glreviewText.ShareRequest += GlreviewText_ShareRequest;
            glreviewText.Destination = new RectangleF(glgraph.Destination.Left, glgraph.Destination.Bottom, 2.0f, 1.0f - multirender.NavigationBarSizeperc());
            glreviewText.TouchPropagate = false;
            
        }

        /// <summary>
        /// Team performance opens only when a room ID has been saved.
        /// </summary>
        private void OnTeamPerformance(object sender, EventArgs e)
        {
            string idroom = ProjectUtility.GetConfigString(ConfigurationHelper.SELECTEDROOMID);
            if (idroom != null)
                _MapView.LaunchUITeamPerformance(idroom);
        }


        private void GlreviewText_ShareRequest(object sender, GLExtension.ShareInfoEventArgs info)
        {
            _MapView.LaunchUIPerformance(info);
        }

        private void GlImageSlider_Closed(object sender, EventArgs e)
        {
            UpdateGraphics(lastgraphicsstate);
        }

        private void Glrevietext_PAthOnMapPressed(object sender, EventArgs e)
        {
            UpdateGraphics(GraphicState.USERPATH);
        }

        private void Glrevietext_ClosePressed(object sender, EventArgs e)
        {
           UpdateGraphics(GraphicState.NONE);
        }

        /// <summary>
        /// The single entry point for switching views: a repeated state is ignored, the current
        /// state's elements are hidden and the new state's shown. The fields change only after
        /// ShowElement has run, so the show methods still see the old state in actualgraphicState
        /// (ShowFlyMode uses this for its exit target).
        /// </summary>
        void UpdateGraphics(GraphicState nextgraphstate)
        {

            lock(this)
            {
                if (actualgraphicState == nextgraphstate) 
                    return;

                HideElement(actualgraphicState);
                ShowElement(nextgraphstate);

                lastgraphicsstate = actualgraphicState;
                actualgraphicState = nextgraphstate;
            }
            
        }

        /// <summary>
        /// USERPATH reuses the fly-mode slider and marker, so hiding it also hides fly mode.
        /// </summary>
        private void HideElement(GraphicState actualgraphicState)
        {
            switch (actualgraphicState)
            {
                case GraphicState.POI_VIEW:
                    HidePOIS();
                    break;
                case GraphicState.GRAPHPATH:
                    HideGraph();
                    break;
                case GraphicState.NONE:
                    break;
                case GraphicState.REVIEW_MAIN:
                    HideReviewMain();
                    break;
                case GraphicState.USERPATH:
                    HideUserPath();
                    HideFlyMode();
                    break;
                case GraphicState.ITINERARY_MAIN:
                    HideItineraryMain();
                    break;
                case GraphicState.ITINERARY:
                    HideItinerary();
                    break;
                case GraphicState.FLY_MODE:
                    HideFlyMode();
                    break;
                default:
                    break;
            }
        }

        private void ShowElement(GraphicState gstate)
        {
            switch (gstate)
            {
                case GraphicState.POI_VIEW:
                    ShowPOIS();
                    break;
                case GraphicState.GRAPHPATH:
                    ShowGraph();
                    break;

                case GraphicState.NONE:
                    break;
                case GraphicState.REVIEW_MAIN:
                    ShowReviewMain();
                    break;
                case GraphicState.USERPATH:
                    ShowUserPath();
                    ShowFlyMode();
                    break;
                case GraphicState.ITINERARY_MAIN:
                    ShowItineraryMain();
                    break;
                case GraphicState.ITINERARY:
                    ShowItinerary();
                    break;
                case GraphicState.FLY_MODE:
                    ShowFlyMode();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Undoes ShowItinerary: puts the panel, the hidden objects and the menu back and removes
        /// the numbered flags and the exit button.
        /// </summary>
        private void HideItinerary()
        {


            multirender.AddBaseRender(GLSelectedPathInfo);

            RestoreDefaultsObjects();

            foreach (var fl in itineraryflags)
                fl.Remove();

            glbuttonexituserPath.RemoveFromMR();

            multirender.AddBaseRender(glMenu);
        }

        /// <summary>
        /// Enters place mode: map objects are hidden, the selectable list becomes hotels and
        /// restaurants, their labels and icons are shown and the exit button returns to NONE.
        /// </summary>
        private void ShowPOIS()
        {

            lastselctable = listSelectable;
            RemoveDefaultsObjects();
            listSelectable = new List<InTheMap>();
            if (_listGLPOIS == null)
            {
                _listGLPOIS = new List<IGLBase>();
                float glwidth = 0.05f;
                var lisr = _MapView.PlacesRootObjectHotels.results.Concat(_MapView.PlacesRootObjectRestaurants.results);
                foreach (Result result in lisr)
                {
                    GLRendering.GLComponents.Interfaces.ILabel normalLabel = null, strokedLabel = null;

                    // Long names are cut to 12 characters plus "...", e.g. a 15-character name
                    // keeps its first 12.
                    string restname = result.name.Length < 12 ? result.name : result.name.Substring(0, 12) + "...";


                    UtilityDomain.GenerateStrokedLabels(restname, 0, GLRendering.GLComponents.Interfaces.FontType.MEDIUM, 18f, true, 3f, ColorFactory.FromRGBA(82, 42, 114, 255), ColorFactory.FromColor(System.Drawing.Color.White), ColorFactory.FromArgb(0, 0, 0, 0), out normalLabel, out strokedLabel);
                    GLComponents.Models.IVector3 posflag = Map.ActualMap.GetScreenPointFromLngLat(new LngLat(result.geometry.location.lng, result.geometry.location.lat));

                    BitmapAndTexture bmpR = new BitmapAndTexture(UtilityDomain.GetImageFromLabels(normalLabel, strokedLabel), multirender, BitmapAndTexture.BATType.SHARED);

                    float labelwidth = hlabel / bmpR.UIBmp.Size.Height * bmpR.UIBmp.Size.Width;

                    GLTransparent glexttext = new GLTransparent(multirender);
                    glexttext.Initialize(bmpR.UIBmp.Size.Width, bmpR.UIBmp.Size.Height, posflag.Z);
                    glexttext.Destination = new RectangleF(gls.DestinationMap.Left + posflag.X * gls.DestinationMap.Width - labelwidth / 2.0f, gls.DestinationMap.Top + posflag.Y * gls.DestinationMap.Height - hlabel / 2.0f + glwidth / 2.0f, labelwidth, hlabel);
                    glexttext.DepthTestEnable = true;
                    glexttext.FrontFaceCulling = false;

                    glexttext.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z);
                    glexttext.Rotation = gls.Rotation;

                    glexttext.SetBitmatAndTexture(bmpR, true, null);


                    result.GLTag = glexttext;

                    glexttext.Type_generic = (int)TypeGLBase.PathsTag;

                    _listGLPOIS.Add(glexttext);

                    GLTransparent glFuni = new GLTransparent(multirender);
                    glFuni.Initialize(bmpR.UIBmp.Size.Width, bmpR.UIBmp.Size.Height, posflag.Z + 0.01f);
                    glFuni.Destination = new RectangleF(gls.DestinationMap.Left + posflag.X * gls.DestinationMap.Width - glwidth / 2.0f, gls.DestinationMap.Top + posflag.Y * gls.DestinationMap.Height - glwidth / 2.0f, glwidth, glwidth);
                    glFuni.DepthTestEnable = false;
                    glFuni.FrontFaceCulling = false;

                    glFuni.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z);
                    glFuni.Rotation = gls.Rotation;
                    // Hotels and restaurants both get the restaurant icon here.
                    glFuni.SetBitmatAndTexture(batrestaurant, true, null);


                    glFuni.Type_generic = (int)TypeGLBase.Racc;

                    _listGLPOIS.Add(glFuni);
                }


            }


            // Runs on every entry, so places are selectable again after HidePOIS handed the list
            // back.
            foreach (Result result in _MapView.PlacesRootObjectRestaurants.results)
            {
                result.batButton = batrestaurant;
                listSelectable.Add(result);
                result.SelectionEnabled = true;
            }
            foreach (Result result in _MapView.PlacesRootObjectHotels.results)
            {
                result.batButton = bathotel;
                listSelectable.Add(result);
                result.SelectionEnabled = true;
            }

            foreach (var poi in _listGLPOIS)
                multirender.AddBaseRender(poi);


            string strnadvice = "NAdvice";
            // Countdown like NRun: the POI-mode hint shows on the first three entries.
            int? nb = ProjectUtility.GetConfigInt(strnadvice);
            if (nb == null)
                nb = 3;
            nb = nb - 1;
            ProjectUtility.SetConfigInt(strnadvice, nb.Value);
            if (nb >= 0)
            {
                ProjectUtility.DeviceUtility.DisplayMessageDialog(_MapView, Translate("Info",10000), Translate("You entered in the POI mode, press the exit button to come back!", 10000));
            }

            InitializeButtonexituserPath(GraphicState.NONE);


            // Shown again for a place once one is tapped, as the other views hide them.
            GLPathButtons.Visible = false;
            GLPathButtons.PoiMode = true;
            

        }

        /// <summary>
        /// Leaves place mode: removes place objects, restores the saved selectable list and hidden
        /// objects, removes the exit button and shows the menu again.
        /// </summary>
        private void HidePOIS()
        {

            if (_listGLPOIS != null)
                foreach (var poi in _listGLPOIS)
                {
                    poi.RemoveFromMR();
                }

            listSelectable = lastselctable;
            RestoreDefaultsObjects();

            glbuttonexituserPath.RemoveFromMR();
            multirender.AddBaseRender(glMenu);

            GLPathButtons.PoiMode = false;
        }

        /// <summary>
        /// Adds the slider and marker and an exit button that returns to the state being left,
        /// which UpdateGraphics has not changed yet. The view-mode button and path buttons are
        /// hidden meanwhile.
        /// </summary>
        void ShowFlyMode()
        {
            multirender.AddBaseRender(glmarkerpositionflymode);
            multirender.AddBaseRender(glsliderplayer);

            InitializeButtonexituserPath(actualgraphicState);
            gbViewMode2.RemoveFromMR();
            GLPathButtons.Visible = false;
        }

        void HideFlyMode()
        {
            glsliderplayer.RemoveFromMR();
            glmarkerpositionflymode.RemoveFromMR();

            glbuttonexituserPath.RemoveFromMR();
            multirender.AddBaseRender(glMenu);
            multirender.AddBaseRender(gbViewMode2);


        }

        /// <summary>
        /// Closes the review, frees the status and puts the bottom panel back.
        /// </summary>
        void HideReviewMain()
        {
            glreviewText.RemoveFromMR();
            glgraph.RemoveFromMR();
            UnlockStatus();
            multirender.AddBaseRender(GLSelectedPathInfo);




        }

        /// <summary>
        /// Opens the review with the graph in the upper part and the review panel above it; setting
        /// the status to ON_PROBLEM blocks map taps and the menu.
        /// </summary>
        void ShowReviewMain()
        {
            multirender.AddBaseRender(glreviewText);
            glreviewText.Visible = true;
            glgraph.Destination = new RectangleF(-1, -1, 2, 1);



            multirender.AddBaseRender(glgraph);
            multirender.SetOnTop(glgraph);

            multirender.SetOnTop(glreviewText);

            GLSelectedPathInfo.RemoveFromMR();

            ActualStatus = Status.ON_PROBLEM;

        }


        /// <summary>
        /// Resets the monitoring lists to five timestamps and two zero values for each series. The
        /// packets are created only on the first call, with bounds read from these seeded values.
        /// </summary>
        public void ReinitializeMonitoringValues()
        {
            listHMonitoring.Clear();
            listVMonitoringAltitudes.Clear();
            listVMonitoringSpeed.Clear();

            listHMonitoring.Add(DateTime.Now);
            listHMonitoring.Add(DateTime.Now);
            listHMonitoring.Add(DateTime.Now);
            listHMonitoring.Add(DateTime.Now);
            listHMonitoring.Add(DateTime.Now);

            listVMonitoringAltitudes.Add(0);
            listVMonitoringAltitudes.Add(0);

            listVMonitoringSpeed.Add(0);
            listVMonitoringSpeed.Add(0);


            if (vpAltitudesMonitoring == null)
              vpAltitudesMonitoring = new ValuesPacket(Translate("Altitude",10000), " ", "m", "m", ProjectUtility.GetBlueGraphColor(), listVMonitoringAltitudes, null, listHMonitoring, Map.ActualMap.MaxAltitude, listVMonitoringAltitudes.Min());


            if (vpSpeedsMonitoring == null)
                vpSpeedsMonitoring = new ValuesPacket(Translate("Speed",10000), " ", "km/h", "m", ProjectUtility.GetRedGraphColor(), listVMonitoringSpeed, null, listHMonitoring, listVMonitoringSpeed.Max(), listVMonitoringSpeed.Min());

        }

        /// <summary>
        /// Restarts the plot clock and fills the graph with the two monitoring packets.
        /// </summary>
        void ClearGraphMonitoring()
        {
            StartTimePlot = DateTime.Now;
            glgraph.ClearGraph();
            glgraph.AddPlot(vpSpeedsMonitoring);
            glgraph.AddPlot(vpAltitudesMonitoring);

        }

        /// <summary>
        /// Forwards to the multirender's status and updates whether the menu is disabled.
        /// </summary>
        public Status ActualStatus
        {
            get { return multirender.ActualStatus; }
            set
            {
                glMenu.Disabled = !CanClickOnMenu;
                multirender.ActualStatus = value;
            }
        }
        private void MenuReviewMonitoring_Exit(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            UpdateGraphics(GraphicState.REVIEW_MAIN);
        }

        public void UnlockStatus()
        { 
            glMenu.Disabled = false;   

            multirender.UnlockStatus(); 
        }

        /// <summary>
        /// Opens the graph over most of the screen, locks the status and closes it on a touch
        /// outside. HideGraph unsubscribes the handler, so repeated opens do not stack handlers.
        /// </summary>
        void ShowGraph()
        {
            glgraph.Destination = new RectangleF(-1, -1, 2, 1.5f);
            glgraph.Visible = true;
            GLPathButtons.Visible = false;
            multirender.AddBaseRender(glgraph);

            multirender.SetOnTop(glgraph);
            multirender.ActualStatus = Status.ON_PROBLEM;
            

            glgraph.TouchOut += Glgraph_TouchOut;
        }

        void HideGraph()
        {
            glgraph.TouchOut -= Glgraph_TouchOut;
            glgraph.RemoveFromMR();
            UnlockStatus();
        }



        /// <summary>
        /// Shows the itinerary panel in place of the bottom panel and locks the status.
        /// </summary>
        void ShowItineraryMain()
        {
            ActualStatus = Status.ON_PROBLEM;
            GLSelectedPathInfo.RemoveFromMR();
            multirender.AddBaseRender(glItineraryViewer);
            multirender.SetOnTop(glItineraryViewer);
        }

        void HideItineraryMain()
        {
            multirender.AddBaseRender(GLSelectedPathInfo);
            glItineraryViewer.RemoveFromMR();
            UnlockStatus();
        }



        void ShowPhotoReview()
        {
            glreviewText.glImageSlider.AddToMR();
            GLPathButtons.Visible = false;
            GLPathButtons.Visible = false;
            ActualStatus = Status.ON_PROBLEM;
        }



        void HidePhotoReview()
        {
            glreviewText.glImageSlider.RemoveFromMR();
            UnlockStatus();
        }




        /// <summary>
        /// Map objects taken out by ShowUserPath or RemoveDefaultsObjects, kept so they can be
        /// added back.
        /// </summary>
        List<GLBase> objRemoved = new List<GLBase>();
        /// <summary>
        /// Shows a recorded run on the map: hides map paths, labels, cubes and Raccordo objects,
        /// draws each recorded segment with a numbered start flag, repaints the paths texture with
        /// the run and prepares fly-mode data with the run's speeds. The menu and bottom panel are
        /// hidden.
        /// </summary>
        void ShowUserPath()
        {

            itineraryflags = new List<GLFlag>();
            objRemoved.Clear();
            if (glreviewText == null)
                return;
            if (glreviewText.recordedPath == null)
                return;

            // Collected first and removed afterwards, so ListGLBases is not changed while it is
            // being walked.
            foreach (GLBase gb in multirender.ListGLBases)
                if (gb.Type_generic == (int)TypeGLBase.Cube || gb.Type_generic == (int)TypeGLBase.Racc || gb.Type_generic == (int)TypeGLBase.Path || gb.Type_generic == (int)TypeGLBase.PathsTag)
                {
                    objRemoved.Add(gb);
                }

            foreach (GLBase gb in objRemoved)
                gb.RemoveFromMR();

            var listpaths = new List<Path>();
            int poleft = 0;
            int itracknum = 0;
            foreach (RecordedPath path in glreviewText.recordedPath.ListPaths)
            {
                var pp = path.GetAllSpeedsAndPos().Select(item => item.position).ToList();
                Path p = new Path(pp, Map.ActualMap);
                p.SetTipoPercorso(path.getTipoPercorso());
                listpaths.Add(p);
                // Flags are numbered from 0 and alternate between two heights (poleft 0, 1, 0,
                // 1...) so neighboring flags do not cover each other.
                InitializeFlag(out GLFlag fl, batrouteflag, string.Format("{0}: {1} m ", (itracknum++), path.GetAllSpeedsAndPos()[0].altitude), Map.ActualMap.GetScreenPointFromLngLat(pp[0]), poleft++, percamplMap * 2, 0.13f);
                itineraryflags.Add(fl);
                if (poleft == 2)
                    poleft = 0;
            }

            ibmp.ListPaths = listpaths;
            GLRendering.GLComponents.Interfaces.IImage btt = ibmp.GetPathsImage(-1);
            gls.SetPathsTexture(new BitmapAndTexture(btt, MultiRender, BitmapAndTexture.BATType.SHARED));


            InitializeButtonexituserPath(GraphicState.REVIEW_MAIN);

            Path p2 = new Path(glreviewText.recordedPath.GetTotalLngLats(), Map.ActualMap);
            p2.SetTipoPercorso(Percorso.USERPATH);
            pathSelectedFlyMode = p2;
            pathSelectedFlypoints = this.pathSelectedFlyMode.GetScreenPath().ToList();
            var altitudes = this.pathSelectedFlyMode.getPathAltitudes();
            altitudes = Utility.Interpolation(altitudes, 100);
            pendenzeSelectedFlypoints = ProjectUtility.GetPendenzeFromElevations(altitudes, this.pathSelectedFlyMode.getPathCoord()).ToList();
            // Unlike map paths, a recorded run has speeds, so the slider shows a third graph.
            speedsSelectedFlypoints = glreviewText.recordedPath.GetTotalSpeeds();


            GLPathButtons.Visible = false;
            var vpalt = new ValuesPacket("", "", "", "", ProjectUtility.GetBlueGraphColor(), altitudes.ToList(), null, null, Map.ActualMap.MaxAltitude, altitudes.Min());
            var vpslope = new ValuesPacket("", "", "", "", ProjectUtility.GetGreenGraphColor(), pendenzeSelectedFlypoints, null, null, 100, 0);
            var vpspeed = new ValuesPacket("", "", "", "", ProjectUtility.GetRedGraphColor(), speedsSelectedFlypoints, null, null, speedsSelectedFlypoints.Max(), speedsSelectedFlypoints.Min());

            lastvpSlideplayer = new ValuesPacket[] { vpalt, vpslope, vpspeed };
            glsliderplayer.SetGraph(lastvpSlideplayer);

            glmarkerpositionflymode.SetBitmatAndTexture(redPathIcon, false, null);

            multirender.RemoveBaseRender(GLSelectedPathInfo);
            multirender.RemoveBaseRender(glMenu);
        }




        /// <summary>
        /// Undoes ShowUserPath: re-adds hidden objects, removes the flags and exit button, shows
        /// the panel and menu and repaints the paths texture with the map's paths.
        /// </summary>
        void HideUserPath()
        {

            foreach (GLBase gb in objRemoved)
            {
                multirender.AddBaseRender(gb);
            }

            foreach (GLFlag fl in itineraryflags)
                fl.Remove();

            glbuttonexituserPath.RemoveFromMR();
            multirender.AddBaseRender(GLSelectedPathInfo);
            multirender.AddBaseRender(glMenu);

            ibmp.ListPaths = Map.ActualMap.GetPaths();
            GLRendering.GLComponents.Interfaces.IImage btt = ibmp.GetPathsImage(-1);
            gls.SetPathsTexture(new BitmapAndTexture(btt, MultiRender, BitmapAndTexture.BATType.SHARED));
        }


        /// <summary>
        /// Draws the chosen itinerary: hides default objects, makes the itinerary paths selectable
        /// with visible labels and adds a start flag numbered from 1 for each one. Heights
        /// alternate 1, 0, 1, 0 because poleft starts at 1.
        /// </summary>
        void ShowItinerary()
        {
            GLSelectedPathInfo.RemoveFromMR();
            itineraryflags = new List<GLFlag>();
            RemoveDefaultsObjects();


            var listitine = glItineraryViewer.GetItinerary();
            int poleft = 1;
            int itracknum = 1;
            foreach (Path path in listitine)
            {
                path.SelectionEnabled = true;
                multirender.AddBaseRender(path.GLTag);
                InitializeFlag(out GLFlag fl, batrouteflag, string.Format("{0}: {1} m ", (itracknum++), path.getFirstAltitude()), Map.ActualMap.GetScreenPointFromLngLat(path.getPathCoord()[0]), poleft++, percamplMap * 2, 0.13f);
                if (poleft == 2)
                    poleft = 0;
                itineraryflags.Add(fl);
            }


            InitializeButtonexituserPath(GraphicState.ITINERARY_MAIN);
        }


        /// <summary>
        /// Replaces any previous exit button with a new one placed over the menu's main button and
        /// removes the menu; tapping it switches to statusToComeBack.
        /// </summary>
        void InitializeButtonexituserPath(GraphicState statusToComeBack)
        {
            SizeF panbuttsize = new SizeF(multirender.WToPerc(Circularbuttonsize2), multirender.HToPerc(Circularbuttonsize2));


            this.statusToComeBackExitButton = statusToComeBack;
            if (glbuttonexituserPath != null)
                glbuttonexituserPath.RemoveFromMR();

            glbuttonexituserPath = new GL2DButton(multirender);
            float widthinperc = 0.2f;
            float heightinperc = widthinperc * multirender.WidthHeightRatio;
            float moveupwithedges = 0.02f;
            glbuttonexituserPath.Initialize((int)multirender.WFromPerc(widthinperc), (int)multirender.HFromPerc(heightinperc), 0f);
            glbuttonexituserPath.Destination = glMenu.MainButtonDestination;
            glbuttonexituserPath.SetBitmatAndTexture(batexit, true, null);
            glbuttonexituserPath.TouchClick += GlbuttonexituserPath_TouchClick;
            multirender.AddBaseRender(glbuttonexituserPath);


            glMenu.RemoveFromMR();
        }


        private void GlbuttonexituserPath_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            UpdateGraphics(this.statusToComeBackExitButton);
        }

        /// <summary>
        /// Takes cubes, Raccordo items, path lines and labels out of the scene and disables
        /// selection for everything in the current selectable list.
        /// </summary>
        void RemoveDefaultsObjects()
        {
            objRemoved.Clear();

            foreach (GLBase gb in multirender.ListGLBases)
                if (gb.Type_generic == (int)TypeGLBase.Cube || gb.Type_generic == (int)TypeGLBase.Racc || gb.Type_generic == (int)TypeGLBase.Path || gb.Type_generic == (int)TypeGLBase.PathsTag)
                {
                    objRemoved.Add(gb);
                }
            foreach (GLBase gb in objRemoved)
                gb.RemoveFromMR();

            foreach (InTheMap p in listSelectable)
                p.SelectionEnabled = false;
        }

        /// <summary>
        /// Re-enables selection and re-adds the objects RemoveDefaultsObjects took out.
        /// </summary>
        void RestoreDefaultsObjects()
        {
            foreach (InTheMap p in listSelectable)
                p.SelectionEnabled = true;
            foreach (GLBase gb in objRemoved)
            {
                multirender.AddBaseRender(gb);
            }
        }

        /// <summary>
        /// Builds the 3D line for a path from its normalized points with terrain heights and
        /// returns those points. The line shares the surface's transform, raised by 0.02 so it is
        /// drawn above the terrain; cable lines get black as their overwrite color.
        /// </summary>
        IVector3[] AddGLPathToRender(Path path, out GLPath glpath)
        {
            PointF[] values = path.GetScreenPath();
            IVector3[] valuesConverted = new IVector3[values.Length];
            int i = 0;

            foreach (PointF p in values)
                valuesConverted[i++] = OTK.CreateVector3(p.X, p.Y, _map.GetScreenElevation(p.X, p.Y));


            glpath = new GLPath(valuesConverted, path.GetColorPath(), ColorFactory.FromRGBA(255, 255, 255, 255), multirender);
            glpath.Initialize(gls.Width, gls.Height, gls.Z);


            if (path.GetTipoPercorso() == Percorso.FUNIVIA || path.GetTipoPercorso() == Percorso.SEGGIOVIA || path.GetTipoPercorso() == Percorso.SKYLIFT)

                glpath.ColorToOverWrite = OTK.CreateVector4(0, 0, 0, 1);

            glpath.Destination = gls.DestinationMap;
            glpath.Scale = gls.Scale;
            glpath.Translation = OTK.CreateVector3(gls.Translation.X, gls.Translation.Y, gls.Translation.Z + 0.02f);
            glpath.Rotation = gls.Rotation;
            glpath.DepthTestEnable = true;
            glpath.LineWidth = 4.0f;
            multirender.AddBaseRender(glpath);

            path.GLPath = glpath;
            return valuesConverted;
        }

        private async void MenuPOI_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            _MapView.LaunchPlaceSelector();
        }

        /// <summary>
        /// Rotates the compass and keeps the angle so later selections can reapply it.
        /// </summary>
        public void RuotaZ(float angle)
        {
            lastangle = angle;
            if (Compass != null)
                Compass.RotatePoints(angle);
        }

        public void Placeselector_ShowOnMapsRequest(object sender, EventArgs e)
        {
            UpdateGraphics(GraphicState.POI_VIEW);
        }

        private async void Menucreateitinerary_Clicked(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (!CanClickOnMenu)
                return;
            _MapView.CreateAndLaunchSelectItinerary();
        }

        public void SelectItinerary_ItineratyChosen(object sender, EventArgs e)
        {
            UpdateGraphics(GraphicState.ITINERARY_MAIN);
        }

        
        
        /// <summary>
        /// Shows an itinerary in the panel and keeps it so ReinitializeComponents can show it
        /// again; a null list is ignored.
        /// </summary>
        public void SetItineraryinPanel(List<Path> listitinerary)
        {

            if(listitinerary == null)
                return;


            this.Lastlistitinerary = listitinerary;

            glItineraryViewer.SetItinerary(listitinerary);
            UpdateGraphics(GraphicState.ITINERARY_MAIN); 
        }


        /// <summary>
        /// Opens the review of a saved run, only when its file exists.
        /// </summary>
        public void RecordPathList_Selected(int runid, string strpath)
        {

            RecordedPathList recpath = new RecordedPathList(Map.ActualMap, runid);
            if (File.Exists(strpath))
            {
                recpath.LoadFromFile(strpath);

                ReviewFromRecordedPath(recpath);
                UpdateGraphics(GraphicState.REVIEW_MAIN);


            }

        }

        /// <summary>
        /// Fills the graph with altitude, speed and slope for a recorded run, each over distance
        /// from 0 to the distance traveled, and hands the run to the review panel. The speed axis
        /// goes to 1.5 times the top speed, e.g. 40 gives 60; the altitude axis adds a quarter of
        /// the range.
        /// </summary>
        void ReviewFromRecordedPath(RecordedPathList recpath)
        {
            this.lastrecpath = recpath;
            glgraph.ClearGraph();

            var altitudes = recpath.GetTotalAltitudes().ToArray();
            var speeds = recpath.GetTotalSpeeds().ToArray();

            double[] hpendenza = ProjectUtility.GetPendenzeFromElevations(recpath.GetTotalSpeedsAndPos());
            double max = recpath.GetTotalMaxAltitude();
            double min = recpath.GetTotalMinAltitude();

            double maxb = max + (max - min) / 4;

            List<double> vhendenza = new List<double>(hpendenza);


            var altitudePacket = new ValuesPacket(Translate("Altitude",10000), "", "m", "m", ProjectUtility.GetBlueGraphColor(), new List<double>(altitudes), new List<double>(new double[] { 0, recpath.GetDistanceTraveled() }), null, maxb, recpath.GetTotalMinAltitude());
            var speedPacket = new ValuesPacket(Translate("Speed",10000), "", "km/h", "m", ProjectUtility.GetRedGraphColor(), new List<double>(speeds), new List<double>(new double[] { 0, recpath.GetDistanceTraveled() }), null, recpath.GetTotalMaxSpeed() * 3f / 2f, recpath.GetTotalMinSpeed());

            var slopePacket = new ValuesPacket(Translate("Slope",10000), "", "%", "m", ProjectUtility.GetGreenGraphColor(), vhendenza, new List<double>(new double[] { 0, recpath.GetDistanceTraveled() }), null, 100, 0);


            glgraph.AddPlot(altitudePacket);
            glgraph.AddPlot(speedPacket);
            glgraph.AddPlot(slopePacket);

            if (recpath != null)
                glreviewText.SetRecordedPath(recpath);


        }
        /// <summary>
        /// The menu works only when no panel holds the status and neither the itinerary nor a
        /// recorded run is shown on the map.
        /// </summary>
        private bool CanClickOnMenu
        {
            get
            {
                return this.ActualStatus != Status.ON_PROBLEM && this.actualgraphicState != GraphicState.ITINERARY && !(this.actualgraphicState == GraphicState.USERPATH);
            }
        }


        public override void Dispose()
        {
            _exitt = true;
            base.Dispose();
        }

        /// <summary>
        /// Turns taps back on once the spin has ended, so a tap during the spin cannot switch the
        /// mode twice.
        /// </summary>
        private void RotationAnimationViewMode_AnimationFinished(object sender, EventArgs e)
        {
            gbViewMode2.TouchClick += GbViewMode2_TouchClick;
        }

        /// <summary>
        /// Rebuilds orientation-dependent UI after a rotation: switches to NONE, recreates the
        /// panels, restores the data each saved state needs and switches back to it. The first path
        /// and the team markers are then set up again.
        /// </summary>
        public void ReinitializeComponents(Orientation orientation)
        {
            GraphicState actualstate = this.actualgraphicState;
            UpdateGraphics(GraphicState.NONE);

            InitializeButtonPath();
            InitializeMenu();
            InitializeButtonPanRotate();
            InitializeButtonViewMode();
            InitializeGraph();
            InitializeReviewText();
            InitializeItineraryViewer();
            InitializeSliderPlayer();

            ShowWeatherConditions();
            AddBackButton();

            // The exit button is built here so it returns to the itinerary list, as ShowItinerary
            // does.
            if (actualstate == GraphicState.ITINERARY)
                InitializeButtonexituserPath(GraphicState.ITINERARY_MAIN);
            if (actualstate == GraphicState.ITINERARY || actualstate == GraphicState.ITINERARY_MAIN)
                SetItineraryinPanel(this.Lastlistitinerary);
            if (actualstate == GraphicState.GRAPHPATH)
                ShowGraph(this._lastselectedPath);
            if (actualstate == GraphicState.REVIEW_MAIN || actualstate == GraphicState.USERPATH)
                ReviewFromRecordedPath(lastrecpath);
            if (actualstate == GraphicState.FLY_MODE)
            {
                glsliderplayer.SetGraph(this.lastvpSlideplayer);
                InitializeButtonexituserPath(GraphicState.NONE);
            }
            UpdateGraphics(actualstate);
            // ShowUserPath has drawn the run given to the new glreviewText above; the exit button
            // is set back to the review, as ShowFlyMode ran while the state was still NONE.
            if (actualstate == GraphicState.USERPATH)
            {
                glsliderplayer.SetGraph(this.lastvpSlideplayer);
                InitializeButtonexituserPath(GraphicState.REVIEW_MAIN);
            }
            SelectPath(Map.ActualMap.GetPaths()[0]);

            if (teamUserMarker != null)
                teamUserMarker.Markers.ToList().ForEach(m => m.RemoveFromMR());

            float usermarkersize = ScreenUtility.GetPercWFromDP(40);
            float usermarkersizeh = usermarkersize * multirender.WidthHeightRatio;
            teamUserMarker = new GLTeamUserMarker(new SizeF(usermarkersize, usermarkersizeh));
            teamUserMarker.Multirender = multirender;

            _ToDoMarkerCreation?.Invoke();


        }


        public bool Loaded { get; set; }

        /// <summary>
        /// Starts the scene: a background loop sets the light angle from the hour, LoadGLBases
        /// builds the scene, the startup warning leads into the gesture tutorial, and location
        /// tracking starts real or simulated.
        /// </summary>
        public void OnLoad()
        {
            var lightpos = OTK.CreateVector4(-5, -4, 3, 1);

            _exitt = false;

            Task.Run(async () =>
            {
                double lastang = -1;
                try
                {
                    while (true)
                    {
                        if (_exitt)
                        {
                            break;
                        }
                        // Between 6 and 17 h the angle is 40 + (hour - 5) / 14 * 110 - 90, e.g. 12
                        // h gives 7/14*110 = 55, so 40 + 55 - 90 = 5 degrees; at other hours it is
                        // -90. The light is only moved when the angle changes, checked every 6
                        // seconds.
                        int hour = DateTime.Now.Hour;
                        float cont = hour - 5;
                        float ang = 0;
                        if (hour > 5 && hour < 18)
                            ang = 40 + (cont / 14.0f) * (15 + 95);
                        else
                            ang = 0;
                        ang -= 90;
                        if (lastang != ang)
                        {
                            var Model = OTK.CreateIdentity4();
                            // The degrees are turned into radians and the light position is
                            // rotated about the x axis.
                            OTK.RotateModel(ref Model, OTK.CreateVector3((float)(Math.PI / 180f * ang), 0, 0));
                            var lighttrtrasf = OTK.Transform(lightpos, Model);
                            multirender.SetupLightPerspective(OTK.CreateVector3(lighttrtrasf));
                            lastang = ang;
                        }
                        await Task.Delay(6000);
                    }
                }
                catch (Exception)
                {
                }
            });

            listHMonitoring = new List<DateTime>();
            listVMonitoringSpeed = new List<double>();
            listVMonitoringAltitudes = new List<double>();


            LoadGLBases();

            EnterForeGroundMode();

            _MapView.InvokeOnMainThread(() =>
                {
                    if (!ProjectUtility.Debug())
                        ProjectUtility.DeviceUtility.DisplayMessageDialog(_MapView, Translate("Warning",10000),
                        Translate("Always pay your full attention: interacting with this application while you are skiing or doing any other sport is dangerous.Informations like ski tracks altitudes, ski tracks difficulty levels and other information present in this application may be not accurate!", 10000), () =>
                        {
                            if (gbGestureInstruction != null)
                            {
                                gbGestureInstruction.Alpha = 0;
                                toggleInstruction();
                            }
                        });

                });

            _MapView.AskPermissionLocation((ok) =>
            {
                locationManager.IsMocking = false;

                _MapView.InvokeOnMainThread(() =>
                {
                    // Location is simulated when permission is denied or the map has not been
                    // bought; otherwise real updates start.
                    if (!ok || !DBMapWrapper.Instance.GetMapBought(Map.ActualMap.IdMap))
                    {
                        locationManager.StartMockingLocationUpdate();
                        ProjectUtility.DeviceUtility.DisplayMessageDialog(_MapView, Translate("Info",10000), Translate("This Map is a demo version and the location information are simulated", 10000));
                    }
                    else if(ok)
                    { 
                        locationManager.IsMocking = false;
                        locationManager.StartLocationUpdate(); 
                    }
                });
            });


            this.Loaded = true;
        }
        /// <summary>
        /// Stops the cube animation and flags the memory state, under the same lock the location
        /// handler uses.
        /// </summary>
        public void EnterBackGroundMode()
        {

            lock(objSync)
            {
                if (DataInitialized)
                {
                    memorywarning = true;
                    CubeAnimation.Stop();
                    DataInitialized = false;
                }
            }

            if (GLRecordingInfo != null)
                GLRecordingInfo.Background = true;
        }

        /// <summary>
        /// Restarts the looping cube animation if it was stopped, and lets the recording sheet know
        /// the app is back.
        /// </summary>
        public void EnterForeGroundMode()
        {
            memorywarning = false;

            if (!DataInitialized)
            {
                if (CubeAnimation != null)
                {
                    DataInitialized = true;

                    CubeAnimation.Loop = true;
                    CubeAnimation.Start(true);
                }
            }

            if (GLRecordingInfo != null)
                GLRecordingInfo.Background = false;
        }

        /// <summary>
        /// Stretches only the surface's z scale, for DebugZExaggeration.
        /// </summary>
        private void ScaleModel(float scale)
        {
            gls.Scale = gls.Scale.Mult(OTK.CreateVector3(1, 1, scale));
        }

        /// <summary>
        /// Changes the camera height: it projects the screen center at both heights and shifts the
        /// camera's z by the difference. The zoom ratio (eye distance over EyeZ) is worked out
        /// again once the new matrices exist.
        /// </summary>
        public void SetZcamera(float fromz, float toz)
        {

            IVector3 veceye1 = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls, fromz, true);
            IVector3 veceye1scaled = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls, toz, true);
            IVector4 veceye11 = OTK.CreateVector4(veceye1, 1.0f);
            IVector4 veceye11scaled = OTK.CreateVector4(veceye1scaled, 1.0f);
            if (veceye1 != null && veceye1scaled != null)
            {
                float zstep = -veceye11scaled.Z + veceye11.Z;
                multirender._CameraView.TranslationView = multirender._CameraView.TranslationView.Sum(ProjectUtility.OTK.CreateVector3(0.0f, 0.0f, zstep));
            }



            AfterMVPElaboration.Enqueue(new Action(() =>
            {
                double distance = Math.Sqrt(multirender._CameraView.EyeTranslated.X * multirender._CameraView.EyeTranslated.X + multirender._CameraView.EyeTranslated.Y * multirender._CameraView.EyeTranslated.Y + multirender._CameraView.EyeTranslated.Z * multirender._CameraView.EyeTranslated.Z);
                float ratiofieldofview = (float)(distance / multirender._CameraView.EyeZ);
                Console.WriteLine(string.Format("Ratiofieldofview: {0}", ratiofieldofview));
                _ratiofieldofview = ratiofieldofview;
            }));
        }

        /// <summary>
        /// Zooms by moving the camera instead of scaling the model. The screen center is projected
        /// at EyeZ and at EyeZ / scale, both points go through the model and view matrices, and the
        /// camera is shifted by their difference, so a scale of 2 halves the distance.
        /// </summary>
        public async void ZoomWithTranslation(float scale)
        {

            if (DebugZExaggeration)
            {
                ScaleModel(scale);
                return;
            }
            IVector3 veceye = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls, multirender._CameraView.EyeZ, true);
            IVector3 veceyescaled = multirender.Get3DpositionFromScreenCoordinates(new PointF(0, 0), gls, multirender._CameraView.EyeZ / scale, true);
            IVector4 veceye1 = OTK.CreateVector4(veceye, 1.0f);
            IVector4 veceyescaled1 = OTK.CreateVector4(veceyescaled, 1.0f);

            veceye1 = OTK.Transform(veceye1, gls.ModelM);
            veceyescaled1 = OTK.Transform(veceyescaled1, gls.ModelM);
            veceye1 = OTK.Transform(veceye1, multirender._CameraView.View_RotoTranslation);
            veceyescaled1 = OTK.Transform(veceyescaled1, multirender._CameraView.View_RotoTranslation);

            if (veceye != null && veceyescaled != null)
            {
                float xstep = -veceyescaled1.X + veceye1.X;
                float ystep = veceyescaled1.Y - veceye1.Y;
                float zstep = -veceyescaled1.Z + veceye1.Z;
                multirender._CameraView.TranslationView = multirender._CameraView.TranslationView.Sum(ProjectUtility.OTK.CreateVector3(xstep, ystep, zstep));
            }

            AfterMVPElaboration.Enqueue(new Action(() =>
            {
                double distance = Math.Sqrt(multirender._CameraView.EyeTranslated.X * multirender._CameraView.EyeTranslated.X + multirender._CameraView.EyeTranslated.Y * multirender._CameraView.EyeTranslated.Y + multirender._CameraView.EyeTranslated.Z * multirender._CameraView.EyeTranslated.Z);
                float ratiofieldofview = (float)(distance / multirender._CameraView.EyeZ);
                Console.WriteLine(string.Format("eye translated: x: {0} y: {1} z:{2}, actual distance from center: {3}", multirender._CameraView.EyeTranslated.X, multirender._CameraView.EyeTranslated.Y, multirender._CameraView.EyeTranslated.Z, distance));
                _ratiofieldofview = ratiofieldofview;
                // The ratio is capped at 4 so labels do not grow without limit when far away.
                if (_ratiofieldofview > 4.0f)
                    _ratiofieldofview = 4.0f;


                // Path labels show only when close in (ratio 0.66 or less) and the Tags switch is
                // on.
                bool visible = _ratiofieldofview > 0.66f;
                foreach (Path path in pathsAdded)
                {
                    path.GLTag.Visible = !visible && tagsvisible;
                }
            }));
        }

        /// <summary>
        /// Zooms by scaling the model instead of moving the camera: the ratio is the square of the
        /// current field of view over the initial one, e.g. 30 over 60 gives 0.25, so the surface
        /// becomes 4 times its saved scale.
        /// </summary>
        public void ZoomWithScale(float scale, float initialfieldofview)
        {

            this._ratiofieldofview = multirender._CameraView.FieldOfView / initialfieldofview;

            this._ratiofieldofview *= this._ratiofieldofview;

            this.gls.Scale = this.initialglsScale.Div(_ratiofieldofview);


            // The camera's translation scale follows the surface scale, with y negated back so
            // pans keep their direction.
            multirender._CameraView.TranslationScaling = ProjectUtility.OTK.CreateVector3(gls.Scale.X, -gls.Scale.Y, 1f);
            this.glconi.Scale = this.gls.Scale;

            foreach (GLPath path in this._listGLPaths)
                path.Scale = this.gls.Scale;

            // Zoomed far out (ratio above 0.66) the path labels hide and the maximum-altitude flag
            // shows; closer in it is the other way round.
            bool visible = this._ratiofieldofview > 0.66f;
            foreach (Path path in pathsAdded)
                path.GLTag.Visible = !visible;
            this.glflag.Visible = visible;
        }

        /// <summary>
        /// Switches view mode with a button spin; taps are disconnected until the spin ends so they
        /// cannot start another switch.
        /// </summary>
        private void GbViewMode2_TouchClick(object sender, GLRendering.GLComponents.TouchEventArgs e)
        {
            if (ActualStatus == Status.ON_PROBLEM)
                return;

            gbViewMode2.TouchClick -= GbViewMode2_TouchClick;
            RotationAnimationViewMode.Start(true);

            ToggleScenario();
        }

        /// <summary>
        /// Adjusts the model matrix of tags, Raccordo icons, cubes, flags and the location marker
        /// before they are drawn. Tags are pulled toward the camera, everything is scaled with the
        /// surface, turned against the map rotation (or by the heading for the location marker),
        /// and tags and markers are scaled by the zoom ratio.
        /// </summary>
        public void ModifyingModel(IGLBase gb, IMatrix4 Model)
        {
            bool readytoapply = gb.Type_generic == (int)TypeGLBase.PathsTag;
            bool readytoapplyraccordi = gb.Type_generic == (int)TypeGLBase.Racc;
            bool animazionunifunivie = gb.Type_generic == (int)TypeGLBase.Cube;
            bool isLocation = (object)gb == glLocation;
            bool isflagv = gb.Type_generic == (int)TypeGLBase.FlagsVert;
            bool isflagh = gb.Type_generic == (int)TypeGLBase.FlagsHoriz;

            bool scala = false;

          

            // Decides whether this tag belongs to the selected path, Raccordo or place.
            if (readytoapply)
            {
                if(_selectedPath != null)
                    if (_selectedPath.GLTag == gb)
                        scala = true;
                if (_selectedRacc != null)
                    if (_selectedRacc.GLTag == gb)
                        scala = true;

                if (_selectedPoi != null)
                    if (_selectedPoi.GLTag == gb)
                        scala = true;
            }




            if (readytoapply || readytoapplyraccordi || animazionunifunivie || isLocation || isflagv || isflagh)
            {
                // Tags move a tenth of the way toward the camera, or a third when selected, so
                // terrain in front of them is less likely to hide them.
                float addvalue = 10;
                if (scala)
                {
                    addvalue = 3;
                }



                if (readytoapply)
                {
                    IVector3 camera = OTK.CreateVector3(OTK.Transform(OTK.CreateVector4(gb.MediumPoint, 1.0f), gb.ModelM));
                    OTK.TranslateModel(ref Model, OTK.CreateVector3(multirender._CameraView.EyeTranslated).Sub(camera).Div(addvalue));
                }

                // Scales around the surface's middle point so objects stay on the terrain as its
                // scale changes.
                OTK.TranslateModel(ref Model, gls.MediumPoint);
                OTK.ScaleModel(ref Model, gls.Scale);
                OTK.TranslateModel(ref Model, gls.MediumPoint.Reverse());

                OTK.TranslateModel(ref Model, gb.MediumPoint);

                // Cubes keep their y axis; the flip is applied to everything else.
                if (!animazionunifunivie)
                    OTK.ScaleModel(ref Model, OTK.CreateVector3(1, -1, 1));

                if (isLocation)
                    OTK.RotateModel(ref Model, OTK.CreateVector3(0.0f, 0.0f, (float)-heading));
                else
                    OTK.RotateModel(ref Model, OTK.CreateVector3(0.0f, 0.0f, -multirender.AngleZ));

                // The flag sheet is shifted half its width so it hangs beside the pole; both parts
                // are then rotated 90 degrees about x to stand upright.
                if (isflagh)
                    OTK.TranslateModel(ref Model, OTK.CreateVector3(gb.Destination.Width / 2.0f, 0, 0));

                if (isflagv | isflagh)
                    OTK.RotateModel(ref Model, OTK.CreateVector3(90, 0, 0));

                // Tags are tilted against the camera's pitch so they face the viewer; selected
                // tags are drawn twice as large.
                if (readytoapply)
                    OTK.RotateModel(ref Model, OTK.CreateVector3(-multirender._CameraView.RotationView.X, 0.0f, 0.0f));

                if (readytoapply && scala)
                    OTK.ScaleModel(ref Model, OTK.CreateVector3(2, 2, 1));

                // Scaling by the zoom ratio keeps tags, Raccordo icons and the location marker
                // roughly the same size on screen while zooming.
                if (readytoapply || readytoapplyraccordi || isLocation)
                    OTK.ScaleModel(ref Model, OTK.CreateVector3(_ratiofieldofview, _ratiofieldofview, 1));

                OTK.TranslateModel(ref Model, gb.MediumPoint.Reverse());



                // A cube still waiting for its animation gets it now that its model matrix is
                // known, and leaves the waiting list.
                for (int i = 0; i < listcubeaniToadd.Count; i++)
                {
                    if ((object)listcubeaniToadd[i].gb == gb)
                    {
                        AddCubeAnimation(Model, listcubeaniToadd[i]);
                        listcubeaniToadd.RemoveAt(i);
                        break;
                    }
                }


            }
        }

        /// <summary>
        /// Builds a cube's move animation by transforming its start and end points with its model
        /// matrix and animating the translation from zero to their difference; culling is turned
        /// off for the cube.
        /// </summary>
        void AddCubeAnimation(IMatrix4 Model, GLCubeCustomAnim cca)
        {
            IVector4 p1 = OTK.CreateVector4(cca.initialpoint.X, cca.initialpoint.Y, cca.initialpoint.Z, 1.0f);
            p1 = OTK.Transform(p1, Model);

            IVector4 p2 = OTK.CreateVector4(cca.finalpoint.X, cca.finalpoint.Y, cca.finalpoint.Z, 1.0f);
            p2 = OTK.Transform(p2, Model);

            IVector4 pdiff = p2.Sub(p1);

            CubeAnimation.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim() { gb = cca.gb, FinalTranslation = OTK.CreateVector3(pdiff.X, pdiff.Y, pdiff.Z), InitialTranslation = OTK.CreateVector3(0, 0, 0) });

            cca.gb.EnableCulling = false;
        }

        /// <summary>
        /// Terrain height under a point, or 0 before the surface exists.
        /// </summary>
        public float GetMinimum(PointF point)
        {
            if (gls != null)
            {
                float xonpath, yonpath, zpath;
                return gls.GetElevFromPoint(point.X, point.Y, out xonpath, out yonpath, out zpath, true);
            }
            else
                return 0;
        }
        /// <summary>
        /// Fixed value: 100 in debug builds, otherwise 6.
        /// </summary>
        public float GetMaximum(PointF point)
        {
            if (ProjectUtility.Debug())
                return 100;
            else
                return 6;
        }


        
       /// <summary>
       /// Back handling: with a view open it closes to NONE and returns false; otherwise it asks to
       /// exit and, on yes, disconnects from the team service and returns true.
       /// </summary>
       public async Task<bool> BackPressed()
        {
            if (this.actualgraphicState != GraphicState.NONE)
            {
                UpdateGraphics(GraphicState.NONE);
                return await Task.FromResult(false);
            }

            var dresult = await ProjectUtility.DeviceUtility.DisplayYESNODialog(this._MapView, Translate("Exit",10000), Translate("Do you want to exit from the map?", 10000), Translate("Yes",10000), Translate("No",10000)); 
            if(dresult == Intefaces.AlertDialogResult.YES)
            {

                TeamLocationServiceClient.Disconnect();

                return true;

            }
            return false;
        }
    }
}
