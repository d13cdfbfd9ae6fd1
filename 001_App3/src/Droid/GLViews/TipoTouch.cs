/*
 * Names touch gestures: none, zoom, pan and rotate, numbered 0 to 3.
 */
namespace App3.Droid.GLViews
{
    enum TipoTouch
    {
        NONE = 0,
        ZOOM = 1,
        PAN = 2,
        ROTATE = 3, 
    }
}
