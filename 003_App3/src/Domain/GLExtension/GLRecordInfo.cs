/*
 * Shows a recording panel while a route is being recorded: a blinking record icon with the elapsed
 * time, two stacked info lines and a stop button. Clicks on the panel's own stop button and on an
 * external recording button go through one debounced handler. That handler either starts
 * monitoring once location permission is granted, or stops the route monitor and detaches the
 * panel from its container. While monitoring is STARTED, a background loop refreshes the elapsed
 * time every second on the main thread and replays the last route event. Each route event fills
 * the info lines and starts a scroll animation. Initialize must run before InitialDestination is
 * set, because the layout uses the children built there.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using App3.Domain.Intefaces;
using GLRendering.GLComponents;
using static App3.Domain.ProjectUtility;
using App3.Domain.Views.interfaces;
using GLRendering.GLComponents.Interfaces;
using GLComponents.Models;
using App3.Domain.sqlite;

namespace App3.Domain.GLExtension
{
    class GLRecordingInfo : GL2DButton
    {
        /// <summary>
        /// Created in Initialize and sized in the Destination setter; it uses the same click
        /// handler as the external button.
        /// </summary>
        GL2DButton stopButton;
        GLText2DWithImage iconAndTime;
        GLText2DWithImage iconAndInfo;
        GLText2DWithImage iconAndInfo2;
        /// <summary>
        /// A button owned outside this panel; this class switches its icon between start and stop
        /// and adds it to the blinking set.
        /// </summary>
        readonly GL2DButton ExternalButtonStartStop;


        /// <summary>
        /// Set when monitoring starts and overwritten by the StartTime of each route event; the
        /// elapsed-time label is measured from it.
        /// </summary>
        DateTime StartTime;

        Task taskupdate;

        readonly IMapView Context;
        readonly IRouteMonitoring RouteMonitoring;
        BitmapAndTexture batStartRec;
        BitmapAndTexture batStopRec;
        BitmapAndTexture baticonAltitude;
        BitmapAndTexture baticonSpeed;
        BitmapAndTexture baticonSlope;
        BitmapAndTexture batIconPathBlue;
        BitmapAndTexture batIconPathRed;
        BitmapAndTexture batIconPathBlack;

        BitmapAndTexture baticonCW;

        /// <summary>
        /// Blinks the time icon, the external button and the stop button together.
        /// </summary>
        readonly GLBlinkingAnimation blinkanim;

        readonly ILocationManager locationManager;
        readonly GL2DButton container;


        /// <summary>
        /// While true, the update loop skips its work and route events only update StartTime.
        /// </summary>
        bool _background = false;

        private RectangleF _InitialDestination;
        float dist;
        /// <summary>
        /// Width/height ratio from the last full layout, used to skip relayouts when neither the
        /// size nor the ratio has changed.
        /// </summary>
        float lastwhratio;

        /// <summary>
        /// Set by Dispose to end RunningTask; it is cleared before each new loop starts.
        /// </summary>
        bool AbortTask = false;

        /// <summary>
        /// The running scroll animation; route events that arrive before it completes, including
        /// its closing 3-second pause, are dropped.
        /// </summary>
        Task TaskAnimation;

        /// <summary>
        /// The label that gets the previous category (top) and the one that gets the new category
        /// (bottom) on the next rotation.
        /// </summary>
        GLText2DWithImage top;
        GLText2DWithImage bottom;
        /// <summary>
        /// Index 0..3 of the info category; it starts at -1 so the first route event selects
        /// category 0.
        /// </summary>
        int countid = -1;


        public event EventHandler RecordingStateChanged;

        /// <summary>
        /// Only stores dependencies; textures, children and event wiring come in Initialize.
        /// </summary>
        public GLRecordingInfo(IMapView Context, ILocationManager locationManager, IRouteMonitoring routeMonitoring, GL2DButton recordingButton,GL2DButton container, IMultiRender multirender) : base(multirender)
        {
            this.container = container;
            this.locationManager = locationManager;
            blinkanim = new GLBlinkingAnimation(8, 0.01f);
            ExternalButtonStartStop = recordingButton;
            RouteMonitoring = routeMonitoring;
            this.Context = Context;
        }


        /// <summary>
        /// If the monitor is already STARTED when this runs, the panel resumes: stop icon,
        /// blinking, update loop and attachment to the container.
        /// </summary>
        public override void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);

            baticonAltitude = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("altitudeicon.png"), multirender);
            baticonSpeed = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("speedicon.png"), multirender);
            baticonSlope = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("slopeicon.png"), multirender);
            batIconPathBlue = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("blue.png"), multirender);
            batIconPathRed = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("red.png"), multirender);
            batIconPathBlack = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("black.png"), multirender);
            baticonCW = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("funivia.png"), multirender);
            batStartRec = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("record.png"), multirender);
            batStopRec = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("stop.png"), multirender);


            stopButton = new GL2DButton(Multirender);
            
                stopButton.SetBitmatAndTexture(batStopRec, true);
            stopButton.TouchClick += ButtonStartStop_TouchClick;
            AddChild(stopButton);
            
            // White monospace text on a fully transparent background.
            iconAndTime = new GLText2DWithImage(SourceWidth, SourceHeight, FontType.Monospace, GL2DButton.ColorFactory.FromColor(Color.White), GL2DButton.ColorFactory.FromArgb(0, 0, 0, 0), multirender,5, 70, null);
            
            iconAndTime.Image = new BitmapAndTexture(DeviceUtility.LoadImageFromBundle("record.png"), multirender);


            

           // Only the image part of the time label is registered, so the icon blinks while the
           // time text stays steady.
           blinkanim.AddGLBase(iconAndTime.GLimage);
            blinkanim.AddGLBase(ExternalButtonStartStop);
            blinkanim.AddGLBase(stopButton);
            
            AddChild(iconAndTime);
            iconAndInfo = new GLText2DWithImage(SourceWidth, SourceHeight, FontType.Monospace, GL2DButton.ColorFactory.FromColor(Color.White), GL2DButton.ColorFactory.FromArgb(0, 0, 0, 0), multirender,5, 70, null);


            AddChild(iconAndInfo);
            
            // The info lines stay hidden until SetTextAndImage first writes to them.
            iconAndInfo.Visible = false;
            iconAndInfo2 = new GLText2DWithImage(SourceWidth, SourceHeight, FontType.Monospace, GL2DButton.ColorFactory.FromColor(Color.White), GL2DButton.ColorFactory.FromArgb(0, 0, 0, 0), multirender,5, 70, null);

            iconAndInfo2.Visible = false;

            AddChild(iconAndInfo2);
            
            
         
            // Both buttons share this handler, so the 2-second debounce covers clicks on either
            // one.
            ExternalButtonStartStop.TouchClick += ButtonStartStop_TouchClick;
            if (RouteMonitoring.MonitoringStatus == MonitoringState.STARTED)
            {
                ExternalButtonStartStop.SetBitmatAndTexture(batStopRec, false);
                blinkanim.Start(true);
                AbortTask = false;
                taskupdate = Task.Run(() => RunningTask());
                container.AddChild(this);
            }
            
            else
                ExternalButtonStartStop.SetBitmatAndTexture(batStartRec, false);


            iconAndInfo.YminVisible = 1;
            iconAndInfo.YmaxVisible = 1;
            iconAndInfo2.YminVisible = 1;
            iconAndInfo2.YmaxVisible = 1;

            // The panel background is a 5x5 filled bitmap in a partly transparent red (alpha 191
            // of 255).
            SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), ColorFactory.FromArgb(191, 247, 30, 30)), multirender), false);
            // Removed again in Dispose.
            RouteMonitoring.NewSpeedAndPosition += RouteMonitoring_NewSpeedAndPosition;
            Background = false;
        }

        /// <summary>
        /// The update loop sees AbortTask only after its current 1-second sleep ends.
        /// </summary>
        public override void Dispose()
        {
            RouteMonitoring.NewSpeedAndPosition -= RouteMonitoring_NewSpeedAndPosition;
            AbortTask = true;
            base.Dispose();
        }

        DateTime lastTouch = DateTime.Now;

        /// <summary>
        /// A click less than 2 seconds after the last accepted one is ignored. lastTouch starts at
        /// construction time, so clicks in the first 2 seconds are ignored too. Any status other
        /// than STANDBY is treated as a stop request.
        /// </summary>
        void ButtonStartStop_TouchClick(object sender, TouchEventArgs e)
        {
            if ((DateTime.Now - lastTouch).TotalSeconds < 2)
                return;
            lastTouch = DateTime.Now;
            if (RouteMonitoring.MonitoringStatus == MonitoringState.STANDBY)
                StartMonitoring();
            else
                StopMonitoring();
        }

        public bool Active { get; set; }

        void StartMonitoring()
        {
            // Permission is asked asynchronously. Everything, the blinking too, starts only when
            // it is granted.
            Context.AskPermissionLocation((permission) =>
            {
                if (!permission)
                    return;

                Active = true;

                blinkanim.Start(true);


                if (permission)
                {
                    // In mocking mode the location manager uses its mock feed instead of real
                    // updates.
                    if (!locationManager.IsMocking)
                        locationManager.StartLocationUpdate();
                    else
                        locationManager.StartMockingLocationUpdate();
                    // The panel joins the container only here; StopMonitoring removes it.
                    container.AddChild(this);
                    RouteMonitoring.Start();
                    ExternalButtonStartStop.SetBitmatAndTexture(batStopRec, false);
                    AbortTask = false;
                    // The update loop runs until monitoring leaves STARTED or Dispose sets
                    // AbortTask. When the loop ends with the recording stopped, it restores the
                    // start icon and raises RecordingStateChanged.
                    taskupdate = Task.Run(() => RunningTask());
                    // Set after the loop starts, but the loop sleeps 1 second before its first
                    // read.
                    StartTime = DateTime.Now;
                    if (RecordingStateChanged != null)
                        RecordingStateChanged(this, new EventArgs());
                }

            });


        }


        /// <summary>
        /// The value is always stored, but blinking is only changed while Active is true: false
        /// restarts it and true stops it.
        /// </summary>
        public bool Background 
        {
            get
            {
                return _background;
            }

            set {
                
                _background = value;
                if (!Active)
                    return;
                if (!value)
                    blinkanim.Start(true);
                else
                    blinkanim.Stop();
            
            } }

        /// <summary>
        /// Icons and the RecordingStateChanged event are not handled here: the update loop sees the
        /// status leave STARTED and restores the start icon. The panel is detached at once.
        /// </summary>
        void StopMonitoring()
        {
            RouteMonitoring.Stop();
            container.RemoveChild(this);
        }
        /// <summary>
        /// Child positions are fractions of the panel. The time label is 0.4 wide and 0.95 tall,
        /// with top (1-0.95)/2 = 0.025. The first info line starts at 0.401+0.001 = 0.402. The
        /// second has the same size one full unit above it, ready to scroll in.
        /// </summary>
        public RectangleF InitialDestination
        {
            get
            {
                return _InitialDestination;
            }
            set
            {
                _InitialDestination = value;
                 float left = 0.001F;
                float height = 0.95F;
                float width = 0.4F;
                iconAndTime.InitialDestination = new RectangleF(left, (1F - height) / 2F, width, height);
                iconAndInfo.InitialDestination = new RectangleF(iconAndTime.FirstInitialDestination.Right + left, left, width, height);
                iconAndInfo2.InitialDestination = new RectangleF(iconAndInfo.FirstInitialDestination.Left, iconAndInfo.FirstInitialDestination.Top - 1, iconAndInfo.FirstInitialDestination.Width, iconAndInfo.FirstInitialDestination.Height);
                Destination = value;
            }
        }
        /// <summary>
        /// Returns early until Initialize has created the labels. A full layout is done only when
        /// the size or the width/height ratio changes.
        /// </summary>
        public override System.Drawing.RectangleF Destination
        {
            
            get =>  base.Destination;


            set
            {
                if (iconAndTime == null)
                    return;
                if (iconAndInfo == null)
                    return;
                float wh = WidthHeightRatio();

                bool samesize = Destination.Size == value.Size;
                base.Destination = value;
                if (samesize && wh == lastwhratio)
                    return;
                lastwhratio = wh;



                base.Destination = value;




                int width = (int)WFromPerc(iconAndTime.InitialDestination.Width);
                int height = (int)HFromPerc(iconAndTime.InitialDestination.Height);
                // The font size is chosen so that a sample such as "Monitoring - 00:00:00 " fits
                // the time label; all three labels then share it.
                float fontsize = UtilityDomain.GetLabelFontSize(width, height,
                      DBLanguageWrapper.Translate("Monitoring",12) + " - 00:00:00 ", 0, FontType.Monospace, height);

                iconAndTime.ForceFontSize(fontsize);
                iconAndInfo.ForceFontSize(fontsize);
                iconAndInfo2.ForceFontSize(fontsize);

                // Each relayout puts the waiting text back until the loop writes the next elapsed
                // time.
                iconAndTime.Text = DBLanguageWrapper.Translate("Waiting signal", 10000);

                top = iconAndInfo;
                bottom = iconAndInfo2;



                // The stop button takes the width left to the right of the info lines, and its
                // height follows from the ratio. Example with dist 0: the lines end at 0.802, so
                // the width is 0.198. With ratio 2 the height is 0.396. With ratio 6 it would be
                // 1.188, so the height is clamped to 1 and the width becomes 1/6.
                float widthabovestopbutton = 1 - iconAndInfo2.FirstInitialDestination.Right - 2 * dist;
                float heightabovestopbutton = widthabovestopbutton * WidthHeightRatio();

                if(heightabovestopbutton>1)
                {
                    heightabovestopbutton = 1 - 2 * dist;
                    widthabovestopbutton = heightabovestopbutton / WidthHeightRatio();
                }

                stopButton.Initialize((int)WFromPerc(widthabovestopbutton), (int)HFromPerc(heightabovestopbutton), 0);
                // The button is centred vertically.
                stopButton.Destination = new RectangleF(iconAndInfo2.FirstInitialDestination.Right + dist, (1 - heightabovestopbutton) / 2, widthabovestopbutton, heightabovestopbutton);
            }
        }

        /// <summary>
        /// The Y visibility bounds of the panel and its children are reset to 1 and 0 before the
        /// vertex buffer is rebuilt.
        /// </summary>
        protected override void SetVertexBuffer()
        {
            SetYMaxAlsoChilds(1);
            SetYMinAlsoChilds(0);
            base.SetVertexBuffer();
        }


        /// <summary>
        /// Write-only; while the update loop runs it overwrites this value every second.
        /// </summary>
        public string TextTime
        {
            set
            {
                iconAndTime.Text = value;          
            }
        }
        /// <summary>
        /// Runs on a pool thread. The status is checked again inside the lock and in the
        /// main-thread callback, because monitoring can stop between the checks.
        /// </summary>
        void RunningTask()
        {



            while (RouteMonitoring.MonitoringStatus == MonitoringState.STARTED && !AbortTask)
            {
                Thread.Sleep(1000);
                if (Background)
                    continue;

                    lock (this)
                    {
                        if (RouteMonitoring.MonitoringStatus == MonitoringState.STARTED)
                            Context.InvokeOnMainThread(() =>
                            {
                                // new DateTime() plus the elapsed span formats the duration as a
                                // time of day: 3725 seconds gives "01:02:05". The display wraps to
                                // 00 after 24 hours.
                                if (RouteMonitoring.MonitoringStatus == MonitoringState.STARTED && !AbortTask)

                                    iconAndTime.Text = DBLanguageWrapper.Translate("Monitoring",12) + " - " + (new DateTime() + (DateTime.Now - StartTime)).ToString("HH:mm:ss ");
                            });
                    }

                    // From 3 seconds after the start, the last route event is replayed each
                    // second, so the info lines keep rotating without new events.
                    if((DateTime.Now - StartTime).TotalSeconds > 3 && teold!=null)
                        RouteMonitoring_NewSpeedAndPosition(this, teold);
                }

            

            blinkanim.Stop();
            // Disposed while the recording goes on: the shared button and the state stay as they are.
            if (RouteMonitoring.MonitoringStatus == MonitoringState.STARTED)
                return;
            ExternalButtonStartStop.SetBitmatAndTexture(batStartRec, false);
            if (RecordingStateChanged != null)
                RecordingStateChanged(this, new EventArgs());
            Active = false;
        }

        /// <summary>
        /// The last route event whose rotation was started; the next rotation shows it in the top
        /// line.
        /// </summary>
        NewSpeedAndPositionEventArgs teold = null;
        /// <summary>
        /// StartTime is taken from every event, even in background, so the elapsed time follows the
        /// monitor's own start time.
        /// </summary>
        private void RouteMonitoring_NewSpeedAndPosition(object sender, NewSpeedAndPositionEventArgs te)
        {
            StartTime = te.StartTime;

            if (Background)
                return;


            Context.InvokeOnMainThread(() =>

            {
                if (TaskAnimation == null || TaskAnimation.IsCompleted)
                {
                    // countid cycles 0..3. The bottom line gets the new category from te, and the
                    // top line gets the one before it from teold. Example: countid goes from 1 to
                    // 2, so the bottom shows Distance and the top shows Max Speed. For the first
                    // event, countid 0 and countid2 3 show Max Altitude and Actual Path, both from
                    // te.
                    countid++;
                    if (countid > 3)
                        countid = 0;

                    SetTextAndImage(bottom, te, ref countid);
                    int countid2 = countid;
                    countid2--;
                    if (countid2 < 0)
                        countid2 = 3;
                    SetTextAndImage(top, teold == null ? te : teold, ref countid2);


                    SetYMaxAlsoChilds(1);
                    SetYMinAlsoChilds(0);
                    TaskAnimation = SetNewInfo();
                    // teold changes only when a rotation actually starts.
                    teold = te;
                }
            });

        }

        /// <summary>
        /// Both info lines move by 1/100 per step for 100 steps, 10 ms apart, so each shifts one
        /// full unit in about a second. top and bottom are then reassigned by comparing Top values.
        /// </summary>
        Task SetNewInfo()
        {
            return   Task.Run(() =>
            {
                float intervalnumber = 100;
                float interval = 1F / intervalnumber;
                iconAndInfo.YmaxVisible = 1;
                iconAndInfo2.YmaxVisible = 1;
                float counterdebug = 0;
                for (int i = 0; i < intervalnumber; i++)
                {
                    counterdebug += interval;
                    iconAndInfo.Destination = new RectangleF(iconAndInfo.Destination.Left, iconAndInfo.Destination.Top + interval, iconAndInfo.Destination.Width, iconAndInfo.Destination.Height);
                    iconAndInfo2.Destination = new RectangleF(iconAndInfo2.Destination.Left, iconAndInfo2.Destination.Top + interval, iconAndInfo2.Destination.Width, iconAndInfo2.Destination.Height);
                    SetYMaxAlsoChilds(1);
                    SetYMinAlsoChilds(0);
                    Thread.Sleep(10);
                }

                if (iconAndInfo.Destination.Top > iconAndInfo2.Destination.Top)
                {
                    top = iconAndInfo;
                    bottom = iconAndInfo2;
                }
                else
                {
                    top = iconAndInfo2;
                    bottom = iconAndInfo;
                }

                // Keeps the task incomplete so that route events are ignored for 3 more seconds.
                Thread.Sleep(3000);
            });
        }

        public override IVector3 Translation
        {

            get
            {
                return base.Translation;
            }

            set
            {
                base.Translation = value;
            }
           
        }

        /// <summary>
        /// countid selects the category; any value outside 0..3 leaves the text unchanged but still
        /// makes the label visible. Values are rounded with Math.Round's default to-even rule, so
        /// 2.5 shows as 2.
        /// </summary>
        void SetTextAndImage(GLText2DWithImage textimage, NewSpeedAndPositionEventArgs te,ref int countid)
        {
            if (!textimage.Visible)
                textimage.Visible = true;
            switch (countid)
            {
                case 0:
                    textimage.Text = String.Format("{0}: {1} m", DBLanguageWrapper.Translate("Max Altitude", 10000), Math.Round(te.MaxAltitude));
                    textimage.Image = baticonAltitude;
                    break;
                case 1:
                    textimage.Text = String.Format("{0}: {1} km/h", DBLanguageWrapper.Translate("Max Speed", 10000), Math.Round(te.MaxSpeed));
                    textimage.Image = baticonSpeed;
                    break;
                case 2:
                    textimage.Text = String.Format("{0}: {1} m", DBLanguageWrapper.Translate("Distance", 10000), Math.Round(te.DistanceTraveled));
                    textimage.Image = baticonSlope;
                    break;
                case 3:
                    textimage.Text = String.Format("{0}: {1}", DBLanguageWrapper.Translate("Actual Path", 10000), te.ActualPath);
                    textimage.Image = batIconPathBlue;
                    break;
            }
        }
    }

    /// <summary>
    /// Adds nothing to GL2DButton beyond passing multirender to its constructor.
    /// </summary>
    public class GLRecordPerformace : GL2DButton
    {
        public GLRecordPerformace(IMultiRender multirender) : base(multirender)
        {
        }
    }

    /// <summary>
    /// Carries a performance id string; it does not derive from EventArgs.
    /// </summary>
    public class ShareInfoEventArgs
    {
        public string Performanceid { get; set; }

        public ShareInfoEventArgs(string performanceid)
        {
            Performanceid = performanceid;
        }
    }
}
