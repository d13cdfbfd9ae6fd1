/*
 * Declares what the map screen exposes to shared code: navigation to other screens, rotation, the
 * current hotel and restaurant place results, foreground state, main-thread dispatch, camera image
 * picking and permission requests. Permission results come back through callbacks, not return
 * values.
 */
using App3.Domain.GLExtension;
using App3.Domain.Models;
using System;
using App3.Models;
using System.Threading.Tasks;

namespace App3.Domain.Views.interfaces
{
    public interface IMapView
    {
        void LaunchSelectItinerary();

        void CreateAndLaunchSelectItinerary();

        void LaunchAddUser();

        void LaunchPathSelector();

        void LaunchPlaceSelector();

        void LaunchRecordPathList();

        void LaunchPlaceDetail(int placeid);

        void LaunchUIPerformance(ShareInfoEventArgs ShareInfoEventArgs);

        void LaunchUITeamPerformance(string roomid);

        void LaunchMainActivity();

        void Rotate(float degree);

        PlacesRootObject PlacesRootObjectHotels { get; }

        PlacesRootObject PlacesRootObjectRestaurants { get; }

        void InvokeOnMainThread(Action action);

        bool Foreground { get; }

        Task<string> PickImageFromCamera();

        /// <summary>
        /// The callback receives the permission result as a bool.
        /// </summary>
        void AskPermissionLocation(Action<bool> action);

        void AskPermissionExternalStorage(Action<bool> action);
    }
}
