using System;
using Android.App;
using Android.OS;
using App3.Domain;
using App3.Domain.Controllers;
using App3.Domain.Controllers.Interfaces;

namespace App3.Droid.Activities
{
    /// <summary>
    /// Downloads the free map given by FREEMAP_ID, showing its progress, and returns Ok when it is
    /// installed as the actual map.
    /// </summary>
    [Activity(Label = "Free Map")]
    public class FreeMapActivity : Activity, IDownloadMapView
    {
        public static readonly string FREEMAP_ID = "FREEMAP_ID";
        DownloadMapController downloadMapController;
        int lastPercent = -1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            downloadMapController = new DownloadMapController(this) { Freemap = true, IDMap = Intent.GetIntExtra(FREEMAP_ID, -1) };
            ProjectUtility.DeviceUtility.ShowSpinner(this, downloadMapController.displaymapname);
            downloadMapController.DownloadMap();
        }

        public bool DownladMapCompleted { get; set; }
        public string Pricetextoneproduct { get; set; }
        public string Pricetextthreeproduct { get; set; }
        public string Pricetextallproduct { get; set; }

        public void Finished()
        {
            RunOnUiThread(() =>
            {
                ProjectUtility.DeviceUtility.HideSpinner(this);
                SetResult(Result.Ok);
                Finish();
            });
        }

        public void SetProgressDownload(float perc)
        {
            int percent = (int)(perc * 100);
            if (percent / 10 == lastPercent / 10)
                return;
            lastPercent = percent;
            ProjectUtility.DeviceUtility.ShowSpinner(this, string.Format("{0} {1}%", downloadMapController.displaymapname, percent));
        }

        public void AskInstallOrDownload(Action antionInstall, Action actionDownload)
        {
            actionDownload();
        }

        public void AskPermissionExternalStorage(Action<bool> action)
        {
            action(true);
        }

        public void BuyProduct(string product)
        {
        }

        public void UpdateGUI(string displaymapname, int ncredits, bool mapBought, bool partymap)
        {
        }
    }
}
