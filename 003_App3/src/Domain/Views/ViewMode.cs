/*
 * Lists the map colouring modes; DEFAULT is value 0 and the default.
 */
namespace App3.Domain.Views
{
    public enum ViewMode
    {
        DEFAULT,
        SNOW,
        PALETTE,
        PALETTE_SLOPES
    }
}
