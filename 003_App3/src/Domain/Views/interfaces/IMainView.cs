/*
 * Declares the navigation targets the main screen can open, including a map download by its ID.
 */
namespace App3.Domain.Views.interfaces
{
    public interface IMainView
    {
        void LaunchDownloadFreeMap(int idmap);

        void LaunchToTheMap();

        void LaunchSelectMap();

        void LaunchLogin();

        void LaunchTermOfUse();
    }
}
