using System.Drawing;
using GLRendering.GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    public class GLSlider : GL2DButton
    {
        GL2DButton tag;

        /// <summary>
        /// Margin, as a fraction of the slider, that keeps the tag inside the track.
        /// </summary>
        float xyoffset = 0.05f;

        public GLSlider(BitmapAndTexture batSlider, BitmapAndTexture batTAG, IMultiRender multirender) : base(multirender)
        {
            tag = new GL2DButton(multirender);
            tag.Initialize(batTAG.width, batTAG.height, 0f);
            tag.SetBitmatAndTexture(batTAG, true);
            tag.Destination = new RectangleF(xyoffset, xyoffset, xyoffset * 2, 1 - 2 * xyoffset);

            TouchMove += GLSlider_TouchMove;

            AddChild(tag);

            SetBitmatAndTexture(batSlider, true);
        }

        void GLSlider_TouchMove(object sender, TouchEventArgs e)
        {
            // Touches that would put the tag outside the margins are ignored, so the tag stays
            // where it was; its left edge follows the finger.
            if (e.x > xyoffset && e.x + xyoffset * 2 < 1 - xyoffset)
                tag.Destination = new RectangleF(e.x, xyoffset, xyoffset * 2, 1 - 2 * xyoffset);
        }
    }
}
