/*
 * Operations DownloadMapController calls on a download screen: set the completion flag, report
 * progress, signal the finish, and push name, credits, bought and party map state. The screen also
 * provides the price texts.
 */
using System;

namespace App3.Domain.Controllers.Interfaces
{
    public interface IDownloadMapView
    {
        bool DownladMapCompleted { get; set; }
        void Finished();
        void SetProgressDownload(float perc);
        void BuyProduct(string product);
        void AskInstallOrDownload(Action antionInstall, Action actionDownload);
        void UpdateGUI(string displaymapname, int ncredits, bool mapBought,bool partymap);
        string Pricetextoneproduct { get; set; }
        string Pricetextthreeproduct { get; set; }
        string Pricetextallproduct { get; set; }
        void AskPermissionExternalStorage(Action<bool> action);
    }
}
