/*
 * Builds a scrollable panel: a background rectangle holding a list of sub-panels that a drag moves
 * together, plus a strip of menu buttons and two scroll tags along its edges. The constructor lays
 * out the fixed children, and the Add methods place sub-panels and record them in listSubPanel.
 * Each TouchMove shifts every sub-panel by the drag delta if the outermost sub-panels stay within
 * fixed limits, then recomputes each child's visible fraction for clipping and resizes the tags.
 * The four Get methods choose which sub-panels mark the content edges, and subclasses with other
 * layouts override them.
 */
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering;
using System;
using System.Collections.Generic;
using System.Drawing;




    namespace GLRendering.GLComponents
    {
        public class GLSliderPanel : GL2DButton
        {
            #region SubClass

            /// <summary>
            /// Counts sub-panels added since the last CleanSubPanels; AddSubPanelOneColumn uses it
            /// as the slot number when stacking.
            /// </summary>
            protected int childCount = 0;
            float wperc;
            float hperc;
            protected float wsubperc;
            protected float hsubperc;
            float hoffset;
            /// <summary>
            /// Holds only the scrollable children, in the order they were added; the menu strip,
            /// tags and buttons are not in it, so drags and CleanSubPanels leave them in place.
            /// </summary>
            List<GLBase> listSubPanel;
            /// <summary>
            /// Last touch point seen; TouchMove resets it on every event, so each move applies only
            /// the delta since the previous event.
            /// </summary>
            PointF touchbegan;
            /// <summary>
            /// panel attached to the main panel, holding the buttons
            /// </summary>
            GL2DButton menupanel;
            /// <summary>
            /// Height of the menu strip in panel units; the constructor subtracts it from the panel
            /// height and also uses it as the button height.
            /// </summary>
            protected float hmenupanel = 0.08f;
            /// <summary>
            /// Scroll tag thicknesses in panel units; horiztagh is recomputed whenever Destination
            /// is set.
            /// </summary>
            float verttagw = (0.015f);
            float verttagh = (1f);
            float horiztagw = (1f);
            float horiztagh = (0.015f);
            GL2DButton glVTagbackground;
            GL2DButton glVTag;
            GL2DButton glHTag;

            public GLSliderPanel(BitmapAndTexture background, float wperc, float hperc, float wsubperc, float hsubperc, BitmapAndTexture[] buttonbitmaps, TouchEventHandler[] buttonevents, IMultiRender multirender) : base(multirender)
            {
                // Pixel size is set here from the requested size, before hperc is reduced by the
                // menu strip below.
                this.Initialize((int)multirender.WFromPerc(wperc), (int)multirender.WFromPerc(hperc), 0);


                float spacebetween = 0.010f;
                hperc = hperc - this.hmenupanel;
                var scale = 1f;
                if (multirender.WidthHeightRatio < 1)
                    scale = 0.8f;
                // Button width chosen so the buttons come out square on screen; for example, with
                // Width equal to Height and a ratio of 1 this gives 0.08, and in portrait the 0.8
                // scale shrinks it to 0.064.
                var buttonww = this.hmenupanel / this.Width * Height / multirender.WidthHeightRatio * scale;

                menupanel = new GL2DButton(multirender);
                menupanel.Initialize(background.width, background.height, 0);
                // Starts at Y 1, the panel's bottom edge, so the strip sits just past the panel
                // and extends hmenupanel further.
                menupanel.Destination = new RectangleF(0, 1f, 1f, this.hmenupanel);
                menupanel.SetBitmatAndTexture(background);
                this.AddChild(menupanel);

                glVTagbackground = new GL2DButton(multirender);
                glVTagbackground.Initialize(background.width, background.height, 0);
                
                // Starts at X 1, so the vertical tag track lies just past the panel's right edge.
                glVTagbackground.Destination = new RectangleF(1f, 0, this.verttagw, 1f);
                glVTagbackground.SetBitmatAndTexture(background);
                this.AddChild(glVTagbackground);
              
                glVTag = new GL2DButton(multirender);
                glVTag.Initialize(background.width, background.height, 0);
                // Starts at full height; CheckVerticalTag resizes and moves it once the content is
                // dragged.
                glVTag.Destination = new RectangleF(1f, 1f-verttagh, verttagw, verttagh);

                glVTag.SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), Utility.ColorFactory.FromColor(Color.LightGray)), multirender, BitmapAndTexture.BATType._32BIT));
                this.AddChild(glVTag);

                glHTag = new GL2DButton(multirender);
                glHTag.Initialize(background.width, background.height, 0);
                glHTag.Destination = new RectangleF(0, 0, horiztagw, horiztagh);

                glHTag.SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(5, 5), Utility.ColorFactory.FromColor(Color.LightGray)), multirender, BitmapAndTexture.BATType._32BIT));
                this.AddChild(glHTag);

                for (int k = 0; k < buttonbitmaps.Length; k++)
                {
                    var glbutton = new GL2DButton(multirender);
                    glbutton.Initialize(buttonbitmaps[k].width, buttonbitmaps[k].height, 0);
                    // Buttons fill from the right edge leftwards; with a width of 0.08 and a gap
                    // of 0.01, button 0 starts at 0.91 and button 1 at 0.82.
                    glbutton.Destination = new RectangleF(1 - (k + 1) * (buttonww + spacebetween), 1, buttonww, this.hmenupanel);
                    glbutton.SetBitmatAndTexture(buttonbitmaps[k]);

                    // buttonevents is indexed in step with buttonbitmaps, so it needs at least as
                    // many entries.
                    glbutton.TouchUp += buttonevents[k];
                    this.AddChild(glbutton);
                }


                listSubPanel = new List<GLBase>();
                // Centres the panel in the -1 to 1 range; for example, wperc 1.2 gives X -0.6,
                // spanning -0.6 to 0.6, and the Y is raised by the strip height to make room for
                // the strip below.
                this.Destination = new RectangleF(-1 + (2 - wperc) / 2, -1 + (2 - hperc) / 2 - this.hmenupanel, wperc, hperc);
                this.SetBitmatAndTexture(background);
                this.TouchBegan += GLSliderPanel_TouchBegan;
                this.TouchMove += GLSliderPanel_TouchMove;
                this.wperc = wperc;
                // Stores the height already reduced by the menu strip.
                this.hperc = hperc;
                this.wsubperc = wsubperc;
                this.hsubperc = hsubperc;
                this.childCount = 0;
                // Vertical gap between stacked sub-panels, also used as the left margin in
                // AddSubPanel's grid.
                hoffset = 0.05f;
            }

            public override RectangleF Destination
            {

                set
                {
                    base.Destination = value;
                    // The horizontal tag is as thick on screen as the vertical one is wide.
                    this.horiztagh = this.verttagw * this.WidthHeightRatio();
                }
            }

            #endregion



            #region Methods

            /// <summary>
            /// In the single-column layout, the first child added is the lowest and the last is the
            /// highest, so these getters index the list directly; they need a non-empty list, which
            /// TouchMove checks first.
            /// </summary>
            protected virtual IGLBase GetLastBottomGlBase()
            { return listSubPanel[0]; }

            protected virtual IGLBase GetFirstTopGlBase()
            { return listSubPanel[listSubPanel.Count - 1]; }

            protected virtual IGLBase GetLastRightGlBase()
            { return listSubPanel[0]; }

            protected virtual IGLBase GetFirstLeftGlBase()
            { return listSubPanel[0]; }

            private void GLSliderPanel_TouchMove(object sender, TouchEventArgs e)
            {
                float yoffset = e.y - this.touchbegan.Y;
                // Vertical drags move the content at half the finger speed, while horizontal drags
                // move it at full speed.
                yoffset /= 2f;
                // Returns before any edge getter runs, because the getters index into the list.
                if (listSubPanel.Count == 0) return;
                var bottom = this.GetLastBottomGlBase().Destination.Bottom + yoffset;
                var top = this.GetFirstTopGlBase().Destination.Top + yoffset;
                bool OKVertical = true;
                // A move is refused as a whole, not clamped: dragging one way stops once the
                // lowest bottom edge would fall under 0.96, and the other way once the highest top
                // edge would pass 0.1. For example, a bottom of 1.0 with a yoffset of -0.06 gives
                // 0.94, which blocks the step.
                if (yoffset < 0)
                    if (bottom < 0.96) OKVertical = false;
                if (yoffset > 0)
                    if (top > 0.1) OKVertical = false;

                float xoffset = e.x - this.touchbegan.X;
                var XOK = true;
                var right = GetLastRightGlBase().Destination.Right + xoffset;
                var left = GetFirstLeftGlBase().Destination.Left + xoffset;
                if (xoffset < 0)
                    if (right < 0.96) XOK = false;
                if (xoffset > 0)
                    if (left > 0.1) XOK = false;
                // The two axes are checked separately, so a diagonal drag can still move along the
                // axis that stays within its limits.
                if (OKVertical)
                    foreach (var gl in this.listSubPanel)
                    {
                        gl.Destination = new RectangleF(new PointF(gl.Destination.Location.X, gl.Destination.Location.Y + yoffset), gl.Destination.Size);
                    }

                if (XOK)
                    foreach (var gl in this.listSubPanel)
                        gl.Destination = new RectangleF(new PointF(gl.Destination.Location.X + xoffset, gl.Destination.Location.Y), gl.Destination.Size);
                // Each moved child gets new visible fractions so the renderer clips whatever now
                // lies outside the 0 to 1 area.
                foreach (var gl in this.listSubPanel)
                {
                    CheckInsideOutsideVertical((GL2DButton)gl);
                    CheckInsideOutsideHorizontal((GL2DButton)gl);
                }
                // The tags follow the new content position, and are then clipped like the content.
                this.CheckVerticalTag();
                this.CheckHorizontalTag();
                CheckInsideOutsideVertical(glVTag);
                CheckInsideOutsideHorizontal(glHTag);
                touchbegan = new PointF(e.x, e.y);
            }

            private void CheckVerticalTag()
            {
                var panelBottom = this.GetLastBottomGlBase().Destination.Bottom;
                var panelTop = this.GetFirstTopGlBase().Destination.Top;
                // The tag length is the share of the content extent that fits in the panel, capped
                // at 1, and its offset is the share scrolled past the top. For example, top -0.5
                // and bottom 1.5 give an extent of 2, a size of 0.5 and an offset of 0.25.
                var sizeperc = 1 / (panelBottom - panelTop);
                sizeperc = sizeperc > 1 ? 1 : sizeperc;
                var offsetYpos = -(panelTop / (panelBottom - panelTop));
                System.Console.WriteLine(string.Format("YPOS_: {0}", offsetYpos));
                glVTag.Destination = new RectangleF(new PointF(glVTag.Destination.X,offsetYpos), new SizeF(glVTag.Destination.Width, sizeperc));

            }

            private void CheckHorizontalTag()
            {
                var panelright= this.GetLastRightGlBase().Destination.Right;
                var panelleft = this.GetFirstLeftGlBase().Destination.Left;
                // Same as CheckVerticalTag, applied to the left and right content edges.
                var sizeperc = 1 / (panelright- panelleft);
                sizeperc = sizeperc > 1 ? 1 : sizeperc;
                var offsetXPos = -(panelleft / (panelright - panelleft));
                System.Console.WriteLine(string.Format("XPOS_: {0}", offsetXPos));
                // Uses horiztagh as recomputed by the Destination setter, not the initial 0.015.
                glHTag.Destination = new RectangleF(new PointF(offsetXPos, glHTag.Destination.Y), new SizeF(sizeperc, this.horiztagh));

            }

            private void CheckInsideOutsideVertical(GL2DButton c)
            {
                float topChild = c.Destination.Top;
                float bottomChild = c.Destination.Bottom;
                float heigth = c.Destination.Height;
                float topFar = -topChild;
                float topInside = heigth - topFar;
                // Fraction of the child cut off above 0; for example, top -0.1 with height 0.2
                // gives 0.5, and a child fully inside gives a negative value, which is clamped to
                // 0.
                float YminVisible = topFar / heigth;
                float bottomFar = bottomChild - 1;
                float bottomInside = heigth - bottomFar;
                float YmaxVisible = bottomFar / heigth;

                YminVisible = YminVisible < 0 ? 0 : YminVisible;
                YmaxVisible = YmaxVisible < 0 ? 0 : YmaxVisible;

                // Stored as the visible end: the part below 1 is cut off, so a bottom of 1.05 with
                // height 0.2 gives 0.25 cut and 0.75 visible.
                c.YmaxVisible = 1 - YmaxVisible;

                c.YminVisible = YminVisible;
            }

            private void CheckInsideOutsideHorizontal(GL2DButton c)
            {
                float leftChild = c.Destination.Left;
                float rightChild = c.Destination.Right;
                float width = c.Destination.Width;
                float leftFar = -leftChild;
                float leftInside = width - leftFar;
                // Same as the vertical case along X: the part left of 0 and the part right of 1.
                float XminVisible = leftFar / width;
                float rightFar = rightChild - 1;
                float rightInside = width - rightFar;
                float XmaxVisible = rightFar / width;

                XminVisible = XminVisible < 0 ? 0 : XminVisible;
                XmaxVisible = XmaxVisible < 0 ? 0 : XmaxVisible;

                c.XmaxVisible = 1 - XmaxVisible;

                c.XminVisible = XminVisible;
            }

            private void GLSliderPanel_TouchBegan(object sender, TouchEventArgs e)
            {
                this.touchbegan = new PointF(e.x, e.y);
            }

            public void AddSubPanelOneColumn(BitmapAndTexture batchild)
            {
                var glchild = new GL2DButton(this.Multirender);
                glchild.Initialize(batchild.width, batchild.height, 0);
                // The prefix increment makes the first child slot 1; with hsubperc 0.2 the first
                // child sits at Y 0.75 and the second at 0.5, so later children stack above
                // earlier ones, centred horizontally.
                glchild.Destination = new RectangleF((1f - wsubperc) / 2f, 1f - (hoffset + hsubperc) * (++childCount), wsubperc, hsubperc);
                glchild.SetBitmatAndTexture(batchild);
                this.listSubPanel.Add(glchild);
                // Visibility is computed before AddChild, so the first frame already draws
                // clipped.
                this.CheckInsideOutsideVertical(glchild);
                this.CheckInsideOutsideHorizontal(glchild);
                
                this.AddChild(glchild);
            }

            public void AddSubPanel(BitmapAndTexture batchild,int column, int row,GL2DButton glchild, bool toinitialize)
            {
                // When toinitialize is false, the child keeps its current Destination, which may
                // be scrolled, and only its image is replaced.
                if (toinitialize)
                {
                    glchild.Initialize(batchild.width, batchild.height, 0);
                    // Grid slot: for example, column 2, row 0, wsubperc 0.3, hsubperc 0.2 and
                    // hoffset 0.05 give X 0.65 and Y 0.75; columns touch, and rows are separated
                    // by hoffset.
                    glchild.Destination = new RectangleF(hoffset + wsubperc * column, 1f - (hoffset + hsubperc) * (row+1), wsubperc, hsubperc);
                }
                // Counted whether or not the child was initialised here.
                childCount++;
                glchild.SetBitmatAndTexture(batchild);
                this.listSubPanel.Add(glchild);
                this.CheckInsideOutsideVertical(glchild);
                this.CheckInsideOutsideHorizontal(glchild);

                this.AddChild(glchild);
            }

            public void CleanSubPanels()
            {
                childCount = 0;
                // Removes the sub-panels from the child list while listSubPanel still holds them,
                // calls ElaborateSubGraphicsTree, and only then empties the list.
                this.listSubPanel.ForEach(x => this.childs.Remove(x));
                ElaborateSubGraphicsTree();
                listSubPanel.Clear();
            }

            #endregion




        }

    }
