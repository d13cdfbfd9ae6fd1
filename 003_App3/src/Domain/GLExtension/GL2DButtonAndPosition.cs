using GLComponents.Models;
using GLRendering.GLComponents;

namespace App3.Domain.GLExtension
{
    /// <summary>
    /// A 2D button that follows a point of the 3D scene: Position is that point, and the owner
    /// moves the button's Destination onto its screen projection after each frame.
    /// </summary>
    public class GL2DButtonAndPosition : GL2DButton
    {
        public GL2DButtonAndPosition(IMultiRender multirender) : base(multirender)
        {
        }

        public IVector4 Position { get; set; }
    }
}
