/*
 * Shows a route as a sliding panel with a title and one image row per path. The constructor loads
 * five background images and sets up the title text. SetItinerary clears the rows, rebuilds one
 * row per path through AddPath, and rewrites the title with the summed length in metres. AddPath
 * picks a background by path type, draws a numbered name label and a length and altitude line onto
 * it, and turns the result into a texture for a one-column sub panel.
 */
using System.Collections.Generic;
using System.Drawing;
using App3.Domain.sqlite;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;

namespace App3.Domain.GLExtension
{
    public  class GLItineraryViewer : GLSliderPanel
    {
        GLText gltitle;
        IImage red, blue, black,segg,skilift;
        public List<Path> listpathItinerary;

        public GLItineraryViewer(BitmapAndTexture background, float wperc, float hperc, float wsubperc,  float hsubperc, BitmapAndTexture[] buttonbitmaps, TouchEventHandler[] buttonevents,
            IMultiRender multirender) : base(background, wperc, hperc, wsubperc,hsubperc, buttonbitmaps, buttonevents, multirender)
        {
            red = ProjectUtility.LoadImageFromBundle("itineraryred.png");
            blue = ProjectUtility.LoadImageFromBundle("itineraryblue.png");
            black =  ProjectUtility.LoadImageFromBundle("itineraryblack.png");
            segg = ProjectUtility.LoadImageFromBundle("itinerarysegg.png");
            skilift = ProjectUtility.LoadImageFromBundle("itinerarysl.png");
            gltitle = new GLText(Width / 2, Height / 10, 4, FontType.HeveticaNeue, GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromRGBA(0, 0, 0, 0), Multirender);
            gltitle.SetBorderParameters(3f, ProjectUtility.GetBlueGraphColor());
            gltitle.PositionAfterDraw = PositionAfterDraw.PercentualDestination;
            gltitle.PercentualProjection = 0;
            // The destination is in fractions of the panel (PercentualDestination): x 0.05, y 1,
            // width 0.55 and height hmenupanel.
            gltitle.Destination = new RectangleF(0.05f, 1, 0.55f, hmenupanel);
            gltitle.DepthTestEnable = false;
            gltitle.FrontFaceCulling = false;
            AddChild(gltitle);
            gltitle.SetStringInGlTextStroked(DBLanguageWrapper.Translate("My route", 10000),10,"");
        }

        public void SetItinerary(List<Path> listpathItinerary)
        {
            this.listpathItinerary = listpathItinerary;
            CleanSubPanels();
            // Sums the lengths of all paths; for example, paths of 350 m and 1200 m show 1550 m in
            // the title.
            float m = 0;
            foreach(Path p in listpathItinerary)
            {
                m += p.GetLenghtInMeters();
                AddPath(p);
            }
            gltitle.SetStringInGlTextStroked(string.Format("{0}: {1} m", DBLanguageWrapper.Translate("My route, Lenght", 10000),m)
                , 10, "");
        }

        public List<Path> GetItinerary()
        {
            // Returns the list passed to SetItinerary, or null if SetItinerary has not been
            // called.
            return listpathItinerary;
        }

        void AddPath(Path path)
        {
            IImage img = null;
            // Both cable types share one image, and a type with no case leaves img null.
            switch (path.GetTipoPercorso())
            {
                case Percorso.PISTABLUE:
                    img = blue;
                    break;
                case Percorso.PISTANERA:
                    img=black;
                    break;
                case Percorso.PISTAROSSA:
                    img = red;
                    break;
                case Percorso.FUNIVIA:
                case Percorso.SEGGIOVIA:
                    img = segg;
                    break;
                case Percorso.SKYLIFT:
                    img = skilift;
                    break;

            }

          
            // The row number is childCount + 1, so numbering follows the panel's current child
            // count.
            UtilityDomain.GenerateStrokedLabelsMaxWidth(860, 100, (childCount + 1) + ": " + path.GetName()
                , 4, FontType.HeveticaNeue, 100, 2, path.GetColorPath(),
                GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromRGBA(0, 0, 0, 0), out ILabel strokedLabels, out ILabel fillLabels);

            ILabel labelname = UtilityDomain.GenerateLabel(DBLanguageWrapper.Translate("Lenght", 10000) + ": " + path.GetLenghtInMeters() + " m " +
                DBLanguageWrapper.Translate("Altitude", 10000) + ": " + path.getFirstAltitude() + " m", 4, FontType.HeveticaNeue, 100
                , GLBase.ColorFactory.FromColor(Color.White), GLBase.ColorFactory.FromRGBA(0, 0, 0, 0));
            IImage nameImage = UtilityDomain.GetImageFromLabels(strokedLabels, fillLabels);
            float hheight = 100;
            // Labels are drawn at a fixed height of 100 with width taken from their aspect ratio,
            // so a 400 x 50 label becomes 200 x 100. The name goes at (339, 22) and the details at
            // (339, 171).
            float wwidth = hheight * nameImage.Size.Width / nameImage.Size.Height;
            img = UtilityDomain.DrawCGImageInsideAnother(img, nameImage, new RectangleF(339, 22, wwidth, hheight), true);
            IImage diffImage = UtilityDomain.GetImageFromLabel(labelname);
             wwidth = hheight * diffImage.Size.Width / diffImage.Size.Height;
            img = UtilityDomain.DrawCGImageInsideAnother(img, diffImage, new RectangleF(339, 171, wwidth, hheight), true);

            BitmapAndTexture bat = new BitmapAndTexture(img, Multirender, BitmapAndTexture.BATType.Small);
            this.AddSubPanelOneColumn(bat);



        }


    }
}
