/*
 * Shows a list of performance records as a table of text cells under eight header images, with one
 * row drawn in red and sortable columns. The constructor loads the header and arrow images and
 * derives the row height from the header's shape. SetPerformances stores the rows, sizes the grid,
 * draws it and hooks a touch handler on glbasetable[i, 0] for every i. Touching one of those cells
 * sorts the stored list by that cell's column and redraws. The base table calls GetCellImage per
 * cell: row zero returns a header image, other rows render text centred on black.
 */
using GLRendering.GLComponents;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace App3.Domain.GLExtension
{
    public class GLPerformanceTable : GLTable
    {

        BitmapAndTexture[] HeadersImages;
        GL2DButton glorderArrow;
        BitmapAndTexture batglorder1;
        BitmapAndTexture batglorder2;
        float fontsize;
        Dictionary<Statistics.PerformanceKey, Statistics.PerformanceItem> myPerformances;
        List<Dictionary<Statistics.PerformanceKey, Statistics.PerformanceItem>> listPerformances;
        public GLPerformanceTable(BitmapAndTexture background, float wperc, float hperc, float wsubperc, float hsubperc, BitmapAndTexture[] buttonbitmaps, TouchEventHandler[] buttonevents, IMultiRender multirender)
          : base(background, wperc, hperc, wsubperc, hsubperc, buttonbitmaps, buttonevents, multirender)
        {
            HeadersImages=new BitmapAndTexture[8];
            HeadersImages [0]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle(Statistics.PerformanceItem. HeaderImagesName [0]), multirender, BitmapAndTexture.BATType.FONT); 
            HeadersImages [1]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle (Statistics.PerformanceItem. HeaderImagesName [1]), multirender, BitmapAndTexture.BATType.FONT ); 
            HeadersImages[2] = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle(Statistics.PerformanceItem.HeaderImagesName[2]), multirender, BitmapAndTexture.BATType.FONT); 
            HeadersImages[3]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle (Statistics.PerformanceItem. HeaderImagesName [3]), multirender, BitmapAndTexture.BATType.FONT ); 
            HeadersImages[4]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle (Statistics.PerformanceItem. HeaderImagesName [4]), multirender, BitmapAndTexture.BATType.FONT ); 
			HeadersImages[5] = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle(Statistics.PerformanceItem.HeaderImagesName[5]), multirender, BitmapAndTexture.BATType.FONT); 
			HeadersImages[6]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle (Statistics.PerformanceItem. HeaderImagesName [6]), multirender, BitmapAndTexture.BATType.FONT ); 
            HeadersImages[7]= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle (Statistics.PerformanceItem. HeaderImagesName [7]), multirender, BitmapAndTexture.BATType.FONT);
            // Sub-cell height follows the width-to-height ratio of header 1, so cells keep the
            // header's proportions. For example, a 200x50 header gives a ratio of 4, and wsubperc
            // 0.125 becomes 0.03125 times WidthHeightRatio().
            float hwratio = (float)HeadersImages[1].width / HeadersImages[1].height;
            this.hsubperc = (wsubperc / hwratio) * WidthHeightRatio();
            batglorder1 = new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("upyellow.png"), multirender, BitmapAndTexture.BATType.FONT);
            batglorder2= new BitmapAndTexture(ProjectUtility.LoadImageFromBundle("downred.png"), multirender, BitmapAndTexture.BATType.FONT);

            glorderArrow = new GL2DButton(multirender);
            glorderArrow.Initialize(background.width, background.height,0);
            GLText2D title = new GLText2D((int)WFromPerc(1), (int)HFromPerc(hmenupanel*2), GLRendering.GLComponents.Interfaces.FontType.ARIAL, ProjectUtility.GetBlueGraphColor(), ProjectUtility.GetTransparentColor(), Multirender, null);
            AddChild(title);
			float delta = 0.05f;
            title.InitialDestination = new RectangleF(delta, 1f, 0.5f, hmenupanel);
            title.TextBorder = App3.Domain.sqlite.DBLanguageWrapper.Translate("Online Ranking", 10000);
        }

        public void SetPerformances(List<Dictionary<Statistics.PerformanceKey, Statistics.PerformanceItem>> listPerformances)
        {
            CleanSubPanels();
            this.listPerformances = listPerformances;
            int[] widths = new int[HeadersImages.Length];
            for (int i = 0; i < widths.Length; i++) widths[i]=HeadersImages[i].width;
            // One row for the headers plus one per record, all as tall as header 1.
            int[] heights = new int[listPerformances.Count+1];
            for (int i = 0; i < heights.Length; i++) heights[i] = HeadersImages[1].height;
            // A tenth of header 1's width, e.g. 200 gives 20, passed as both spacing arguments.
            int deltax = widths[1] / 10;
            fontsize = UtilityDomain.GetLabelFontSize(widths[0], heights[0], "XXXXXXXXXX", 2, GLRendering.GLComponents.Interfaces.FontType.ARIAL, heights[0]);
            // The last record is the one drawn in red; with an empty list the previous value
            // stays.
            if (listPerformances.Count > 0)
                myPerformances = listPerformances[listPerformances.Count - 1];

            // The grid must be sized before it is drawn and before glbasetable is read below.
            base.Initialize(widths, heights, deltax, deltax);
            DrawTableImage();
            for (int i = 0; i < glbasetable.GetLength(0); i++)
                glbasetable[i, 0].TouchUp += new TouchEventHandler(GLPerformanceTable_TouchUp);
        }

        /// <summary>
        /// Shared by all columns and flipped after each touch, so sorts alternate ascending and
        /// descending whichever column is touched.
        /// </summary>
        bool asc = true;
        void GLPerformanceTable_TouchUp(object sender, TouchEventArgs e)
        {
            // The arrow is taken off every hooked cell before it is added to the touched one, so
            // it shows on one cell at a time.
            for (int i = 0; i < glbasetable.GetLength(0); i++)
                glbasetable[i,0].RemoveChild(glorderArrow);
            float wperc = 0.5f;
            // The arrow is 0.5 of the cell tall and 0.5 divided by the cell's width-to-height
            // ratio wide, set at the right edge. A ratio of 4 gives the rectangle (0.875, -0.5,
            // 0.125, 0.5).
            float hperc = wperc / ((GLBaseCell)sender).WidthHeightRatio();
            glorderArrow.Destination = new RectangleF(1 - hperc, -wperc,  hperc,wperc);
            if (asc)
                glorderArrow.SetBitmatAndTexture(batglorder1, false, null);
            else
                glorderArrow.SetBitmatAndTexture(batglorder2, false, null);                
            ((GLBaseCell)sender).AddChild(glorderArrow);
            // The cell's column index doubles as the PerformanceKey. Column 0 sorts by text and
            // the other columns by number.
            int xcell = ((GLBaseCell)sender).xcell;
            if (asc)
            {
                if (xcell == 0)
                    listPerformances = listPerformances.OrderBy(item => item[(Statistics.PerformanceKey)xcell].StringValue).ToList();
                else
                    listPerformances = listPerformances.OrderBy(item => item[(Statistics.PerformanceKey)xcell].DoubleValue).ToList();
            }
            else
            {
                if (xcell == 0)
                    listPerformances = listPerformances.OrderByDescending(item => item[(Statistics.PerformanceKey)xcell].StringValue).ToList();
                else
                    listPerformances = listPerformances.OrderByDescending(item => item[(Statistics.PerformanceKey)xcell].DoubleValue).ToList();                    
            }
            // Cells are rebuilt from the reordered list, and only then is the direction flipped
            // for the next touch.
            CleanSubPanels();
            DrawTableImage();
            asc = !asc;
        }

        /// <summary>
        /// Row r above zero shows record r-1, because row zero holds the headers. The column index
        /// is cast to the PerformanceKey that picks the value.
        /// </summary>
        public override BitmapAndTexture GetCellImage(SizeF imagesize, int col, int row)
        {
            if (row == 0)
                return HeadersImages[col];
            else
            {
                string stringtodisplay;
                Statistics.PerformanceKey p = (Statistics.PerformanceKey)col;
                stringtodisplay = listPerformances[row-1][p].StringToDisplay;
                GLComponents.Interfaces.IColor text_color = GLBase.ColorFactory.FromColor(Color.White);
                // The dictionaries are compared by reference, so the red row follows the same
                // record object after sorting.
                if (myPerformances == listPerformances[row - 1])
                    text_color = GLBase.ColorFactory.FromColor(Color.Red);
				GLRendering.GLComponents.Interfaces.ILabel label_title = UtilityDomain.GetLabelWithFontSize(stringtodisplay, 2, GLRendering.GLComponents.Interfaces.FontType.ARIAL, fontsize, text_color, GLBase.ColorFactory.FromRGBA(0, 0, 0, 0));		
				GLRendering.GLComponents.Interfaces.IImage labelimage = UtilityDomain.GetImageFromLabel(label_title);
                GLRendering.GLComponents.Interfaces.IImage image_back = UtilityDomain.GetFilledImage(new Size((int)imagesize.Width, (int)imagesize.Height), GLBase.ColorFactory.FromColor(Color.Black));				
				// The label is centred by offsetting it half the size difference. A 200x50 back
				// and a 120x30 label put it at (40, 10).
				GLRendering.GLComponents.Interfaces.IImage back_label = UtilityDomain.DrawCGImageInsideAnother(image_back, labelimage, new RectangleF(new PointF((image_back.Size.Width - labelimage.Size.Width) / 2f, (image_back.Size.Height - labelimage.Size.Height) / 2f), new SizeF(labelimage.Size.Width, labelimage.Size.Height)),false);
                // Only the intermediate images are disposed; the composed image is wrapped and
                // returned to the caller.
                labelimage.Dispose();
                image_back.Dispose();
                return new BitmapAndTexture(back_label, Multirender, BitmapAndTexture.BATType.FONT );
            }

        }

    }
}
