using GLComponents.Interfaces;
using GLRendering.GLComponents.Interfaces;
using System.Drawing;

namespace GLRendering.GLComponents
{

    /// <summary>
    /// This kind of GlButton draw a border line and maintain a text drawn inside it. It automatically redraws the text when its size changed.
    /// </summary>
    public class GL2DButtonText : GL2DButton
    {

        /// <summary>
        /// A button whose text is a GLText2D child placed inside the button.
        /// </summary>
        GLText2D gltext;

        IColor ForeColor;
        IColor BackColor;
        RectangleF InternalTextDestination;
        FontType FontType;

        public GL2DButtonText(FontType FontType, IColor ForeColor, IColor BackColor, RectangleF InternalTextDestination, IMultiRender multirender) : base(multirender)
        {
            this.FontType = FontType;
            this.ForeColor = ForeColor;
            this.BackColor = BackColor;
            this.InternalTextDestination = InternalTextDestination;
        }


        public override void Initialize(int SourceWidth, int SourceHeight, float Z)
        {
            base.Initialize(SourceWidth, SourceHeight, Z);
            // The text is created only in Initialize, so setting Text, TextBorder or FontSize
            // before that fails on a null gltext.
            gltext = new GLText2D(SourceWidth, SourceHeight, FontType, ForeColor, BackColor, Multirender, null);
            gltext.InitialDestination = InternalTextDestination;
            AddChild(gltext);
        }

        /// <summary>
        /// Changes the fontsize of the drawn text. A new creation of the texture, that can be used to sahre with other GLBase, will be created every cycle os Multirender.Redraw()
        /// </summary>
        public float FontSize
        {
            set => gltext.ForceFontSize(value);
        }

        /// <summary>
        /// Set the text of the button. A new creation of the texture, that can be used to sahre with other GLBase, will be created every cycle os Multirender.Redraw()
        /// </summary>
        public string Text
        {
            get => gltext.Text;
            set => gltext.Text = value;
        }

        /// <summary>
        /// Draws a border around the text. Value represents the width of the border
        /// </summary>
        public string TextBorder
        {
            get => gltext.TextBorder;
            set => gltext.TextBorder = value;
        }

        public override RectangleF Destination
        {
            get => base.Destination;
            set
            {
                base.Destination = value;
            }
        }
    }
}
