/*
 * Lists the display states the map view can be in, starting with NONE.
 */
namespace App3.Domain.Views
{
    public enum GraphicState
    {
        NONE,
        GRAPHPATH,
        REVIEW_MAIN,
        USERPATH,
        ITINERARY_MAIN,
        ITINERARY,
        POI_VIEW,

        FLY_MODE
    }
}
