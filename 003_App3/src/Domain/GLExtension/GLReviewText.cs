/*
 * Builds two OpenGL overlay panels for a map view. GLReviewText shows a summary of one recorded
 * run: four buttons along the top right, a title to their left, and a grid of twelve icon-and-text
 * cells. Its Destination setter rebuilds that grid with placeholder values on every layout, and
 * SetRecordedPath then fills the cells from a RecordedPathList. Its chart button publishes the
 * run's performance when the run has no web ID yet, then raises ShareRequest with the ID, or shows
 * a login message if no ID comes back. GLSelectedPathInfo is a button holding two icon-and-text
 * rows and three smaller buttons. It lays them out again only when its width-to-height ratio
 * changes, and it passes its touches on as AddUserRequest and LocateMeRequest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GLRendering.GLComponents.Interfaces;
using GLRendering.GLComponents;
using App3.Statistics;
using App3.Domain;
using System.Linq;
using App3.Domain.sqlite;
using App3.Serializable;
using static App3.Domain.ProjectUtility;
using App3.Domain.Views.interfaces;

namespace App3.Domain.GLExtension
{
    /// <summary>
    /// Summary panel for one recorded run, drawn on a dark gray filled texture set in the
    /// constructor. Its children are the four top buttons, the title and the twelve grid cells; the
    /// image slider is created here but not added as a child.
    /// </summary>
    public class GLReviewText:GLBasePlanar
    {
        /// <summary>
        /// The twelve summary cells, replaced as a whole on each layout pass; null until the first
        /// Destination set after construction.
        /// </summary>
        GLText2DWithImage[] gltexts;
        GLText2D gltextTitle;
        GL2DButton PathOnMapButton,TeamPerformanceButton,ChartButton,CloseButton;
        public GLImageSlider glImageSlider;

        /// <summary>
        /// Layout fractions of this panel's Width and Height: margin, title height and width, gap,
        /// button height and button width. They are assigned inside the Destination setter, so
        /// before the first layout they hold zero.
        /// </summary>
        float leftoffset;
        float htit;
        float wtit;
        float disth;
        float bh;
        float bw;

        /// <summary>
        /// Grid state of the last layout: left edge of the current column, cell width and height as
        /// fractions, column count, row count and the running cell index.
        /// </summary>
        float xleft;
        float wperc,hperc;
        int columns;
        int nrows;
        int index;
        /// <summary>
        /// Set only at the end of the constructor; until then the Destination setter only updates
        /// the base, since the buttons and title it positions do not exist yet.
        /// </summary>
        bool initialized=false;
        public event ShareInfoEventHandler ShareRequest;
        public event EventHandler TeamPerformanceSelected;

        BitmapAndTexture distanceIcon;
        BitmapAndTexture slopeIcon;
        BitmapAndTexture speedIcon;
        BitmapAndTexture altitudeIcon;
        BitmapAndTexture timeIcon;
        BitmapAndTexture timerIcon;

        BitmapAndTexture bluepathIcon;
        BitmapAndTexture redPathIcon;
        BitmapAndTexture blackpathIcon;
        BitmapAndTexture cablewayIcon;
        IMapView Context;

        BitmapAndTexture ChartBat;

        /// <summary>
        /// The run last passed to SetRecordedPath. The chart button reads its PerformanceWebID, so
        /// SetRecordedPath has to run before that button is touched.
        /// </summary>
        public RecordedPathList recordedPath;
        /// <summary>
        /// Times of the first and last entry and their difference, with duration as the text shown
        /// in the Time cell. CalculateMaxWidth also writes duration and reads start.
        /// </summary>
        DateTime start;
        DateTime end;
        TimeSpan ts;
        string duration;
        Dictionary<PerformanceKey, PerformanceItem> performance;

        /// <summary>
        /// Largest and mean slope of the last run, reset at the start of each SetRecordedPath.
        /// </summary>
        double max = 0;
        double mean = 0;      

        public delegate void ShareInfoEventHandler(object sender, ShareInfoEventArgs info);
        /// <summary>
        /// Stores the icons, sizes the panel through Initialize, then creates the buttons, title
        /// and slider. The caller's closeEH and pathOnMapEH go straight onto TouchUp of the close
        /// and path-on-map buttons, while the other two buttons go through handlers in this class.
        /// </summary>
        public GLReviewText(int SourceWidth,int SourceHeight, float Z, BitmapAndTexture chartbutton, BitmapAndTexture BperformanceButton, BitmapAndTexture BPathOnMapButton,BitmapAndTexture briquadro, BitmapAndTexture BCloseButton, 
            BitmapAndTexture speedIcon, BitmapAndTexture slopeIcon, BitmapAndTexture altitudeIcon, BitmapAndTexture timeIcon, BitmapAndTexture timerIcon, BitmapAndTexture bluepathIcon, BitmapAndTexture redPathIcon, BitmapAndTexture blackpathIcon,
            BitmapAndTexture cablewayIcon, BitmapAndTexture distanceIcon,TouchEventHandler pathOnMapEH,TouchEventHandler closeEH,IMapView Context,IMultiRender multirender):base(GLShadersType.Image,multirender)
        {
            this.Context = Context;
            this.distanceIcon = distanceIcon;
            this.slopeIcon = slopeIcon;
            this.speedIcon = speedIcon;
            this.altitudeIcon = altitudeIcon;
            this.timeIcon = timeIcon;
            this.timerIcon = timerIcon;
            this.bluepathIcon = bluepathIcon;
            this.redPathIcon =redPathIcon;
            this.blackpathIcon = blackpathIcon;
            this.cablewayIcon = cablewayIcon;
            this.multirender = multirender;

            Initialize(SourceWidth, SourceHeight, Z);           
            ChartBat = chartbutton;

            CloseButton = new GL2DButton(multirender);
            CloseButton.Initialize(BCloseButton.width, BCloseButton.height, 0f);
            CloseButton.TouchUp += closeEH;
            CloseButton.SetBitmatAndTexture(BCloseButton);
            AddChild(CloseButton);

            TeamPerformanceButton=new GL2DButton(multirender);
            TeamPerformanceButton.Initialize(BperformanceButton.width, BperformanceButton.height, 0f);
            TeamPerformanceButton.TouchUp+= TeamPerformanceButton_TouchUp;
            TeamPerformanceButton.SetBitmatAndTexture(BperformanceButton);
            AddChild(TeamPerformanceButton);

            PathOnMapButton = new GL2DButton(multirender);
            PathOnMapButton.Initialize(BPathOnMapButton.width, BPathOnMapButton.height, 0f);
            PathOnMapButton.TouchUp += pathOnMapEH;
            PathOnMapButton.SetBitmatAndTexture(BPathOnMapButton);
            AddChild(PathOnMapButton);

            ChartButton = new GL2DButton(multirender);
            ChartButton.Initialize(BperformanceButton.width, BperformanceButton.height, 0f);
            ChartButton.TouchUp += ChartButton_TouchUp;
            ChartButton.SetBitmatAndTexture(ChartBat, false);
            AddChild(ChartButton);

            gltextTitle = new GLText2D((int)WFromPerc(wtit), (int)HFromPerc(htit), FontType.Calibri_Regular_100, ProjectUtility.GetBlueGraphColor(), ProjectUtility.GetTransparentColor(),Multirender);          
            AddChild(gltextTitle);

            // Background texture: a 512 by 512 image filled with the dark gray back color.
            SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new System.Drawing.Size(512, 512),ProjectUtility.GetDarkGrayBackColor()),multirender,BitmapAndTexture.BATType.Empty));
            PercentualProjection = 0;
            EnableCulling = false;
            DepthTestEnable = false;

            // Picking an image in the slider opens a preview through GlImageSlider_ImageSelected.
            glImageSlider = new GLImageSlider(multirender,briquadro,BCloseButton);
            glImageSlider.ImageSelected += GlImageSlider_ImageSelected;
            initialized = true;
        }

        /// <summary>
        /// Forwards the touch with the button as sender and the original event args.
        /// </summary>
        private void TeamPerformanceButton_TouchUp(object sender, TouchEventArgs e)
        {
            TeamPerformanceSelected?.Invoke(sender,e);
        }

        /// <summary>
        /// Shares the run's performance by its web ID. With no ID yet it awaits PublishPerformance
        /// and checks the ID again: if it is set now, ShareRequest is raised the same way,
        /// otherwise a dialog asks the user to log in. Because the handler is async void, the touch
        /// dispatch does not wait for the publish to finish.
        /// </summary>
        private async void ChartButton_TouchUp(object sender, TouchEventArgs e)
        {
            var rp = recordedPath;
            if (!string.IsNullOrEmpty(rp.PerformanceWebID))
            {
                ShareRequest?.Invoke(this, new ShareInfoEventArgs(rp.PerformanceWebID));    
            }
            else
            {                                
                await rp.PublishPerformance();
                if (!string.IsNullOrEmpty(rp.PerformanceWebID))
                { 
                    ShareRequest?.Invoke(this, new ShareInfoEventArgs(rp.PerformanceWebID));
                }
                else
                {
                    ProjectUtility.DeviceUtility.DisplayMessageDialog(Context, "Error", "You need Login to access your performance data", null);
                }
            } 
        }    

        public override RectangleF Destination
        {
            get { return base.Destination; }
            set
            {                
                base.Destination = value;
                if (!initialized)
                    return;

                // Buttons are placed right to left from the top right corner, with currentOffset
                // going 1, 2, 3, 4. With bw 0.09 and disth 0.01 their left edges are 0.90, 0.80,
                // 0.70 and 0.60.
                float currentOffset = 1f;
                leftoffset = 0.02f;
                htit = 0.16f;
                wtit = 0.5f;
                disth = 0.01f;
                bw = 0.09f;
                // When multirender.WidthHeightRatio is above 1 the buttons get narrower, 0.05
                // instead of 0.09.
                if (multirender.WidthHeightRatio > 1)
                    bw = 0.05f;
                // Button height is the button width times this panel's WidthHeightRatio(), and the
                // title takes the same height.
                htit = bh = bw * WidthHeightRatio();

                CloseButton.Destination = new RectangleF((1 - currentOffset++ * (bw + disth)), 1 - (bh + disth), bw, bh);
                PathOnMapButton.Destination = new RectangleF((1 - currentOffset++ * (bw + disth)), 1 - (bh + disth), bw, bh);
                TeamPerformanceButton.Destination = new RectangleF((1 - currentOffset++ * (bw + disth)), 1 - (bh + disth), bw, bh);
                ChartButton.Destination = new RectangleF((1 - currentOffset++ * (bw + disth)), 1 - (bh + disth), bw, bh);
                float border = 0.02f;
                // The title spans from the left edge to the chart button, less two borders: with
                // the chart button at 0.60 it is 0.56 wide. If the buttons reach past the left
                // edge, the width falls back to 0.5.
                wtit = ChartButton.Destination.Left - border - border;
                if (wtit < 0)
                    wtit = 0.5f;
                gltextTitle.InitialDestination = new RectangleF(new PointF(0f, 1 - htit - disth), new SizeF(wtit, htit));              
                gltextTitle.Text = DBLanguageWrapper.Translate("Race summary", 10000);               
                // Rebuilt on every Destination change, so the cell texts and images are reset to
                // the placeholders below. SetRecordedPath has to be called again after a relayout
                // to show real values. The cells of the layout before are taken away.
                if (gltexts != null)
                    foreach (var t in gltexts)
                    {
                        RemoveChild(t);
                        t.Dispose();
                    }
                // Twelve cells fill the space below the title in column-major order. Two columns
                // give six rows; three columns, used when multirender.WidthHeightRatio is above 1,
                // give four rows.
                gltexts = new GLText2DWithImage[12];
                xleft = leftoffset;
                columns = 2;
                if (multirender.WidthHeightRatio > 1)
                    columns = 3;
                nrows = gltexts.Length / columns;
                index = 0;
                // With two columns each cell is 0.5 - 0.02 = 0.48 wide. Cell height is the space
                // under the title split by rows, less one gap.
                wperc = (1f / columns) - leftoffset;
                hperc = (1 - htit - disth) / nrows;
                hperc -= disth;
                var w = (int)WFromPerc(wperc);
                var h = (int)HFromPerc(hperc);
                for (int i = 0; i < columns; i++)
                {
                    // Column i starts at 0.02 + i * (0.48 + 0.02), so with two columns at 0.02 and
                    // 0.52.
                    xleft = leftoffset + i * (wperc + leftoffset);
                       
                    for (int j = 0; j < nrows; j++)
                    {
                        if (index > gltexts.Length)
                        {
                            break;
                        }
                        gltexts[index] = new GLText2DWithImage((int)WFromPerc(wperc),(int)HFromPerc(hperc), FontType.Calibri_Bold_100, ColorFactory.FromColor(Color.White),ColorFactory.FromArgb(0,0,0,0),Multirender, 7f, 70f);                       
                        gltexts[index].PositionAfterDraw = PositionAfterDraw.Sustitute;
                        AddChild(gltexts[index]);
                        // Row j sits (hperc + disth) times (j + 1) below the title's lower edge,
                        // so the first cell of each column is one step below the title.
                        gltexts[index].InitialDestination = new RectangleF(new PointF(xleft, 1 - htit - disth - ((hperc + disth) * (j + 1))),new SizeF(wperc,hperc));
                        index++;
                    }
                }
                //voglio che le scritte siano tutte uguali
                float fontsize=CalculateMaxWidth((int)WFromPerc(gltexts[0].InitialDestination.Width), h);
                foreach(var t in gltexts)
                    t.ForceFontSize(fontsize);

                // Placeholder texts and icons, shown until SetRecordedPath fills the cells; the
                // Map cell reuses the altitude icon. The label order here is the same as in
                // SetRecordedPath and CalculateMaxWidth, so the three have to stay in step.
                gltexts[0].Text = "Map: -";
                gltexts[0].Image = this.altitudeIcon;
                gltexts[1].Text = "Time: -";
                gltexts[1].Image = this.timerIcon;
                gltexts[2].Text = "Start: -";
                gltexts[2].Image = this.timeIcon;
                gltexts[3].Text = "Max Altitude: -";
                gltexts[3].Image = this.altitudeIcon;
                gltexts[4].Text = "Max Speed: -";
                gltexts[4].Image = this.speedIcon;
                gltexts[5].Text = "Distance : -";
                gltexts[5].Image = this.distanceIcon;
                gltexts[6].Text = "Max Slope: ";
                gltexts[6].Image = this.slopeIcon;
                gltexts[7].Text = "Mean Slope: ";
                gltexts[7].Image = this.slopeIcon;
                gltexts[8].Text = "Blue Tracks: ";
                gltexts[8].Image = bluepathIcon;
                gltexts[9].Text = "Red Tracks: ";
                gltexts[9].Image = redPathIcon;
                gltexts[10].Text = "Black Tracks: ";
                gltexts[10].Image = blackpathIcon;
                gltexts[11].Text = "Cableways: ";
                gltexts[11].Image = cablewayIcon;                           
            }
        }

        /// <summary>
        /// Builds the twelve labels from sample values of typical length: translated names, the
        /// current map name, a zero duration and the start time as currently held. It asks
        /// GetLabelFontSize for each and returns the minimum, so the label needing the smallest
        /// size decides. It also leaves duration set to the zero text.
        /// </summary>
        float CalculateMaxWidth(float widthbutton,float heightbutton)
        { 
            duration = string.Format("{0}h:{1}':{2}''", "00", "00", "00");
            string[] vals = new string[] {DBLanguageWrapper.Translate("Map",12)+": " + Map.ActualMap.MapDisplayNameShort, DBLanguageWrapper.Translate("Time", 12)  + ": "+ duration,
                DBLanguageWrapper.Translate("Start",12)+": " + start.ToString("dd/MM/yy hh:mm"),
             DBLanguageWrapper.Translate("Max Altitude", 12)+": " + "1234 m", DBLanguageWrapper.Translate("Max Speed", 12)+": " + "85 km/h", DBLanguageWrapper.Translate("Distance", 12)+": " + "10000 m",
               DBLanguageWrapper.Translate("Max Slope", 12)+": " + "99 %" ,DBLanguageWrapper.Translate("Mean Slope", 12)+": " + "99 %",
              DBLanguageWrapper.Translate("Blue Tracks", 12)+": " + "12", DBLanguageWrapper.Translate("Red Tracks", 12)+": " + "12", DBLanguageWrapper.Translate("Black Tracks", 12)+": " + "12", DBLanguageWrapper.Translate("Cableways",12)+": " + "12"
            };

            var sizes = vals.Select(item => UtilityDomain.GetLabelFontSize(widthbutton,heightbutton, item,0,FontType.Calibri_Bold_100,heightbutton));
            return sizes.Min();

        }

       

        /// <summary>
        /// Opens a preview of the chosen file for the current map.
        /// </summary>
        private void GlImageSlider_ImageSelected(string pathfile)
        {
            ProjectUtility.DeviceUtility.ShowImagePreview(Context, Map.ActualMap.MapName, pathfile);
        }

        public override void RemoveFromMR()
        {            
            base.RemoveFromMR();
        }

        /// <summary>
        /// These convert between pixels and fractions of this panel's Width and Height. With Width
        /// 800, WFromPerc(0.48) is 384 and WPerc(384) is 0.48.
        /// </summary>
        private float WPerc( float val)
        {
            return val / Width;
        }
        private float HPerc(float val)
        {
            return val / Height;
        }
        private float WFromPerc(float perc)
        {
            return perc * Width;
        }
        private float HFromPerc(float perc)
        {
            return perc * Height;
        }

        /// <summary>
        /// Fills the twelve cells from a run. The cells come from the Destination setter, so a
        /// layout has to happen before this call. The run needs at least one entry, since its first
        /// and last entries give the start and end times.
        /// </summary>
        public void SetRecordedPath(RecordedPathList rp)
        {
            recordedPath = rp;

            var speeds = rp.GetTotalSpeedsAndPos();
            // Slopes are taken from the speed-and-position samples. Max and mean are accumulated
            // in the loop below, from zero for each run.
            max = 0;
            mean = 0;
            double[] slopes = ProjectUtility.GetPendenzeFromElevations(speeds); performance = ProjectUtility.GetPerformanceFromRecordedPath(rp);
            // If every slope is zero or negative, max stays 0. The mean is the plain average:
            // slopes 10, 20 and 30 give max 30 and mean 20.
            foreach (double d in slopes)
            {
                if (d > max)
                    max = d;
                mean += d;
            }
            mean /= slopes.Length;
            // Start comes from the first entry and end from the last, so the duration spans the
            // whole list, including any gaps between entries.
            start = rp.GetAt(0).StartTime;
            end = rp.GetAt(rp.size() - 1).FinalTime;
            ts = end - start;

            // Only the hour, minute and second parts are shown, without zero padding: 1 h 5 min 9
            // s becomes "1h:5':9''".
            duration = string.Format("{0}h:{1}':{2}''", ts.Hours, ts.Minutes, ts.Seconds);

            gltexts[0].Text = DBLanguageWrapper.Translate("Map",12)+ ": " + Map.ActualMap.MapDisplayNameShort;
            gltexts[1].Text = DBLanguageWrapper.Translate("Time", 12) + ": " + duration;
            gltexts[2].Text = DBLanguageWrapper.Translate("Start", 12) + ": " + start.ToString("dd/MM/yy hh:mm");
            // Altitude, speed and distance are rounded to whole numbers before the unit is added.
            gltexts[3].Text = DBLanguageWrapper.Translate("Max Altitude", 12) + ": " + Math.Round(rp.GetTotalMaxAltitude())+" m";
            gltexts[4].Text = DBLanguageWrapper.Translate("Max Speed", 12) + ": " + Math.Round(rp.GetTotalMaxSpeed())+ " km/h";
            gltexts[5].Text = DBLanguageWrapper.Translate("Distance", 12) + ": " + Math.Round(rp.GetDistanceTraveled())+" m";
            gltexts[6].Text = DBLanguageWrapper.Translate("Max Slope", 12) + ": " + Math.Round(max) + " %";
            gltexts[7].Text = DBLanguageWrapper.Translate("Mean Slope", 12) + ": " + Math.Round(mean) + " %";
            gltexts[8].Text = DBLanguageWrapper.Translate("Blue Tracks", 12) + ": " + rp.GetNPathsBlue();
            gltexts[9].Text = DBLanguageWrapper.Translate("Red Tracks", 12) + ": " + rp.GetNPathsRed();
            gltexts[10].Text = DBLanguageWrapper.Translate("Black Tracks", 12) + ": " + rp.GetNPathsBlack();
            gltexts[11].Text = DBLanguageWrapper.Translate("Cableways", 12) + ": " + rp.GetNPathsCableways();
        }
    }

    /// <summary>
    /// Info button showing the selected path and the current altitude on its left side, with a
    /// start record button and two small buttons on its right. The path icon blinks once a path is
    /// set.
    /// </summary>
    class GLSelectedPathInfo:GL2DButton
    {
        GLText2DWithImage iconAndPath,iconAndActualAltitude;
        GLBlinkingAnimation blinkanim;
        public GL2DButton StartRecordButton { set; get; }
        private GL2DButton buttonadduser,locateMe;
        private float lastwhratio;
        public event TouchEventHandler AddUserRequest;
        public event TouchEventHandler LocateMeRequest;

        public GLSelectedPathInfo(IMultiRender multirender):base(multirender)
        {
            // Blinks the path icon image; it is attached to that image in Initialize and started
            // by SetIconAndPath.
            blinkanim = new GLBlinkingAnimation(8, 0.05f);
            blinkanim.Timeout = 3;
        }

        /// <summary>
        /// Children are made here and not in the constructor, so the Destination setter does
        /// nothing until Initialize has run. The add user button gets its bundled image right away,
        /// while locate me gets one only through SetImageLocateMe.
        /// </summary>
        public override void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);

            // Each text row takes the full pixel width and half the pixel height of this button.
            iconAndPath = new GLText2DWithImage(SourceWidth, (int)(SourceHeight*0.5f), FontType.Calibri_Bold_100, GLRendering.GLComponents.GLBase.ColorFactory.FromColor(Color.White), GLRendering.GLComponents.GLBase.ColorFactory.FromArgb(0, 0, 0, 0), base.Multirender, 5f, 70f);
            iconAndPath.PositionAfterDraw = PositionAfterDraw.Sustitute;
            blinkanim.AddGLBase(iconAndPath.GLimage);
            AddChild(iconAndPath);

            iconAndActualAltitude = new GLText2DWithImage(SourceWidth, (int)(SourceHeight * 0.5f), FontType.Calibri_Bold_100, GLRendering.GLComponents.GLBase.ColorFactory.FromColor(Color.White), GLRendering.GLComponents.GLBase.ColorFactory.FromArgb(0, 0, 0, 0), base.Multirender, 5f, 70f);          
            iconAndActualAltitude.PositionAfterDraw = PositionAfterDraw.Sustitute;
            AddChild(iconAndActualAltitude);

            buttonadduser = new GL2DButton(multirender);
            buttonadduser.TouchClick += Buttonadduser_TouchClick;

            locateMe = new GL2DButton(multirender);
            locateMe.TouchClick += LocateMe_TouchClick;

            StartRecordButton = new GL2DButton(multirender);
            AddChild(StartRecordButton);            
            AddChild(locateMe);
            AddChild(buttonadduser);
            buttonadduser.SetBitmatAndTexture(new BitmapAndTexture(ProjectUtility.DeviceUtility.LoadImageFromBundle("adduser.png"),base.Multirender,BitmapAndTexture.BATType.Empty));
        }

        private void LocateMe_TouchClick(object sender, TouchEventArgs e)
        {
            LocateMeRequest?.Invoke(sender, e);
        }

        private void Buttonadduser_TouchClick(object sender, TouchEventArgs e)
        {
            AddUserRequest?.Invoke(sender,e);
        }

        /// <summary>
        /// Lays out the children only when the width-to-height ratio has changed since the last
        /// layout; a move or resize that keeps the ratio leaves them as they are. lastwhratio
        /// starts at 0, so the first layout after Initialize always runs unless the ratio is 0.
        /// </summary>
        public override RectangleF Destination
        {
            get => base.Destination;
            set
            {
                base.Destination = value;
                if (iconAndPath == null)
                    return;

                //ridistribuisco in questo modo
                if (WidthHeightRatio() == lastwhratio)
                    return;
                lastwhratio = WidthHeightRatio();

                float leftspace =0.01f;
                float path=0.76f;
                float path2 = 0.4f;

                // The path row sits at y 0.55 and the altitude row at y 0.05, each 0.76 wide and
                // 0.4 high.
                iconAndPath.InitialDestination = new RectangleF(0, 0.55f,path, path2);
                iconAndActualAltitude.InitialDestination = new RectangleF(0, 0.05f, path, path2);

                // Two button columns share what is left to the right of the rows after three gaps:
                // (1 - 0.76 - 0.03) / 2 = 0.105. Height is that width times WidthHeightRatio();
                // for ratio 2 that gives 0.21.
                float buttonwpHwRATIO = (1 - iconAndPath.InitialDestination.Right-leftspace*3) / 2;
                float buttonhRATIO = buttonwpHwRATIO * WidthHeightRatio();
                // Height is capped at half of this button so that two buttons fit in one column,
                // and the width is then scaled down by the same ratio. With ratio 6, 0.63 becomes
                // 0.5 and the width 0.5 / 6 ≈ 0.083.
                if (buttonhRATIO > 0.5f)
                {
                    buttonhRATIO = 0.5f;
                    buttonwpHwRATIO = buttonhRATIO / WidthHeightRatio();
                }
                // The gaps are recomputed to split the leftover space: ratio 2 keeps 0.01, and
                // ratio 6 gives (1 - 0.167 - 0.76) / 3 ≈ 0.024.
                leftspace = (1 - buttonwpHwRATIO * 2 - iconAndPath.InitialDestination.Right) / 3;
                
                StartRecordButton.Initialize((int)WFromPerc(buttonwpHwRATIO), (int)HFromPerc(1-buttonhRATIO-2 * leftspace), 0f);
                locateMe.Initialize((int)WFromPerc(buttonwpHwRATIO), (int)HFromPerc(buttonhRATIO), 0f);
                buttonadduser.Initialize((int)WFromPerc(buttonwpHwRATIO), (int)HFromPerc(buttonhRATIO), 0f);
                
                // The start record button forms the first column at y 0. Locate me and add user
                // share the second column, at y 0 and y 0.5.
                StartRecordButton.Destination = new RectangleF(iconAndPath.InitialDestination.Right + leftspace, 0, buttonwpHwRATIO, buttonhRATIO);
                locateMe.Destination = new RectangleF(StartRecordButton.Destination.Right+leftspace, 0, buttonwpHwRATIO, buttonhRATIO);
                buttonadduser.Destination = new RectangleF(StartRecordButton.Destination.Right + leftspace, 0.5f, buttonwpHwRATIO, buttonhRATIO);
            }
        }

        /// <summary>
        /// Starts the blink only when it is not already running, so repeated calls do not restart
        /// it.
        /// </summary>
        public void SetIconAndPath(BitmapAndTexture bat,string text)
        {            
            iconAndPath.Image = bat;
            iconAndPath.Text = text;
            if (!blinkanim.Working)
                blinkanim.Start(true);
        }

        public void SetIconAndActualAltitude(BitmapAndTexture bat, string text)
        {
            iconAndActualAltitude.Image = bat;
            iconAndActualAltitude.Text = text;
        }

        /// <summary>
        /// Changes only the text and keeps the current altitude icon.
        /// </summary>
        public void SetActualAltitude(string text)
        {                        
            iconAndActualAltitude.Text = text;
        }

        //modifica immagine in base alla modalità di volo
        public void SetImageFlyMode(BitmapAndTexture bat)
        {
            // Replaces the bundled add user image set in Initialize.
            buttonadduser.SetBitmatAndTexture(bat, false);
        }

        public void SetImageLocateMe(BitmapAndTexture bat)
        {
            locateMe.SetBitmatAndTexture(bat, false);
        }



    }

}
