using System;
using System.Drawing;
using System.Threading.Tasks;
using App3.Domain.Views.interfaces;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;
using static GLRendering.GLComponents.PositionAfterDraw;
using App3.Domain.Intefaces;

namespace App3.Domain.GLExtension{
	//-------------------------------------------------------------------------------
	public class GLMonitorText : GLBasePlanar
	{
		GLText2DWithImage[] gltexts;
		GLText2D gltextTitle;
		GL2DButton StartButton;
		GL2DButton ExitButton;
		public GL2DButton PhotoButton;
        public GL2DButton ReviewButton;
        IRouteMonitoring _routeMonitoring;
       

        MonitoringState monitoringState;
		DateTime StartTime;
		Task taskupdate;
        float htext = 0.2f;
        float hinter = 0.03f;
        float hmonitor = 0.25f;
        float topoffset ;
        float leftoffset ;
        float xleft ;
        float wperc;
        float hperc;
        float wtit ;
        float htit;
        float factorM;
        float buttonh;
        float buttonw;
        float dist;
        float disth;
        BitmapAndTexture BatstartButton, BatstopButton, BatExitButton;
        BitmapAndTexture speedIcon, slopeIcon, altitudeIcon, timeIcon, distanceIcon;
		IMapView Context;
		public event EventHandler ButtonPressed;
		public event EventHandler ExitPressed;
        public event EventHandler ReviewPressed;
        bool _stopTask = true;
		public GLMonitorText(IMapView Context, int SourceWidth, int SourceHeight, float Z,BitmapAndTexture BatstartButton,
        BitmapAndTexture BatstopButton,
        BitmapAndTexture BatExitButton,
         BitmapAndTexture Batphotobutton,
         BitmapAndTexture Breviewbutton,
         TouchEventHandler PhotoButton_TouchUp,
           BitmapAndTexture speedIcon,
          BitmapAndTexture slopeIcon,
          BitmapAndTexture altitudeIcon,
          BitmapAndTexture timeIcon,BitmapAndTexture distanceIcon, IMultiRender multirender) :base(GLShadersType.OnlyTexture,multirender)
		{
			this.Context = Context;
			this.distanceIcon = distanceIcon;
			this.slopeIcon = slopeIcon;
			this.speedIcon = speedIcon;
			this.altitudeIcon = altitudeIcon;
			this.timeIcon = timeIcon;
			// The monitoring service is resolved here because every status read (UpdateStatus, the
			// button visibility and the start/stop bitmap) goes through it, starting with the
			// UpdateStatus call at the end of this constructor.
			_routeMonitoring = Mvx.IoCProvider.Resolve<IRouteMonitoring>();
			this.multirender = multirender;

			// Initialize runs before the layout maths below, because buttonw converts a height
			// fraction into a width fraction using Width and Height.
			Initialize(SourceWidth, SourceHeight, Z);


			this.BatstartButton = BatstartButton;
			this.BatstopButton = BatstopButton;
			this.BatExitButton = BatExitButton;

			htext = 0.2f;
			hinter = 0.03f;
			hmonitor = 0.25f;

			// Vertical start of the label grid as a fraction of panel height: 1 - (0.2 + 0.03) * 3
			// - 0.25 = 0.06.
			topoffset = 1.0f-(htext + hinter) * 3 - hmonitor;
			leftoffset = 0.03f;
			xleft = leftoffset;
			int totalrect = 8;
			// A wide panel (ratio > 1) splits the height into 6 slots instead of 8, so each label
			// gets more room: hperc is 1/6 ≈ 0.167 instead of 0.125.
			if(multirender.WidthHeightRatio > 1)totalrect=6;
			gltexts = new GLText2DWithImage[6];

			// Each of the two label columns takes half the width minus a margin on both sides: 0.5
			// - 0.06 = 0.44.
			wperc = 0.5f - 2f * leftoffset;
			hperc =1.0f / totalrect;
			wtit = wperc * 1.2f;
			htit = hperc * 1.2f;


			factorM = 1.2f;
			if(multirender.WidthHeightRatio > 1)
			  factorM = 1.5f;

			// Button height in panel fractions; for example, portrait gives 0.15 * 1.2 = 0.18 and
			// landscape gives 0.2 * 1.5 = 0.3.
			buttonh = htit * factorM;
			// Multiplying by Height / Width gives a width fraction that covers the same number of
			// pixels as buttonh, so the buttons stay square on screen.
			buttonw = buttonh / Width * Height;

			// dist is the horizontal gap between buttons, and disth is the top margin shared by
			// the title and the button row.
			dist = buttonw / 5f;
			disth = buttonw / 7f;

			gltextTitle = new GLText2D((int)WFromPerc(wtit), (int)HFromPerc(htit), FontType.Normal, ColorFactory.FromColor(Color.White), ColorFactory.FromArgb(0, 0, 0, 0), Multirender);
			gltextTitle.InitialDestination = new RectangleF(new PointF(0.01f, 1.0f - htit - disth), new SizeF(wtit, htit));
			AddChild(gltextTitle);


			StartButton = new GL2DButton(multirender);
			StartButton.Initialize(BatstartButton.UIBmp.Size.Width, BatstartButton.UIBmp.Size.Height, 0);
			StartButton.TouchUp += StartButton_TouchUp;
			// The buttons are laid out from the right edge at steps of buttonw + dist: Exit is in
			// slot 1, Start in slot 2, Photo in slot 3 and Review in slot 4.
			StartButton.Destination = new RectangleF(1f-2*(buttonw+dist),1f - (buttonh + disth), buttonw, buttonh);
			StartButton.SetBitmatAndTexture(BatstartButton, true);
			AddChild(StartButton);

			ExitButton = new GL2DButton(multirender);
			ExitButton.Initialize(BatExitButton.UIBmp.Size.Width, BatExitButton.UIBmp.Size.Height, 0);
			ExitButton.Destination = new RectangleF(1f -  (buttonw + dist), 1.0f - (buttonh + disth), buttonw, buttonh);
			ExitButton.SetBitmatAndTexture(BatExitButton, true);
			ExitButton.TouchUp += ExitButton_TouchUp;
			AddChild(ExitButton);

			PhotoButton = new GL2DButton(multirender);
			PhotoButton.Initialize(Batphotobutton.UIBmp.Size.Width, Batphotobutton.UIBmp.Size.Height, 0);
			PhotoButton.Destination = new RectangleF(1f - 3f * (buttonw + dist), 1.0f - (buttonh + disth), buttonw, buttonh);
			PhotoButton.SetBitmatAndTexture(Batphotobutton, true);
			PhotoButton.TouchUp += PhotoButton_TouchUp;
			AddChild(PhotoButton);
			// Photo and Review start hidden; UpdateStatus at the end of the constructor shows the
			// one that fits the current monitoring status.
			PhotoButton.Visible = false;

            ReviewButton = new GL2DButton(multirender);
            ReviewButton.Initialize(Breviewbutton.UIBmp.Size.Width, Breviewbutton.UIBmp.Size.Height, 0);
            ReviewButton.TouchUp += ReviewButton_TouchUp;
            ReviewButton.SetBitmatAndTexture(Breviewbutton, true);
            ReviewButton.Destination = new RectangleF(1f - 4f * (buttonw + dist), 1.0f - (buttonh + disth), buttonw, buttonh);
            AddChild(ReviewButton);
            ReviewButton.Visible = false;




            // The panel background is a 512x512 bitmap filled with the dark gray back color,
            // allocated here as the panel's own texture.
            SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(512, 512), ProjectUtility.GetDarkGrayBackColor()), multirender, BitmapAndTexture.BATType.ALLOCATED), true);
            PercentualProjection =0;
			EnableCulling = false;
			DepthTestEnable = false;

			UpdateStatus();
		}

		public override RectangleF Destination
		{
			get
			{
				return base.Destination;
			}
			set
			{
				base.Destination = value;
				// Returns early while the label array has not yet been allocated by the
				// constructor, so any earlier Destination set only updates the base.
				if(gltexts == null)return;

				int w = (int)WFromPerc(wperc), h = (int)HFromPerc(hperc);
				// One font size is measured from a sample text ("Max Altitude: 2345 m") and forced
				// on all six labels, so they match in size whatever values they later show.
				float size = UtilityDomain.GetLabelFontSize(w,h, App3.Domain.sqlite.DBLanguageWrapper.Translate("Max Altitude", 10000)+": 2345 m",0, FontType.Normal, h);

				for(int i = 0; i < gltexts.Length; i++)
				{
					// Labels 0-2 fill rows 0-2 of the left column and labels 3-5 fill the same
					// rows of the right column at x = 0.53; for example, i = 4 gives row 1 at y =
					// 0.06 + 0.23 = 0.29.
					int row=i;
					xleft = leftoffset;
					if(i > 2)
					{
						row -= 3;
						xleft = 0.5f+leftoffset;
					}
					// A later set replaces the labels of the one before.
					if(gltexts[i] != null)
					{
						RemoveChild(gltexts[i]);
						gltexts[i].Dispose();
					}
					gltexts[i] = new GLText2DWithImage(w,h, FontType.Normal,
					                                   ColorFactory.FromColor(Color.White),
                                                       ColorFactory.FromArgb(0, 0, 0, 0),
                                                       Multirender,5,70);
					gltexts[i].ForceFontSize(size);
					gltexts[i].PositionAfterDraw = POSITIONREMAINWITHOUTSCALING;
					AddChild(gltexts[i]);
					gltexts[i].InitialDestination = new RectangleF(new PointF(xleft, topoffset+(htext+hinter) * (row)),
					                                new SizeF(wperc,hperc));

				}
				// New labels are empty, so the placeholder texts and icons are applied again after
				// each rebuild.
				SetDefaultValue();
			}
		}

        private void ReviewButton_TouchUp(object sender, TouchEventArgs e)
        {
            ReviewPressed?.Invoke(this, new EventArgs());
        }

        public void PhotoCaptured(string filepath)
		{
			// An empty path is ignored and not passed to the monitoring service.
			if(filepath == "")return;
			_routeMonitoring.PhotoCaptured(filepath);
		}

		void ExitButton_TouchUp(object sender, TouchEventArgs e)
		{
			// Hiding the panel also runs UpdateStatus through the Visible setter before the exit
			// event is raised.
			Visible = false;
			ExitPressed?.Invoke(this, new EventArgs());
		}

		void StartButton_TouchUp(object sender, TouchEventArgs e)
		{
			// The event is raised first so its handlers can change the service status;
			// UpdateStatus then reads the new status and switches the bitmap and the visible
			// buttons.
			ButtonPressed?.Invoke(this, new EventArgs());
			UpdateStatus();
		}

		public MonitoringState MonitoringState
		{
			set
			{
				monitoringState = value;
				// Any state other than STANDBY shows the stop bitmap on the start button.
				if (monitoringState == MonitoringState.STANDBY)
					StartButton.SetBitmatAndTexture(BatstartButton, false);
				else
					StartButton.SetBitmatAndTexture(BatstopButton, false);

				
				if (monitoringState == MonitoringState.STARTED)
				{
					// A new timer task starts only if none is running, so setting STARTED
					// repeatedly keeps the original StartTime.
					if (taskupdate == null || taskupdate.IsCompleted)
						{
							StartTime = DateTime.Now;
							_stopTask = false;
							taskupdate = Task.Run(() => RunningTask());
							
						}

				}
				else
				{
					// The loop in RunningTask sees the flag on its next pass, at most about a
					// second later.
					_stopTask = true;
				}
			}
		}

		void RunningTask()
		{
			
			// Runs on a pool thread and updates the title clock once a second until _stopTask is
			// set by the MonitoringState setter or by Dispose.
			while (!_stopTask)
			{
				lock (this)
				{
					if(!_stopTask)
					Context.InvokeOnMainThread(() =>
					{
						// The flag is checked again inside the posted action because it runs later
						// on the main thread and monitoring may have stopped in between.
						if (!_stopTask)
							gltextTitle.TextBorder = App3.Domain.sqlite.DBLanguageWrapper.Translate("Monitoring", 10000) + " - " + (DateTime.MinValue.Add(DateTime.Now - StartTime)).ToString("HH:mm:ss");
					});
				}
				System.Threading.Thread.Sleep(1000);
			}
		}
		//-----------------------------------------------------------------------	
        public override void Dispose()
        {
			// This uses the same lock as RunningTask, so the flag cannot change between that
			// loop's check and its post to the main thread.
			lock (this)
			{
				_stopTask = true;
			}
            base.Dispose();
        }
        //-----------------------------------------------------------------------		
        void UpdateStatus()
		{
            // The null checks let this run while the buttons are not yet created.
            if (PhotoButton != null)

				PhotoButton.Visible = _routeMonitoring.MonitoringStatus == MonitoringState.STARTED;	

			if (ReviewButton != null)
            {
                ReviewButton.Visible = _routeMonitoring.MonitoringStatus == MonitoringState.STANDBY;
                // Setting the property from the service status refreshes the start/stop bitmap and
                // starts or stops the title timer.
                MonitoringState = _routeMonitoring.MonitoringStatus;
            }
		}
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
				UpdateStatus();
			}
		}

		/// <summary>
		/// This needs the gltexts entries that the Destination setter creates. Label 5 gets no
		/// icon, and labels 3 and 4 reuse the altitude and speed icons.
		/// </summary>
		public void SetDefaultValue()
		{
			gltextTitle.TextBorder = App3.Domain.sqlite.DBLanguageWrapper.Translate("Waiting signal", 10000);
			gltexts[0].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Altitude", 10000) + ": -";
			gltexts[1].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Speed", 10000) + ": -";
			gltexts[2].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Distance", 10000) + ": -";
			gltexts[3].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Max Altitude", 10000) + ": -";
			gltexts[4].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Max Speed", 10000) + ": -";
			gltexts[5].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Actual Path", 10000) + ": -";
			gltexts[0].Image = altitudeIcon;
			gltexts[1].Image = speedIcon;
			gltexts[2].Image = distanceIcon;
			gltexts[3].Image = altitudeIcon;
			gltexts[4].Image = speedIcon;
		}

		public void SetActualState(NewSpeedAndPositionEventArgs ne)
		{
			// Button and timer state are refreshed from the service even when the panel is hidden;
			// only the label text update is skipped.
			UpdateStatus();
			if (!Visible)return;
			gltextTitle.Visible=true;
			// This locks on the same object as RunningTask and Dispose.
			lock (this)
			{
				// Values are rounded to whole numbers with Math.Round's default midpoint rule (to
				// even), so 2.5 shows as 2 and 3.5 shows as 4.
				gltexts[0].Text = string.Format("{0}: {1} m", App3.Domain.sqlite.DBLanguageWrapper.Translate("Altitude", 10000), Math.Round(ne.Altitude, 0));
				gltexts[1].Text = string.Format("{0}: {1} km/h", App3.Domain.sqlite.DBLanguageWrapper.Translate("Speed", 10000), Math.Round(ne.Speed, 0));
				gltexts[2].Text = string.Format("{0}: {1} m", App3.Domain.sqlite.DBLanguageWrapper.Translate("Distance", 10000), Math.Round(ne.DistanceTraveled, 0));
				gltexts[3].Text = string.Format("{0}: {1} m", App3.Domain.sqlite.DBLanguageWrapper.Translate("Max Altitude", 10000), Math.Round(ne.MaxAltitude, 0));
				gltexts[4].Text = string.Format("{0}: {1} km/h", App3.Domain.sqlite.DBLanguageWrapper.Translate("Max Speed", 10000), Math.Round(ne.MaxSpeed, 0));
				gltexts[5].Text = App3.Domain.sqlite.DBLanguageWrapper.Translate("Actual Path: ", 10000) + ne.ActualPath;
	
			}
		}

	}

    //--------------------------------------------------------------
    public class GLPathButtons : GLListButtonInRow
    {
        BitmapAndTexture batgrraph, batfly,batinfo;

        GL2DButton buttongraph, buttonfly;

        public event TouchEventHandler ShowGraphRequest;
        public event TouchEventHandler FlyModeRequest;
        private bool _poiMode = false;

        public GLPathButtons(IMultiRender multirender) : base(multirender)
        {
        }

        public override void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);
            batgrraph = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("right2.png"),multirender, BitmapAndTexture.BATType.ALLOCATED);
            batfly = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("fly.png"),multirender, BitmapAndTexture.BATType.ALLOCATED);
            // The info bitmap is not a button of its own; PoiMode swaps it onto the graph button.
            batinfo = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("info.png"),multirender, BitmapAndTexture.BATType.ALLOCATED);

            buttongraph = new GL2DButton(multirender);
            buttongraph.SetBitmatAndTexture(batgrraph, false);
            buttongraph.TouchClick += Buttongraph_TouchClick;

            buttonfly = new GL2DButton(multirender);
            buttonfly.SetBitmatAndTexture(batfly, false);
            buttonfly.TouchClick += Buttonfly_TouchClick;

            AddButton(buttongraph);
            AddButton(buttonfly);
            // Through the override below, this hides both child buttons.
            Visible = false;

        }

        public override bool Visible
        {
            get => base.Visible;
            set
            {
                // The base flag is set to false whatever the value, and the requested visibility
                // is pushed to each child instead.
                base.Visible = false;
                
                
                foreach (GLBase b in childs)
                    b.Visible = value;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            buttongraph.TouchClick -= Buttongraph_TouchClick;
            buttonfly.TouchClick -= Buttonfly_TouchClick;
           
        }

        private void Buttonfly_TouchClick(object sender, TouchEventArgs e)
        {
            FlyModeRequest?.Invoke(sender, e);
        }

        private void Buttongraph_TouchClick(object sender, TouchEventArgs e)
        {
            ShowGraphRequest?.Invoke(sender, e);
        }

        public bool PoiMode
        {
            get => _poiMode; set{
                // Work is done only on a real change: in POI mode the graph button shows the info
                // icon and the fly button is removed from the children, and leaving POI mode
                // reverses both.
                if(_poiMode!=value)
                {
                    buttongraph.SetBitmatAndTexture(value ? batinfo : batgrraph, false);
                    ButtonFlyVisible = !value;
                }
                _poiMode = value;
            }
        }
        public bool ButtonFlyVisible
        {
            set
            {
                // Visibility here is controlled by adding or removing the button from the child
                // list rather than by its Visible flag.
                if (value)
                    AddChild(buttonfly);
                else
                    RemoveChild(buttonfly);
            }
        }

        public bool ButtonGraphVisible
        {
            set
            {
                if (value)
                    AddChild(buttongraph);
                else
                    RemoveChild(buttongraph);
            }
        }
    }
}
