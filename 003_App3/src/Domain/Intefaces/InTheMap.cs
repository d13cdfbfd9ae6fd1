/*
 * Declares a map element with a screen point, a button texture and a selection flag.
 */
using GLRendering.GLComponents;
using System.Drawing;

namespace App3.Domain.Intefaces
{
    public interface InTheMap
    {
        PointF GetMediumScreenPoint();

        BitmapAndTexture batButton { get; set; }
        bool SelectionEnabled { get; set; }
    }
}
