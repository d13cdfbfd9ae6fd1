/*
 * Declares two callbacks, OnStartPage and OnLoadedPage, for implementing activities.
 */
namespace App3.Droid.Activities
{
    public interface ILoadingPageActivity
    {
        void OnStartPage();
        void OnLoadedPage();
    }
}
