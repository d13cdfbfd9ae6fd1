/*
 * Lays out a grid of cells inside the scrollable panel, with a pixel image size per column and per
 * row, while a subclass supplies each cell's picture through GetCellImage. Initialize must be
 * called first to store the column widths and row heights and size the cell array. DrawTableImage
 * then walks every row and column, creates a cell on first use and passes it to AddSubPanel. The
 * edge overrides make cell [0,0] the bottom and left scroll limit and the last cell the top and
 * right one.
 */
using GLComponents.Interfaces;
using GLRendering;
using System.Drawing;


using GLComponents.Models;

namespace GLRendering.GLComponents
{
    public class GLBaseCell : GL2DButton
    {
        /// <summary>
        /// Column and row of the cell in the table, set when DrawTableImage creates it.
        /// </summary>
        public int xcell;

        public int ycell;

        public GLBaseCell(IMultiRender multirender) : base(multirender)
        {

        }

    }

    public abstract class GLTable : GLSliderPanel
    {
        #region Subclass

        int tableHeight = 0;
        int tableWidth = 0;

        int[] colwidths;
        int[] rowheights;
        int xoffset;
        int yoffset;
        int nrow;
        int ncol;
        /// <summary>
        /// Indexed as [column, row], matching the loops in DrawTableImage.
        /// </summary>
        protected GLBaseCell[,] glbasetable;

        #endregion

        #region Constructor
        public GLTable(BitmapAndTexture background, float wperc, float hperc, float wsubperc, float hsubperc,
             BitmapAndTexture[] buttonbitmaps, TouchEventHandler[] buttonevents, IMultiRender multirender) :
            base(background, wperc, hperc, wsubperc, hsubperc,buttonbitmaps, buttonevents, multirender)
        { }
        #endregion


        public abstract BitmapAndTexture GetCellImage(SizeF imagesize, int col, int row);

        public void Initialize(int[] colwidths, int[] rowheights, int xoffset, int yoffset)
        {
            this.nrow = rowheights.Length;
            this.ncol = colwidths.Length;
            this.glbasetable = new GLBaseCell[this.ncol, this.nrow];
            this.colwidths = colwidths;
            this.rowheights = rowheights;
            this.xoffset = xoffset;
            this.yoffset = yoffset;
            // Totals in pixels, added to the running sums; they start at 0 only on the first call.
            foreach (var c in colwidths)
                this.tableWidth += c;
            foreach (var r in rowheights)
                this.tableHeight += r;
        } 
        #region Methods


        /// <summary>
        /// Row 0 gets the largest Y in AddSubPanel's grid, so cell [0,0] is the lowest and leftmost
        /// cell.
        /// </summary>
        protected override IGLBase GetLastBottomGlBase() { return this.glbasetable[0, 0]; }


        protected override IGLBase GetFirstLeftGlBase()
        { return this.glbasetable[0, 0]; }

        protected override IGLBase GetLastRightGlBase() { return this.glbasetable[this.ncol - 1, this.nrow - 1]; }


        protected override IGLBase GetFirstTopGlBase() { return this.glbasetable[this.ncol - 1, this.nrow - 1]; }

        public void DrawTableImage()
        {
                     
            for (int r = 0; r < rowheights.Length; r++)
            {
                int h = 0;
                for (int c = 0; c < colwidths.Length; c++)
                {                    
                    // Each cell image is rendered at its own column and row pixel size, while the
                    // on-screen cell size comes from wsubperc and hsubperc; for example, a column
                    // of 120 and a row of 40 give a 120 by 40 image.
                    var imgsz = new SizeF(colwidths[c], rowheights[r]);
                    var btm = GetCellImage(imgsz, c, r);
                    h += this.colwidths[c];
                    bool needtoinit = false;
                    // Cells are created only on the first draw; later draws reuse the cell, so it
                    // keeps its scrolled position and only its image changes.
                    if (this.glbasetable[c, r] == null)
                    {
                        needtoinit = true;
                        glbasetable[c, r] = new GLBaseCell(Multirender) { xcell = c, ycell = r };
                    }
                    this.AddSubPanel(btm, c, r, this.glbasetable[c, r], needtoinit);
                }
            }
        }



        #endregion


    }

}
