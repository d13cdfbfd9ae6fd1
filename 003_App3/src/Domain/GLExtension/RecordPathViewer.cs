/*
 * Shows recorded tracks as pages of stacked graphs, one track per graph, each plotting altitude,
 * slope and speed against distance. The constructor lays out the graphs and a top strip with
 * previous, next and exit buttons, and prepares grow-in animations. AddToMR puts everything on the
 * shared IMultiRender and starts the button animation. SetRecordedPaths turns each track into
 * three value packets and draws page 0. After that, the prev and next buttons cycle pages through
 * DrawPage, which refills the graphs and replays the animation on the filled ones.
 */
using GLRendering.GLComponents;
using MvvmCross;
using System.Collections.Generic;

namespace App3.Domain.GLExtension
{
    public class RecordPathViewer
    {
        GLRendering.GLComponents.Interfaces.IUtilityDomain UtilityDomain;
        App3.Serializable.RecordedPathList recpathlist;

        /// <summary>
        /// Holds the three prepared plot packets of one track, so paging hands ready packets to the
        /// graphs instead of recomputing them.
        /// </summary>
        private class GLRecordPathViewerElement { 
           public App3.Serializable.RecordedPath rp;
           public GLRendering.GLComponents.ValuesPacket valuesPacketSpeed;
           public GLRendering.GLComponents.ValuesPacket valuesPacketAltitude;
           public GLRendering.GLComponents.ValuesPacket valuesPacketPendence;
        }

        /// <summary>
        /// One entry per track, in list order; DrawPage indexes it by page and graph slot.
        /// </summary>
        GLRecordPathViewerElement[] recelements ;


        int nElements = 0;
        int nPages = 0;
        /// <summary>
        /// Zero-based page shown, kept between 0 and nPages - 1, or at 0 when there are no pages.
        /// </summary>
        int actualPage = 0;

        GL2DButton exitButton;
        GL2DButton backgroundsButton;
        GLGraph[] glGrahs;

        /// <summary>
        /// One list per graph slot, holding the grow-in animations of that graph's children; it is
        /// built once and re-queued on scaleanim each time the slot is filled.
        /// </summary>
        List<GLRotoTranslationAnimation.MyGLAnim>[] glGraphAnim;
        IMultiRender multirender;

        GL2DButton buttonnext;
        GL2DButton buttonprev;
        GLRotoTranslationAnimation scaleanim;

        public RecordPathViewer(
            BitmapAndTexture exit,
            BitmapAndTexture prev,
            BitmapAndTexture next,
            int SourceWidth,
            int SourceHeight,
            int ngraphsXPage,
            TouchEventHandler exitpressed,
            IMultiRender multirender)
        {

            UtilityDomain = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IUtilityDomain>();

            scaleanim = new GLRotoTranslationAnimation(10,0.02f);
 
            this.multirender = multirender;

            glGrahs = new GLGraph[ngraphsXPage];

            glGraphAnim = new List<GLRotoTranslationAnimation.MyGLAnim>[ngraphsXPage];

            // rsp is the height of the button strip in normalized device units, where the screen
            // spans 2, from -1 to 1.
            float rsp = 0.15f;
            // Graph height splits what is left after the navigation bar and the button strip; with
            // 2 graphs, a bar of 0.1 and rsp 0.15, gh = (2 - 0.1 - 0.15) / 2 = 0.875.
            float gh = (2.0f - multirender.NavigationBarSizeperc() - rsp) / ngraphsXPage;
            // Button width is the strip height divided by the width to height ratio, so the
            // horizontal size follows the screen aspect.
            float d = rsp / multirender.WidthHeightRatio;
            float padding = 0.1f;
            
            float py = -1;

            

            for (int i = 0; i < glGrahs.Length; i++)
            {

                glGraphAnim[i] = new List<GLRotoTranslationAnimation.MyGLAnim>();

                glGrahs[i] = new GLGraph(4, new System.Drawing.Size(SourceWidth, SourceHeight / (glGrahs.Length)), ProjectUtility.GetDarkGrayBackColor(), (multirender.WidthHeightRatio < 1) ? 14 : 7,10, multirender);
                // Slot 0 is placed highest and the last slot sits on the screen bottom at -1; in
                // the example above, slot 0 starts at -0.125 and slot 1 at -1.
                glGrahs[i].Destination = new System.Drawing.RectangleF(-1.0f, -1.0f + gh*((glGrahs.Length-1)-i), 2.0f, gh);
                glGrahs[i].TouchPropagate = false;
                py += gh;
                
                
               // Each child of the graph starts at a tenth of its size, offset onto the graph's
               // centre point, and grows back into place, so the graph appears to unfold from its
               // middle.
               foreach( GLBase gb in glGrahs[i].ChildTree) glGraphAnim[i].Add(new GLRotoTranslationAnimation.MyGLAnim() { gb= gb,
                    InitialScale=ProjectUtility.OTK.CreateVector3(0.1f,0.1f,0.1f),
                    FinalScale=ProjectUtility.OTK.CreateVector3(1.0f,1.0f,1.0f),
                    InitialTranslation= glGrahs[i].MediumPoint.Sub(gb.MediumPoint),
                    FinalTranslation = ProjectUtility.OTK.CreateVector3(0, 0, 0) });
            }

            // The top of graph 0 (Y plus height) is where the button strip starts; in the example
            // that is -0.125 + 0.875 = 0.75, so the strip covers 0.75 to 0.9 and the rest is left
            // for the navigation bar.
            float py1 = glGrahs[0].Destination.Bottom;



            // A flat dark gray texture stretched across the full width behind the buttons forms
            // the strip background.
            BitmapAndTexture tn = new BitmapAndTexture(
                    UtilityDomain.GetFilledImage(new System.Drawing.Size(10, 10), ProjectUtility.GetDarkGrayBackColor()), multirender);

            backgroundsButton = new GL2DButton(multirender);
            backgroundsButton.Initialize(tn.width,tn.height,0);
            backgroundsButton.Destination = new System.Drawing.RectangleF(-1.0f, py1, 2.0f, rsp);
            backgroundsButton.SetBitmatAndTexture(tn,true);
         

             exitButton = new GL2DButton(multirender);
            exitButton.Initialize(exit.width, exit.height, 0);
            // Exit sits at the right edge, inset by padding.
            exitButton.Destination = new System.Drawing.RectangleF(1.0f - d - padding, py1, d, rsp);
            exitButton.SetBitmatAndTexture(exit);
            exitButton.TouchUp += exitpressed;
            scaleanim.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim() { gb = exitButton,
                InitialScale = ProjectUtility.OTK.CreateVector3(0.1f, 0.1f, 0.1f),
                FinalScale = ProjectUtility.OTK.CreateVector3(1.0f, 1.0f, 1.0f) });

            buttonnext = new GL2DButton(multirender);
            buttonnext.Initialize(next.width, next.height, 0);
            // Prev starts at -1 + padding, and next follows it one button width and one more
            // padding later.
            buttonnext.Destination = new System.Drawing.RectangleF(-1.0f + 2.0f * padding + d, py1, d, rsp);
            buttonnext.SetBitmatAndTexture(next);
            buttonnext.TouchPropagate = false;
            buttonnext.TouchUp += Buttonnext_TouchUp;
            scaleanim.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim()
            {
                gb = buttonnext,
                InitialScale = ProjectUtility.OTK.CreateVector3(0.1f, 0.1f, 0.1f),
                FinalScale = ProjectUtility.OTK.CreateVector3(1.0f, 1.0f, 1.0f)
            });


            buttonprev = new GL2DButton(multirender);
            buttonprev.Initialize(prev.width, prev.height, 0);
            buttonprev.Destination = new System.Drawing.RectangleF(-1.0f + padding, py1, d, rsp);
            buttonprev.SetBitmatAndTexture(prev);
            buttonprev.TouchUp += Buttonprev_TouchUp;
            buttonprev.TouchPropagate = false;
            scaleanim.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim()
            {
                gb = buttonprev,
                InitialScale = ProjectUtility.OTK.CreateVector3(0.1f, 0.1f, 0.1f),
                FinalScale = ProjectUtility.OTK.CreateVector3(1.0f, 1.0f, 1.0f)
            });


        }
        /// <summary>
        /// Registers the strip and buttons, then the graphs. It raises the graphs first and the
        /// background and buttons after them, so the buttons are raised after the strip they sit
        /// on. Then it starts the button grow-in.
        /// </summary>
        public void AddToMR()
        {
            multirender.AddBaseRender(backgroundsButton);
            multirender.AddBaseRender(exitButton);
            multirender.AddBaseRender(buttonprev);
            multirender.AddBaseRender(buttonnext);
            foreach (GLGraph g in glGrahs) multirender.AddBaseRender(g);


            foreach (GLGraph g in glGrahs) multirender.SetOnTop(g);
            multirender.SetOnTop(backgroundsButton);
            multirender.SetOnTop(exitButton);
            multirender.SetOnTop(buttonprev);
            multirender.SetOnTop(buttonnext);

            scaleanim.Start();

        }

        public void RemoveFromMR()
        {
            backgroundsButton.RemoveFromMR();
            exitButton.RemoveFromMR();
            buttonprev.RemoveFromMR();
            buttonnext.RemoveFromMR();
            foreach (GLGraph g in glGrahs) g.RemoveFromMR();
        }

        private void Buttonnext_TouchUp(object sender, TouchEventArgs e)
        {
            NextPage();
        }
        private void Buttonprev_TouchUp(object sender, TouchEventArgs e)
        {
            PrevPage();
        }

        /// <summary>
        /// Builds the per-track packets and resets to page 0; each title starts with the 1-based
        /// index, so the third track gets 3th.
        /// </summary>
        public void SetRecordedPaths(App3.Serializable.RecordedPathList recpathlist)
        {

            recelements = new GLRecordPathViewerElement[recpathlist.size()];

            for (int i = 0; i < recelements.Length; i++)
            {
                var rp = recpathlist.GetAt(i);
                var elevations= rp.GetAltitudes();
                var pendence = ProjectUtility.GetPendenzeFromElevations(rp.GetAllSpeedsAndPos());
                var pendencelist = new List<double>(pendence);
                var rpmaxalt = rp.GetMaxAltitude().altitude;
                var rpmaxminaltitude = rp.GetMinAltitude().altitude;
                // Gives the altitude axis headroom of a quarter of the track's own range: max 500
                // and min 300 give a top of 550. The bottom uses the minimum over all tracks, so
                // every altitude graph shares one floor.
                var rpmaxelevation = rpmaxalt + (rpmaxalt - rpmaxminaltitude) / 4;
                // Every packet spans x from 0 to the track's distance. Speed tops out at 1.5 times
                // the fastest speed over all tracks, so 40 km/h gives 60. Slope is fixed to the
                // range 0 to 100 percent.
                recelements[i] = new GLRecordPathViewerElement() { rp = rp,
                    valuesPacketAltitude = new ValuesPacket(string.Format((i + 1).ToString() + "th " + sqlite.DBLanguageWrapper.Translate("Track") + ": {0}, {1}", rp.pathName, sqlite.DBLanguageWrapper.Translate("Altitude")), "", "m", "m",
                        ProjectUtility.GetBlueGraphColor(),
                        new List<double>(elevations), new List<double> { 0, rp.GetDistanceTraveled() }, null, rpmaxelevation,recpathlist.GetTotalMinAltitude()),
                    valuesPacketSpeed = new ValuesPacket(string.Format((i + 1).ToString() + "th " + sqlite.DBLanguageWrapper.Translate("Track") + ": {0}, {1}", rp.pathName, sqlite.DBLanguageWrapper.Translate("Speed")), "", "km/h", "m",
                        ProjectUtility.GetRedGraphColor(),
                        new List<double>(rp.GetSpeeds()), new List<double> { 0, rp.GetDistanceTraveled() }, null, (recpathlist.GetTotalMaxSpeed())*3/2, recpathlist.GetTotalMinSpeed()),
                    valuesPacketPendence = new ValuesPacket(string.Format((i + 1).ToString() + "th " + sqlite.DBLanguageWrapper.Translate("Track") + ": {0}, {1}", rp.pathName, sqlite.DBLanguageWrapper.Translate("Slope")), "", "%", "m",
                        ProjectUtility.GetGreenGraphColor(),
                        pendencelist, new List<double> { 0, rp.GetDistanceTraveled() }, null, 100.0, 0) };
            }

            this.recpathlist = recpathlist;

            nElements = recpathlist.size();

            // Ceiling division: 5 tracks with 2 graphs per page gives (5 + 1) / 2 = 3 pages. An
            // empty list gives 0 pages, and paging then stays on page 0.
            nPages = (nElements + glGrahs.Length - 1) / glGrahs.Length;
            actualPage = 0;
            // DrawPage reads recelements and nPages, so it runs only after both are set above.
            DrawPage();
        }


        private void NextPage()
        {
            // Wraps forward: with 3 pages, page 2 goes to 0; with no pages, the check 1 > -1 also
            // sends it back to 0.
            actualPage++;
            if (actualPage > nPages-1)
            {
                actualPage = 0;
            }
            DrawPage();

        }
        private void PrevPage()
        {
            // Wraps backward: from page 0 it goes to the last page, e.g. 2 of 3; Math.Max keeps it
            // at 0 when there are no pages.
            actualPage--;
            if (actualPage < 0)
            {
                actualPage = System.Math.Max(nPages-1, 0);
            }
            DrawPage();
        }

        private void DrawPage()
        {
            // Drops the queued animation entries first, so only the slots filled on this page are
            // queued before Start.
            scaleanim.ClearGLBases();

            for (int i = 0; i < glGrahs.Length; i++)
            {
         
                // Track index for this slot: page 2 with 2 slots gives 4 and 5. With 5 tracks,
                // slot 1 gets 5, which is out of range, so that graph is hidden.
                var recelementpnt= actualPage * glGrahs.Length + i;
                glGrahs[i].ClearGraph();
                if (recelementpnt < recelements.Length)
                {
                   glGrahs[i].Visible = true;
                     
                   glGrahs[i].AddPlot(recelements[recelementpnt].valuesPacketAltitude);
                   glGrahs[i].AddPlot(recelements[recelementpnt].valuesPacketPendence);
                   glGrahs[i].AddPlot(recelements[recelementpnt].valuesPacketSpeed);
                   
                   foreach (GLRotoTranslationAnimation.MyGLAnim b in glGraphAnim[i]) scaleanim.AddGLAnim(b);
                }
                else 
                glGrahs[i].Visible = false;
            }

            scaleanim.Start();
        }

    }
}
