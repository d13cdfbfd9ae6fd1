/*
 * Declares a GL view with a render target, lifecycle callbacks and rotation handling that takes
 * the new screen size. It also lists the surface texture modes.
 */
using System.Drawing;

namespace GLRendering.GLComponents
{
    public interface IGLView
    {
        IMultiRender MultiRender { get; set; }
        void DidLoad();

        void DidAppear();

        void WillAppear();

        void Rotated(Size ScreenSize);

        Size ScreenSize { get; set; }

    }

    /// <summary>
    /// TextureReal is value 0 and the default mode.
    /// </summary>
    public enum MapSurfaceViewMode
    {
        TextureReal, TextureWhhite, Altitudes, Slopes
    }
}
