using System.Drawing;

namespace GLRendering.GLComponents
{
    //nel color slider rappresenta il colore e la sua posizione dentro il suo contenitore raffigurato dal calore slider
    public class ColorPosition
    {
        /// <summary>
        /// Xposition is a fraction of the slider width. TextUP puts the label below the handle
        /// instead of above it.
        /// </summary>
        public ColorPosition(Color col, float pos, GL2DButton button, GLText2D text, bool textup)
        {
            TextUP = textup; Text = text; Button = button; Xposition = pos; Color = col;
        }
        public bool TextUP { get; set; }
        public GL2DButton Button { get; set; }
        public GLText2D Text { get; set; }
        public Color Color { get; set; }
        public float Xposition { get; set; }
    }

}
