/*
 * A button that shows a fixed number of text rows stacked top to bottom, each in its own colour.
 * Setting Destination lays the rows out in fractions of the button and applies one font size to
 * all rows; the size is computed once from a sample string. SetTexts fills the rows in order.
 */
using App3.Domain.sqlite;
using GLComponents.Interfaces;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;

namespace App3.Domain.GLExtension
{
    public class GLMapInfo : GL2DButton
    {
        GLText2D[] texts = null;
        float? fontsize = null;

        /// <summary>
        /// colors needs at least ninfo entries, and each row is Height / ninfo tall.
        /// </summary>
        public GLMapInfo(int ninfo,IColor []colors, IMultiRender multirender) : base(multirender)
        {
            texts = new GLText2D[ninfo];
            for(int i=0;i< ninfo; i++)
            {
                texts[i] = new GLText2D(Width, Height / ninfo, FontType.HeveticaNeue, colors[i], ProjectUtility.GetTransparentColor(),
                    Multirender);
                texts[i].PositionAfterDraw = PositionAfterDraw.PercentualInitialDestination;
                AddChild(texts[i]);
            }
        }
        bool textToSetup = true;

        public override bool Visible { get => base.Visible;
            set
            {
                // Passes the visibility to every child, including the text rows.
                foreach(GLBase gl in childs)
                    gl.Visible = value;
                base.Visible = value;
            }
                }
        public override RectangleF Destination { get => base.Destination; set
            {
                
                base.Destination = value;
                float margin = 0.05f;
                float pheight = 1 - 2 * margin;
                // With the 0.05 margin, three rows get 0.3 each with a height of 0.25. Row 0
                // starts at y 0.65, row 1 at 0.35 and row 2 at 0.05, so row 0 is the highest.
                float texthei = pheight / texts.Length;
                float height = texthei - (0.05f);
                // The size is cached after the first layout, so later resizes keep it.
                if (!fontsize.HasValue)
                    fontsize = UtilityDomain.GetLabelFontSize(WFromPerc(0.8f), HFromPerc(height), "1234 m", 2, FontType.HeveticaNeue, HFromPerc(height));
                for (int i = 0; i < texts.Length; i++)
                {

                    texts[i].InitialDestination = new RectangleF(new PointF(0, 1 - margin - ((i + 1) * (texthei))), new SizeF(0.8f, height));
                    texts[i].ForceFontSize(fontsize.Value);
                }
            }
        }

        public void SetTexts(string[]list)
        {
            // A list longer than the row count throws, and a shorter list leaves the remaining
            // rows unchanged.
            for (int i = 0; i < list.Length; i++)
                texts[i].Text = list[i];
        }
    }
}
