/*
 * Lays child buttons out in one row of equal slots with equal gaps, recomputing the layout
 * whenever a button is added or removed or the container's Destination changes.
 */
using System.Collections.Generic;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;
using GLComponents.Models;

namespace GLRendering.GLComponents
{
    public class GLListButtonInRow : GL2DButton
    {
        List<GL2DButton> listButtons;

        public GLListButtonInRow(IMultiRender multirender)
            : base(multirender)
        {
            listButtons = new List<GL2DButton>();
        }

        public override System.Drawing.RectangleF Destination
        {
            get
            {
                return base.Destination;
            }
            set
            {
                base.Destination = value;
                UpdateDestinationButton();
            }
        }

        public void AddButton(GL2DButton button)
        {
            listButtons.Add(button);
            AddChild(button);
            UpdateDestinationButton();
        }

        public void RemoveButton(GL2DButton button)
        {
            listButtons.Remove(button);
            RemoveChild(button);
            UpdateDestinationButton();
        }

        void UpdateDestinationButton()
        {
            float count = listButtons.Count;
            float width = 1f;
            float height = width / WidthHeightRatio();
            // Gap before, between and after buttons; e.g. WidthHeightRatio 4 and 2 buttons give
            // slot width 0.25 and gap (1-0.5)/3 ≈ 0.167, so the buttons start at 0.167 and 0.583.
            float intra = (1 - count * height) / (count + 1);
            float currVertical = intra;

            foreach (GL2DButton button in listButtons)
            {
                // Each button is re-initialised to its slot's pixel size on every layout pass.
                button.Initialize((int)WFromPerc(height), (int)HFromPerc(width), 0);
                button.Destination = new RectangleF(currVertical, 0, height,width);
                currVertical += height + intra;
            }
        }
    }
}
