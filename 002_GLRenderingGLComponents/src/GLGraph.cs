/*
 * Draws one or more value series as a graph on an OpenGL planar component, with axis labels, a
 * touch crosshair, per-series markers and value readouts, show/hide buttons and a zoom window
 * strip. It is built in two stages: the constructor stores sizes and margins and subscribes zoom
 * and pan, and the first Destination assignment runs Configure, which creates the series list,
 * background, crosshair lines, zoom tag and labels, so AddPlot and the gesture handlers need that
 * assignment first. Each added ValuesPacket gets its own plot image, marker, value label and
 * button; its samples are normalized to 0..1 when its plot is generated. Touches are mapped into
 * that same normalized plot space to pick the nearest shown series and place markers and labels,
 * while zoom and pan move a window stored on every series and the plot images are regenerated on
 * touch-up. The two types at the end hold an image slider entry and return a wrapping window over
 * a list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GLComponents.Interfaces;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;

namespace GLRendering.GLComponents
{

    /// <summary>
    /// Children are placed in fractions of this component, 0..1 on each axis; the plot area is the
    /// inner rectangle left after a margin of leftOffsetPercentual on both the left and right and
    /// bottomOffsetPercentual on both the bottom and top.
    /// </summary>
    public class GLGraph : GLBasePlanar
    {
       
        /// <summary>
        /// Series in the order added, created by Configure; this order settles ties in
        /// SelectNearestGraph, and the count at add time sets where each series' button and label
        /// are stacked.
        /// </summary>
        List<ValuesPacket> Graphs;
        private int nHorizontalTags;
        IColor backGroundColor;
        GLTransparent glHLine, glVLine;
        GLText2D gltextHorizontal;
        Size sizeGraph;
        /// <summary>
        /// Margins in pixels of sizeGraph; the Percentual fields hold the same margins as
        /// fractions, e.g. 10 percent of a width of 800 gives 80 pixels here and 0.1 below.
        /// </summary>
        private float leftOffset;
        private float bottomOffset;
        private float leftOffsetPercentual;
        private float bottomOffsetPercentual;
        BitmapAndTexture batCircleDeselect;
        /// <summary>
        /// Marker sizes in component fractions, set in Configure so the markers come out round
        /// despite the aspect ratio.
        /// </summary>
        SizeF sizeCircle, sizeCircleDeselected;
        private float aspectratio;
        GLText2D glV1, glV2, glV3, glV4, glV5;
        GLText2D glH1, glH2, glH3, glH4, glH5;
        /// <summary>
        /// Width and height of the plot area as fractions of the component, used to map touches
        /// into plot space and back.
        /// </summary>
        private float _XplotGraphRatio, _YplotGraphRatio;
        /// <summary>
        /// Thin strip along the bottom edge whose left and right edges show the zoomed window as
        /// fractions of the full series.
        /// </summary>
        private GLTransparent GlZoomTag;
        private IImage showimage;
        private IImage hideimage;
        private IGLGraphDomain GLGraphDomain;
        IColorFactory ColorFactory; 

        /// <summary>
        /// Zoom factor, never below 1; the zoom window is 1 / PercentualZoom of the full width, so
        /// 4 shows a quarter of the series.
        /// </summary>
        public float PercentualZoom
        {
            get
            {
                return _PercentualZoom;

            }
            set
            {
                if (value >= 1)
                    _PercentualZoom = value;
                else
                    _PercentualZoom = 1;

            }
        }

        bool initialized = false;
        bool zoomorpanapplied = false;
        private float _PercentualZoom;
        bool configured = false;
        float vtextOffset = 0;

        /// <summary>
        /// The offsets come in as percentages of sizeGraph, e.g. leftOffsetPercentual 10 with width
        /// 800 gives leftOffset 80 and leftOffsetPercentual 0.1.
        /// </summary>
        public GLGraph(int nHorizontalTags,Size sizeGraph, IColor backGroundColor, float leftOffsetPercentual, float bottomOffsetPercentual, IMultiRender multirender) : base(GLShadersType.GLTextureShader,multirender)
        {
            
            ColorFactory = Mvx.IoCProvider.Resolve<IColorFactory>();
            GLGraphDomain = Mvx.IoCProvider.Resolve<IGLGraphDomain>();
            showimage = UtilityDomain.FromFile("visible.png");
            hideimage = UtilityDomain.FromFile("invisible.png");

            // Configure returns at once while initialized is false, so it cannot run during this
            // Initialize call; the flag is set right after it.
            Initialize((int)sizeGraph.Width, (int)sizeGraph.Height, 0);
            initialized = true;
            this.sizeGraph = sizeGraph;
            this.nHorizontalTags = nHorizontalTags;
            this.backGroundColor = backGroundColor;
            leftOffset = leftOffsetPercentual / 100 * sizeGraph.Width;
            bottomOffset = bottomOffsetPercentual / 100 * sizeGraph.Height;
            this.leftOffsetPercentual = leftOffsetPercentual / 100;
            this.bottomOffsetPercentual = bottomOffsetPercentual / 100;
            PercentualZoom = 1f;
            // The handlers dereference GlZoomTag and Graphs, which Configure creates on the first
            // Destination assignment.
            ZoomApplied += Multirender_ZoomApplied;
            PanApplied += Multirender_PanGesture;
        }

        /// <summary>
        /// Setting visibility resets the zoom factor to 1 and hides the zoom strip; the window
        /// stored on each series stays as it was last set.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                PercentualZoom = 1;
                if (GlZoomTag != null)
                    GlZoomTag.Visible = false;
            }
        }

        /// <summary>
        /// Pans move the zoom window only while zoomed in; at zoom 1 the window already covers the
        /// full width.
        /// </summary>
        private void Multirender_PanGesture(object sender, PanEventArgs e)
        {
            if (PercentualZoom <= 1)
                return;
            // The pan is doubled and converted with WToPerc, and negated so the window moves
            // opposite to the finger.
            float deltaholizontal = -WToPerc(e.horizontalPan * 2);
            RectangleF newdest = new RectangleF(new PointF(GlZoomTag.Destination.Left + deltaholizontal, 0), GlZoomTag.Destination.Size);
            // Keeps the window inside 0..1 without changing its width, e.g. width 0.5 moved to
            // left -0.1 is set to 0..0.5.
            if (newdest.Left < 0)
                newdest = new RectangleF(new PointF(0, 0), GlZoomTag.Destination.Size);
            if (newdest.Right > 1)
                newdest = new RectangleF(new PointF(1 - GlZoomTag.Destination.Width, 0), GlZoomTag.Destination.Size);
            GlZoomTag.Destination = newdest;
            // Every series gets the same window, so all plots stay aligned on the same horizontal
            // range.
            foreach (var item in Graphs)
            {
                item.PercentualStartZoom = GlZoomTag.Destination.Left;
                item.PercentualStopZoom = GlZoomTag.Destination.Right;
            }
            zoomorpanapplied = true;
        }

        /// <summary>
        /// Multiplies the accumulated zoom by the gesture's factor and resizes the window around
        /// the current one's middle.
        /// </summary>
        private void Multirender_ZoomApplied(object sender, ZoomEventArgs e)
        {
            // The setter clamps the product, e.g. 1.5 times 0.5 gives 0.75, which becomes 1 and
            // takes the else branch.
            PercentualZoom *= e.Zoom;
            if (PercentualZoom > 1)
            {
                float middlepos = GlZoomTag.Destination.Left + GlZoomTag.Destination.Width / 2;
                  float htag = 0.01f;
               
                // E.g. zoom 4 with the previous window 0..1 gives middle 0.5 and width 0.25, so
                // the window becomes 0.375..0.625.
                float wtag = 1 / PercentualZoom;
                GlZoomTag.Visible = true;
                // Keeps the window centred on its previous middle, moved back inside 0..1 as a pan
                // does.
                RectangleF newdest = new RectangleF(new PointF(middlepos - (wtag / 2), 0), new SizeF(wtag, htag));
                if (newdest.Left < 0)
                    newdest = new RectangleF(new PointF(0, 0), newdest.Size);
                if (newdest.Right > 1)
                    newdest = new RectangleF(new PointF(1 - wtag, 0), newdest.Size);
                GlZoomTag.Destination = newdest;
                foreach (var item in Graphs)
                {
                    item.PercentualStartZoom = GlZoomTag.Destination.Left;
                    item.PercentualStopZoom = GlZoomTag.Destination.Right;
                }
            }
            else
            {
                // Back at zoom 1 the strip is hidden and every series shows its full range.
                GlZoomTag.Visible = false;
                foreach (var item in Graphs)
                {
                    item.PercentualStartZoom = 0;
                    item.PercentualStopZoom = 1;
                }
            }
            zoomorpanapplied = true;
        }

        /// <summary>
        /// Regenerates every series' plot texture from its stored window. RefreshPlot writes the
        /// horizontal labels for the selected series and the next call overwrites them with this
        /// item's, so after the loop they show the last series until a later SetTouch rewrites
        /// them.
        /// </summary>
        void RefreshGraph()
        {
            foreach (var item in Graphs)
            {
                RefreshPlot(item);
                RefreshHorizontalTexts(item);
            }
            zoomorpanapplied = false;
        }

        /// <summary>
        /// Runs once, on the first Destination assignment after construction; the configured flag
        /// makes every later assignment only move the component.
        /// </summary>
        void Configure()
        {
            if (!initialized)
                return;
            if (configured)
                return;
            PercentualProjection = 0;
            DepthTestEnable = false;
            FrontFaceCulling = false;
            // Width over height, e.g. 800 by 400 gives 2; used to size the markers.
            aspectratio = (float)sizeGraph.Width / (float)sizeGraph.Height;
            Graphs = new List<ValuesPacket>();
            BitmapAndTexture bgimage = new BitmapAndTexture(GLGraphDomain.GenerateBackGroud(sizeGraph, backGroundColor, leftOffset, bottomOffset), Multirender);
            SetBitmatAndTexture(bgimage);
            // Plot width as a fraction, the component minus both side margins, e.g. 1 - 2 * 0.1 =
            // 0.8.
            _XplotGraphRatio = (1 - 2 * leftOffsetPercentual) / 1;
            _YplotGraphRatio = (1 - 2 * bottomOffsetPercentual) / 1;
         
            TouchMove += GLGraph_TouchMove;
            TouchBegan += GLGraph_TouchBegan;
            TouchUp += GLGraph_TouchUp;
            TouchOut += GLGraph_TouchOut;
            glVLine = new GLTransparent(Multirender);

            var imageconfiguredVertical = GLGraphDomain.ConfigurateVLine(glVLine, sizeGraph, bottomOffset, leftOffsetPercentual, bottomOffsetPercentual);

            BitmapAndTexture batvertical = new BitmapAndTexture(imageconfiguredVertical, Multirender);
            glVLine.SetBitmatAndTexture(batvertical);
            AddChild(glVLine);
            glHLine = new GLTransparent(Multirender);
            var imageconfiguredHorizontal = GLGraphDomain.ConfigurateHLine(glHLine, sizeGraph, leftOffset, leftOffsetPercentual, bottomOffsetPercentual);
            BitmapAndTexture bathorizontal = new BitmapAndTexture(imageconfiguredHorizontal, Multirender);
            glHLine.SetBitmatAndTexture(bathorizontal);
            AddChild(glHLine);

            // The zoom strip spans the full width at the bottom until a zoom narrows it; it starts
            // hidden.
            ConfigureHorizontalTag(out GlZoomTag);
            GlZoomTag.Destination = new RectangleF(0, 0, 1, 0.01f);
            var tagimage = UtilityDomain.GetFilledImage(new Size(5, 5), ColorFactory.FromColor(System.Drawing.Color.White));
            GlZoomTag.SetBitmatAndTexture(new BitmapAndTexture(tagimage, multirender));
            int currentgltextheight = (int)leftOffset;
            int bigger = (int)bottomOffset;
            #region horizontal text translation
            float v = 0;
            // Five labels split the plot width into four equal steps, e.g. margin 0.1 gives x =
            // 0.1, 0.3, 0.5, 0.7, 0.9, each centred on its x by ConfigurateHorizontalText; their
            // text is replaced by RefreshHorizontalTexts.
            float hstep = (1 - leftOffsetPercentual * 2) / 4;
            ConfigurateHorizontalText(out glH1, FontType.REGULAR, currentgltextheight, bigger, "0.0", bigger, new PointF(leftOffsetPercentual + 0 * hstep, v));
            ConfigurateHorizontalText(out glH2, FontType.REGULAR, currentgltextheight, bigger, "1.0", bigger, new PointF(leftOffsetPercentual + 1 * hstep, v));
            ConfigurateHorizontalText(out glH3, FontType.REGULAR, currentgltextheight, bigger, "2.0", bigger, new PointF(leftOffsetPercentual + 2 * hstep, v));
            ConfigurateHorizontalText(out glH4, FontType.REGULAR, currentgltextheight, bigger, "3.0", bigger, new PointF(leftOffsetPercentual + 3 * hstep, v));
            ConfigurateHorizontalText(out glH5, FontType.REGULAR, currentgltextheight, bigger, "4.0", bigger, new PointF(leftOffsetPercentual + 4 * hstep, v));
            #endregion
            #region vertical text translation
            float hvoffset = (leftOffsetPercentual) / 2f;
            float vvstep = (1 - bottomOffsetPercentual * 2) / 4;

            // Title label centred at the top margin, half the component wide; RefreshVerticalTexts
            // puts the selected series' name and colour on it.
            ConfigurateHorizontalText(out gltextHorizontal, FontType.REGULAR, (int)(sizeGraph.Width / 2f), (int)bottomOffset, "-", bottomOffset / 4f * 3, new PointF(0.5f, 1 - bottomOffsetPercentual));
            #endregion
            // The value labels on the left are four fifths of the left margin wide and centred in
            // that margin, at five heights spaced a quarter of the plot height apart from the
            // plot's bottom.
            currentgltextheight = (int)((leftOffset) / 5f * 4);
            ConfigurateHorizontalText(out glV1, FontType.REGULAR, currentgltextheight, bigger, "0.0", bigger, new PointF(hvoffset, bottomOffsetPercentual + 0 * vvstep));
            ConfigurateHorizontalText(out glV2, FontType.REGULAR, currentgltextheight, bigger, "1.0", bigger, new PointF(hvoffset, bottomOffsetPercentual + 1 * vvstep));
            ConfigurateHorizontalText(out glV3, FontType.REGULAR, currentgltextheight, bigger, "2.0", bigger, new PointF(hvoffset, bottomOffsetPercentual + 2 * vvstep));
            ConfigurateHorizontalText(out glV4, FontType.REGULAR, currentgltextheight, bigger, "3.0", bigger, new PointF(hvoffset, bottomOffsetPercentual + 3 * vvstep));
            ConfigurateHorizontalText(out glV5, FontType.REGULAR, currentgltextheight, bigger, "3.0", bigger, new PointF(hvoffset, bottomOffsetPercentual + 4 * vvstep));

            // One texture shared by the markers of all series that are not selected.
            batCircleDeselect = new BitmapAndTexture(GLGraphDomain.GenerateCircleDeselected(new Size(10, 10)), Multirender);
            float w = 0.04f;
            // The width fraction is divided by the aspect ratio and the height fraction is not, so
            // both come to the same pixels: with 800 by 400, 0.02 of 800 and 0.04 of 400 are both
            // 16.
            var h = w / aspectratio;
            sizeCircle = new SizeF(h, w);
            w = 0.02f;
            h = w / aspectratio;
            sizeCircleDeselected = new SizeF(h, w);
            configured = true;
        }

        /// <summary>
        /// The first assignment also builds all children through Configure.
        /// </summary>
        public override RectangleF Destination
        {
            get
            {
                return base.Destination;
            }
            set
            {
                base.Destination = value;
                Configure();
            }
        }

        /// <summary>
        /// Creates a hidden 10 by 10 marker child at deselected size; SetTouch later gives it its
        /// texture, position and visibility.
        /// </summary>
        private void ConfigureCircle(out GLTransparent glCircle)
        {
            glCircle = new GLTransparent(Multirender);
            var nulldim = new Size(10, 10);
            glCircle.Initialize(nulldim.Width, nulldim.Height, 0);
            glCircle.Visible = false;
            glCircle.Destination = new RectangleF(new PointF(0, 0), sizeCircleDeselected);
            glCircle.DepthTestEnable = false;
            glCircle.FrontFaceCulling = false;
            glCircle.PercentualProjection = 0;
            AddChild(glCircle);
        }

        /// <summary>
        /// Creates a hidden 10 by 10 child; Configure replaces the full-size destination set here
        /// with the bottom strip.
        /// </summary>
        private void ConfigureHorizontalTag(out GLTransparent glTag)
        {
            glTag = new GLTransparent(Multirender);
            var nulldim = new Size(10, 10);
            glTag.Initialize(nulldim.Width, nulldim.Height, 0);
            glTag.Visible = false;
            glTag.Destination = new RectangleF(new PointF(0, 0), new Size(1, 1));
            glTag.DepthTestEnable = false;
            glTag.FrontFaceCulling = false;
            glTag.PercentualProjection = 0;
            AddChild(glTag);
        }

        /// <summary>
        /// Iterates a copy because removing from Graphs while enumerating it would throw; each
        /// series' children are detached and its marker texture is queued for removal by
        /// Multirender.
        /// </summary>
        public void ClearGraph()
        {
            var list = new List<ValuesPacket>(Graphs);
            foreach (ValuesPacket item in list)
            {
                RemoveChild(item.glimageGraph);
                RemoveChild(item.glCircle);
                RemoveChild(item.gltextValue);
                RemoveChild(item.glShowHide);
                Graphs.Remove(item);
                Multirender.AddTextureToRemove(item.batCircle);
            }
        }

        /// <summary>
        /// Adding the same packet twice is ignored. The new packet becomes the selected one before
        /// its children are built.
        /// </summary>
        public void AddPlot(ValuesPacket valuespacket)
        {
            if (Graphs.Contains(valuespacket))
                return;
            Selectedvaluespacket = valuespacket;
            ConfigurateImageGraph(out valuespacket.glimageGraph, valuespacket);
            Graphs.Add(valuespacket);
            AddChild(valuespacket.glimageGraph);
            ConfigureCircle(out valuespacket.glCircle);
            // The marker texture is generated at the marker's own 10 by 10 size with the packet's
            // data.
            valuespacket.batCircle = new BitmapAndTexture(GLGraphDomain.GeneratePoint(new Size(valuespacket.glCircle.Width, valuespacket.glCircle.Height), valuespacket), Multirender);
            float veditingOffset = bottomOffsetPercentual / 2;
            // Stacks one button and label pair per series down the right margin: with
            // bottomOffsetPercentual 0.1 the first series, count 1, gets vtext 0.15 (button top at
            // 0.85, label at 0.8) and the second gets 0.25 (0.75 and 0.7).
            float vtext = veditingOffset * (1 + 2 * Graphs.Count);

            valuespacket.glShowHide = new GL2DButton(multirender);
            var buttonimage = GLGraphDomain.GenerateRect(new Size(showimage.Size.Width, showimage.Size.Height), valuespacket);

            var showimageinbutton = UtilityDomain.DrawCGImageInsideAnother(showimage, buttonimage);
            var hideimageinbutton = UtilityDomain.DrawCGImageInsideAnother(hideimage, buttonimage);

            valuespacket.batshow = new BitmapAndTexture(showimageinbutton, multirender);
            valuespacket.bathide = new BitmapAndTexture(hideimageinbutton, multirender);
            valuespacket.glShowHide.Initialize(showimage.Size.Width, showimage.Size.Height, 0);
            // The negative Y scale flips the button image vertically, as for the plot image.
            valuespacket.glShowHide.Scale = OTK.CreateVector3(1, -1, 1);
            valuespacket.glShowHide.SetBitmatAndTexture(valuespacket.batshow, false);
            // Placed at the start of the right margin, one margin wide and 1.3 bottom margins
            // tall, converted to fractions.
            valuespacket.glShowHide.Destination = new RectangleF(new PointF(1 - leftOffsetPercentual, 1 - vtext), new SizeF(WToPerc((int)leftOffset), HToPerc((int)(bottomOffset * 1.3))));
            AddChild(valuespacket.glShowHide);
            valuespacket.glShowHide.TouchUp += GlShowHide_TouchUp;

            vtext += veditingOffset;

            // Bold value readout in the series' colour, centred in the right margin half a step
            // below the button; SetTouch later moves it next to the crosshair.
            ConfigurateHorizontalText(out valuespacket.gltextValue, FontType.BOLD, (int)(leftOffset * 1.5), (int)(bottomOffset * 1.3), "0", leftOffset, new PointF(1 - leftOffsetPercentual / 2, 1 - vtext), 20, valuespacket.color);
            valuespacket.gltextValue.SpaceToAdd = 1;
            
            // Simulates a touch at the centre so the new series is picked, its labels filled in
            // and the crosshair and markers placed straight away.
            SetTouch(0.5f, 0.5f, true);
        }

        /// <summary>
        /// Finds the series owning the pressed button by reference and toggles it; hidden series
        /// are skipped by SelectNearestGraph, so touches can no longer select them.
        /// </summary>
        private void GlShowHide_TouchUp(object sender, TouchEventArgs e)
        {
            var item = Graphs.FirstOrDefault(v => v.glShowHide == sender);
            if (item == null)
                return;
            item.shown = !item.shown;
            if (item.shown)
                item.glShowHide.SetBitmatAndTexture(item.batshow, false);
            else
                item.glShowHide.SetBitmatAndTexture(item.bathide, false);
            item.glCircle.Visible = item.shown;
            item.glimageGraph.Visible = item.shown;
        }

        /// <summary>
        /// Packets not added through AddPlot are ignored. The texture is rebuilt at the plot
        /// image's pixel size.
        /// </summary>
        public void RefreshPlot(ValuesPacket valuespacket)
        {
            if (!Graphs.Contains(valuespacket))
                return;
            valuespacket.glimageGraph.SetBitmatAndTexture(new BitmapAndTexture(GeneratePlot(new Size(valuespacket.glimageGraph.Width, valuespacket.glimageGraph.Height), valuespacket), Multirender));
            RefreshHorizontalTexts(Selectedvaluespacket);
        }

        /// <summary>
        /// The plot image fills the plot area: its pixel size is the graph minus both margins on
        /// each axis, and its destination is the matching inner rectangle in fractions.
        /// </summary>
        private void ConfigurateImageGraph(out GLTransparent glimagegraph, ValuesPacket valpack)
        {
            glimagegraph = new GLTransparent(Multirender);
            glimagegraph.SetNBatToRetain(0, 2);
            glimagegraph.Initialize((int)(sizeGraph.Width - 2 * leftOffset), (int)(sizeGraph.Height - 2 * bottomOffset), 0);
            glimagegraph.Destination = new RectangleF(new PointF(leftOffsetPercentual, bottomOffsetPercentual), new SizeF(1 - 2 * leftOffsetPercentual, 1 - 2 * bottomOffsetPercentual));
            // Flips the image vertically; the same flip is used for the show/hide buttons.
            glimagegraph.Scale = OTK.CreateVector3(1, -1, 1);
            glimagegraph.FrontFaceCulling = true;
            glimagegraph.PercentualProjection = 0;
            glimagegraph.DepthTestEnable = false;
            glimagegraph.SetBitmatAndTexture(new BitmapAndTexture(GeneratePlot(new Size(glimagegraph.Width, glimagegraph.Height), valpack), Multirender));
        }

        /// <summary>
        /// Builds the path of plot points in pixels and stores it and the normalized samples on the
        /// packet, then has the domain render the image from the packet.
        /// </summary>
        private IImage GeneratePlot(Size size, ValuesPacket valuepacket)
        {
            List<PointF> pointsPath = new List<PointF>();
            // The new list is attached before it is filled, so the packet ends up holding the
            // complete path.
            valuepacket.pointsPath = pointsPath;
            // Touch handling reads this stored array in SelectNearestGraph and GetYPlotCoordinate,
            // so changed ListVvalues reach touches only after the next GeneratePlot.
            valuepacket.interpoletedValues = Utility.Interpolation(valuepacket.ListVvalues.ToArray(), 90);
            // Normalizes each sample to 0..1 between MinValue and MaxValue, e.g. 30 with Min 20
            // and Max 40 becomes 0.5; later hit tests and value labels rely on this range. With
            // Max equal to Min the samples lie on the baseline.
            double range = valuepacket.MaxValue == valuepacket.MinValue ? 1 : valuepacket.MaxValue - valuepacket.MinValue;
            valuepacket.interpoletedValues[0] = (valuepacket.interpoletedValues[0] - valuepacket.MinValue) / range;
            double y = valuepacket.interpoletedValues[0] * size.Height;
            pointsPath.Add(new PointF(0, (float)y));
            for (var i = 1; i < valuepacket.interpoletedValues.Length; i++)
            {
                valuepacket.interpoletedValues[i] = (valuepacket.interpoletedValues[i] - valuepacket.MinValue) / range;

                y = valuepacket.interpoletedValues[i] * size.Height;
                // Points are spaced evenly so the first sits at x 0 and the last at the full
                // width, e.g. 6 samples on width 500 land every 100 pixels.
                float xplane = ((float)size.Width / ((float)valuepacket.interpoletedValues.Length - 1)) * i;
                pointsPath.Add(new PointF(xplane, (float)y));

            }
            // Closes the path down to the baseline at the right edge.
            pointsPath.Add(new PointF(size.Width, 0));
            return GLGraphDomain.GeneratePlot(size, valuepacket);
        }

        void ConfigurateVerticalText(out GLText textVertical, int Width, int Height, string text, float sizeFont, PointF pos)
        {
            textVertical = new GLText(Width, Height, 0, FontType.MEDIUM, ColorFactory.FromArgb(255, 255, 255, 255), ColorFactory.FromArgb(0, 0, 0, 0), Multirender);
            SizeF textsize = new SizeF((float)Width / sizeGraph.Height, (float)Height / sizeGraph.Width);
            AddChild(textVertical);
            textVertical.Destination = new RectangleF(new PointF(pos.X, pos.Y), textsize);
            textVertical.PercentualProjection = 0;
            textVertical.Rotation = OTK.CreateVector3(0, 0, 90);
            textVertical.Scale = OTK.CreateVector3(1 / aspectratio, aspectratio, 1);
            textVertical.DepthTestEnable = false;
            textVertical.FrontFaceCulling = false; textVertical.SetText(text, 0);
            textVertical.Translation = OTK.CreateVector3(-textVertical.Destination.Width / 2, 0, 0);

        }

        /// <summary>
        /// Creates a text child whose pos.X is its horizontal centre; text defaults to white on a
        /// fully transparent background.
        /// </summary>
        void ConfigurateHorizontalText(out GLText2D textHorizontal, FontType FontType, int Width, int Height, string text, float sizeFont, PointF pos, int mincharcterslenght = 0, IColor color = null, IColor Backcolor = null)
        {
            if (color == null)
                color = ColorFactory.FromColor(System.Drawing.Color.White);
            if (Backcolor == null)
                Backcolor = ColorFactory.FromColor(System.Drawing.Color.FromArgb(0, 0, 0, 0));
            textHorizontal = new GLText2D(Width, Height, FontType, color, Backcolor, Multirender);
            textHorizontal.AlwaysOnTop = true;
            textHorizontal.PositionAfterDraw = PositionAfterDraw.CENTRAL;
            // Shifts left by half the label's width fraction, e.g. pos.X 0.5 with a width of 0.1
            // starts at 0.45.
            PointF midposition = new PointF(pos.X - WToPerc(Width) / 2, pos.Y);
            AddChild(textHorizontal);
            textHorizontal.InitialDestination = new RectangleF(midposition, new SizeF(WToPerc(Width), HToPerc(Height)));
            textHorizontal.Text = text;
        }

        /// <summary>
        /// Rebuilds the plots for any zoom or pan applied meanwhile, then refreshes crosshair and
        /// labels at the release point.
        /// </summary>
        void GLGraph_TouchUp(object sender, TouchEventArgs e)
        {
            RefreshGraph();
            SetTouch(e.x, e.y, true);
        }

        private void GLGraph_TouchOut(object sender, TouchEventArgs e)
        {
            SetTouch(e.x, e.y, true);
        }

        /// <summary>
        /// While dragging, labels are neither recomputed nor shown; only the crosshair and markers
        /// follow.
        /// </summary>
        private void GLGraph_TouchMove(object sender, TouchEventArgs e)
        {
            SetTouch(e.x, e.y, false);
        }

        void GLGraph_TouchBegan(object sender, TouchEventArgs e)
        {
            SetTouch(e.x, e.y, true);
        }
        /// <summary>
        /// Series last selected by a touch or added last; RefreshPlot uses it for the horizontal
        /// labels.
        /// </summary>
        ValuesPacket Selectedvaluespacket;

        /// <summary>
        /// Takes a touch in component fractions, picks the nearest shown series at that x and
        /// places the crosshair, markers and value labels. Touches that select nothing leave
        /// everything as it was.
        /// </summary>
        void SetTouch(float x, float y, bool refreshAxis)
        {
            Console.WriteLine($"touching {x} {y}");
            // Maps into plot space 0..1, e.g. margin 0.1 and ratio 0.8 turn x 0.5 into 0.5 and x
            // 0.1 into 0; points in the margins fall outside 0..1.
            float nx = (x - leftOffsetPercentual) / _XplotGraphRatio;
            float ny = (y - bottomOffsetPercentual) / _YplotGraphRatio;
            float ysel = ny;
            // ysel enters as the touch height and leaves as the chosen series' normalized value
            // there; it is left unchanged when no series is picked.
            var selectedgraph = SelectNearestGraph(nx, ny, ref ysel);
            var _ysel = ysel;
            // _ysel keeps the normalized value for the readout; ysel is mapped back to component
            // fractions for placement.
            ysel = ysel * _YplotGraphRatio + bottomOffsetPercentual;
            if (selectedgraph != null)
            {
                // Raises the selected plot above the other plots.
                selectedgraph.glimageGraph.SetMeOnTop();
                Selectedvaluespacket = selectedgraph;
                if (refreshAxis)
                {
                    RefreshHorizontalTexts(selectedgraph);
                    RefreshVerticalTexts(selectedgraph);
                }

                if (x < leftOffsetPercentual || x > (1 - leftOffsetPercentual))
                {
                    glHLine.Visible = false;
                    glVLine.Visible = false;
                }
                else
                {
                    glHLine.Visible = true;
                    // Lines are centred on the selected point: the horizontal one at the series'
                    // height, the vertical one at the touch x.
                    glHLine.Destination = new RectangleF(new PointF(leftOffsetPercentual, ysel - glHLine.Destination.Size.Height / 2), glHLine.Destination.Size);
                    glVLine.Visible = true;
                    glVLine.Destination = new RectangleF(new PointF(x - glVLine.Destination.Size.Width / 2, bottomOffsetPercentual), glVLine.Destination.Size);
                    // The selected series uses its own larger marker, centred on the point; it is
                    // made visible only while the series is shown.
                    selectedgraph.glCircle.SetBitmatAndTexture(selectedgraph.batCircle, false);
                    selectedgraph.glCircle.Destination = new RectangleF(new PointF(x - sizeCircle.Width / 2, ysel - sizeCircle.Height / 2), sizeCircle);
                    if (selectedgraph.shown)
                        selectedgraph.glCircle.Visible = true;
                    selectedgraph.gltextValue.Forecolor = selectedgraph.color;
                    // The readout starts at the vertical line's left edge and, from x 0.5 onward,
                    // is shifted left by its own width so it stays inside the graph.
                    selectedgraph.gltextValue.InitialDestination = new RectangleF(new PointF(glVLine.Destination.X - (x < .5 ? 0 : selectedgraph.gltextValue.InitialDestination.Size.Width), selectedgraph.gltextValue.InitialDestination.Y), selectedgraph.gltextValue.InitialDestination.Size);
                    // Turns the normalized value back into data units, e.g. Min 20, Max 40 and 0.5
                    // give 30, rounded to two decimals.
                    if (refreshAxis)
                        selectedgraph.gltextValue.Text = Math.Round(selectedgraph.MinValue + _ysel * (selectedgraph.MaxValue - selectedgraph.MinValue), 2) + " " + selectedgraph.unit;
                    selectedgraph.gltextValue.Visible = refreshAxis;
                }

                // Every marker and both lines are raised each pass, so they end above the plot
                // images.
                foreach (ValuesPacket item in Graphs)
                {
                    item.glCircle.SetMeOnTop();
                    glHLine.SetMeOnTop();
                    glVLine.SetMeOnTop();
                    if (item != selectedgraph)
                    {
                        // Other series get the shared small marker at their own value for the same
                        // x, and readouts computed the same way as the selected one.
                        item.glCircle.SetBitmatAndTexture(batCircleDeselect, false);
                        // nx is in 0..1 here, since a series was selected only if
                        // SelectNearestGraph accepted it.
                        float yselconj = GetYPlotCoordinate(nx, item);
                        float _yselconj = yselconj;
                        yselconj = yselconj * _YplotGraphRatio + bottomOffsetPercentual;
                        item.glCircle.Destination = new RectangleF(new PointF(x - sizeCircleDeselected.Width / 2, yselconj - sizeCircleDeselected.Height / 2), sizeCircleDeselected);
                        if (item.shown)
                            item.glCircle.Visible = true;
                        item.gltextValue.Forecolor = item.color;

                        // Uses the selected readout's width for the shift so all readouts line up
                        // on the same side of the vertical line.
                        item.gltextValue.InitialDestination = new RectangleF(new PointF(glVLine.Destination.X - (x < .5 ? 0 : selectedgraph.gltextValue.InitialDestination.Size.Width), item.gltextValue.InitialDestination.Y), item.gltextValue.InitialDestination.Size);
                        if (refreshAxis)
                            item.gltextValue.Text = Math.Round(item.MinValue + _yselconj * (item.MaxValue - item.MinValue), 2) + " " + item.unit;
                        item.gltextValue.Visible = refreshAxis;
                    }
                }
                // Readouts are raised last so they stay above markers and lines.
                foreach (var item in Graphs)
                    item.gltextValue.SetMeOnTop();
            }
        }
        /// <summary>
        /// Fills the five bottom labels for a series, either as elapsed times or as values in the
        /// horizontal unit; null leaves them as they are.
        /// </summary>
        void RefreshHorizontalTexts(ValuesPacket actual)
        {
            if (actual == null)
                return;
            // Elapsed time is shown as mm:ss by adding each entry's offset from StartTime to
            // DateTime.MinValue, e.g. start 10:00:00 and entry 10:02:30 give 02:30. At least five
            // entries are needed, and none may precede StartTime, since adding a negative span to
            // DateTime.MinValue throws.
            if (actual.ListHvaluesTimes != null)
            {
                List<DateTime> Listtimes = actual.ListHvaluesTimes;
                string time1 = "", time2 = "", time3 = "", time4 = "", time5 = "";
                var Base = DateTime.MinValue;
                Base = Base.Add(Listtimes[0] - actual.StartTime);
                time1 = Base.ToString("mm:ss");
                Base = DateTime.MinValue;
                Base = Base.Add(Listtimes[1] - actual.StartTime);
                time2 = Base.ToString("mm:ss");
                Base = DateTime.MinValue;
                Base = Base.Add(Listtimes[2] - actual.StartTime);
                time3 = Base.ToString("mm:ss");
                Base = DateTime.MinValue;
                Base = Base.Add(Listtimes[3] - actual.StartTime);
                time4 = Base.ToString("mm:ss");
                Base = DateTime.MinValue;
                Base = Base.Add(Listtimes[4] - actual.StartTime);
                time5 = Base.ToString("mm:ss");
                glH1.Text = time1;
                glH2.Text = time2;
                glH3.Text = time3;
                glH4.Text = time4;
                glH5.Text = time5;
            }
            else
            {
                // Horizontal values are resampled to five points, one per label, when their count
                // differs.
                if (actual.ListHvalues.Count != 5)
                    actual.ListHvalues = new List<double>(Utility.Interpolation(actual.ListHvalues.ToArray(), 5));
                // The resampled list replaces the packet's own, so later calls skip the
                // resampling; values are rounded to whole numbers.
                var nList = actual.ListHvalues;
                glH1.Text =Math.Round(nList[0],0)+" "+actual.horizontalunit;
                glH2.Text = Math.Round(nList[1], 0) + " " + actual.horizontalunit;
                glH3.Text = Math.Round(nList[2], 0) + " " + actual.horizontalunit;
                glH4.Text = Math.Round(nList[3], 0) + " " + actual.horizontalunit;
                glH5.Text = Math.Round(nList[4], 0) + " " + actual.horizontalunit;
            }
        }

        /// <summary>
        /// Fills the five left labels with evenly spaced values from Min to Max and puts the
        /// series' name and colour on the title label.
        /// </summary>
        void RefreshVerticalTexts(ValuesPacket actual)
        {
            if (actual == null)
                return;
            // A quarter of the range, e.g. Min 0 and Max 100 give labels 0, 25, 50, 75, 100.
            float Tvalue = (float)(actual.MaxValue - actual.MinValue) / 4f;
            // Stepping starts from the rounded minimum, so with Min 10.6 the labels start at 11
            // and each step adds the unrounded quarter.
            double value = Math.Round(actual.MinValue, 0);

            gltextHorizontal.PositionAfterDraw = PositionAfterDraw.CENTRAL;
            gltextHorizontal.BorderColor = actual.color;
            gltextHorizontal.TextBorder = actual.ValueName.ToString();
            glV1.Text = Math.Round(value, 0) + " " + actual.unit;
            value += Tvalue;
            glV2.Text = Math.Round(value, 0) + " " + actual.unit;
            value += Tvalue;
            glV3.Text = Math.Round(value, 0) + " " + actual.unit;
            value += Tvalue;
            glV4.Text = Math.Round(value, 0) + " " + actual.unit;
            value += Tvalue;
            glV5.Text = Math.Round(value, 0) + " " + actual.unit;

        }

        /// <summary>
        /// Returns the shown series whose value at nx is closest to ny, or null when nx is outside
        /// 0..1 or nothing is shown; ysel receives the winning value.
        /// </summary>
        private ValuesPacket SelectNearestGraph(float nx, float ny, ref float ysel)
        {
            if (nx < 0)
                return null;
            if (nx > 1)
                return null;
            ValuesPacket value = null;
            var mindif = 100000f;
            // Only shown series take part; ties keep the earlier series because the comparison is
            // strict.
            var visiblegraphs = Graphs.Where(item => item.shown == true);
            foreach (var item in visiblegraphs)
            {
                // Truncates to a sample index, e.g. 90 samples and nx 0.5 give 44.5, read as index
                // 44; nx 1 reads the last sample.
                var p = nx * (item.interpoletedValues.Length - 1);
                var _ny = (float)item.interpoletedValues[(int)p]; //sono normalizate
                if (Math.Abs(_ny - ny) < mindif)
                {
                    value = item;
                    mindif = Math.Abs(_ny - ny);
                    ysel = _ny;
                }
            }
            return value;

        }

       
        /// <summary>
        /// Reads a series' normalized value at nx with the same truncated index as
        /// SelectNearestGraph; nx must already lie in 0..1.
        /// </summary>
        private float GetYPlotCoordinate(float nx, ValuesPacket vp)
        {
            var p = nx * (vp.interpoletedValues.Length - 1);

            var ny = (float)vp.interpoletedValues[(int)p]; //sono normalizate
            return ny;
        }


    }

    /// <summary>
    /// Holds one slider entry: its texture, the path it came from and its title.
    /// </summary>
    public struct ImageSliderItem
    {
        public string path;
        public BitmapAndTexture bat;
        public string title;
        public ImageSliderItem(BitmapAndTexture bat, string path,string title)
        {
            this.path = path;
            this.bat = bat;
            this.title = title;
        }
    }
    /// <summary>
    /// Returns a window of nreturningelements consecutive elements starting at startingindex,
    /// wrapping past the end, and moves that start by one in either direction. The list is kept by
    /// reference, so changes to it show up in later calls.
    /// </summary>
    class CircularArray<T>
    {
        List<T> elements;
        int startingindex;
        int nreturningelements;
        public CircularArray(List<T> Elements , int startingindex,int nreturningelements)
        {
            this.startingindex = startingindex;
            this.nreturningelements = nreturningelements;
            this.elements = Elements;
            
        }
        /// <summary>
        /// Moves the start one forward, wrapping to 0: with 4 elements, start 3 becomes 0.
        /// </summary>
        public T[] GetNext()
        {
            startingindex++;
            if (startingindex > elements.Count - 1)
                startingindex = 0;
            return GetActual();
        }
        /// <summary>
        /// Moves the start one back, wrapping to the last index: start 0 becomes Count - 1.
        /// </summary>
        public T[] GetPrevious()
        {
            startingindex--;
            if (startingindex < 0)
                startingindex = elements.Count - 1;
            return GetActual();
        }
        /// <summary>
        /// E.g. elements A, B, C, D with start 3 and 2 to return give D, A; a window longer than
        /// the list repeats elements.
        /// </summary>
        public T[] GetActual()
        {
            var startingindexlocal = startingindex;
            var toreturnarray = new T[nreturningelements];
            for (int i = 0; i < toreturnarray.Length; i++)
            {
                toreturnarray[i] = elements[startingindexlocal++];
                if (startingindexlocal > elements.Count - 1)
                    startingindexlocal = 0;
            }
            return toreturnarray;
        }
    }
}
