/*
 * Holds the settings for a text label: text, size, font name and size, fore and border colors, and
 * an image, with no behavior.
 */
using System.Drawing;
using GLRendering.GLComponents.Interfaces;

namespace App3.GLModels
{
    class DroidLabel : ILabel
    {
        public string Text { get; set; }
        public Size Size { get; set; }
        public int FontSize { get; set; }
        public string Font { get; set; }
        public Color ForeColor { get; set; }
        public Color BordColor { get; set; }
        public IImage Image { get; set; }
    }
}
