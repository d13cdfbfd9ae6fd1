/*
 * Fills the map picker. The map list is fetched from the server and written into the local map
 * table, the nearest map is looked up from the last known location, and the table is shown with
 * two fixed rows ahead of the stored maps. The spinner shown by OnCreate is hidden once loading
 * ends, whether or not the download worked. A second path reads a versioned binary table from a
 * web download and refills the database only when the server copy is newer or the table is empty.
 * Both paths end in LoadAvailableMaps, which reads only the local database.
 */
using App3.Domain.DB;
using App3.Domain.Intefaces;
using App3.Domain.Views.interfaces;
using App3.Domain.Views.models;
using App3.Serializable;
using App3.sqlite;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;

namespace App3.Domain.Views
{
    public class SelectMapController
    {
        /// <summary>
        /// Negative IDs mark the two fixed rows, so selection code can tell them apart from map
        /// records.
        /// </summary>
        public const int FREEMAP = -1;
        public const int NEARESTMAP = -2;
        /// <summary>
        /// Configuration key that holds the version of the map table last loaded.
        /// </summary>
        public const string VERSIONMAPTABLE = "Version";
        private ISelectMapView SelectMapView;
        private ILocationManager LocationManager;
        public SelectMapController(ISelectMapView SelectMapView)
        {
            this.SelectMapView = SelectMapView;
            this.LocationManager = Mvx.IoCProvider.Resolve<ILocationManager>();
        }
        public void OnCreate()
        {
            ProjectUtility.DeviceUtility.ShowSpinner(SelectMapView, "Downloading map list..", true);
        }
        public async void DownloadMapTable()
        {
            List<MapModel> list = await ProjectUtility.TryGetMaps();
            // A failed fetch still falls through, so maps already in the database are listed.
            if (list == null)
            {
                this.SelectMapView.ErrorDownloadingMap();
                ProjectUtility.DeviceUtility.DisplayMessageDialog(SelectMapView, "Warning", "Check your data connection please.", null);
            }
            else
            {
                foreach (MapModel mm in list)
                    DBMapWrapper.Instance.InsertOrUpdateDB2(mm);
                int n = DBMapWrapper.Instance.GetNRecords();
            }
            
            // Any failure, such as having no location yet, is ignored, and Idnearmap keeps its
            // previous value, which is 0 at first.
            try
            {
                SpeedAndPosition loc= LocationManager.GetLastKnowLocation();
                // GetNearestMap also writes the map's name into _nearestmapname through the ref
                // argument.
                Idnearmap = ProjectUtility.GetNearestMap(ref this._nearestmapname, loc.GetPosition());
            }
            catch (Exception) { }
            LoadAvailableMaps();
            ProjectUtility.DeviceUtility.HideSpinner(SelectMapView);
        }
        public int Idnearmap { get; set; }
        string _nearestmapname;
        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // Result throws when the download failed or was cancelled, and that lands in the
                // catch below.
                byte[] data = e.Result;
                int? configInt = ProjectUtility.GetConfigInt(VERSIONMAPTABLE);

                var reader = new BinaryReader(new MemoryStream(data));
                // The first Int32 of the data, passed through ReverseInt, is taken as the server
                // table version.
                int versionserver = ProjectUtility.ReverseInt(reader.ReadInt32());
                // Refreshes when no version is stored, the stored version is older, or the table
                // is empty. For example, stored 4 and server 5 refresh, while stored 5 and server
                // 5 with records keep the local data.
                if ((configInt == null || configInt < versionserver) || (DBMapWrapper.Instance.GetNRecords() <= 0))
                {
                    // The data is saved to disk first because the database is filled from that
                    // file.
                    File.WriteAllBytes(ProjectUtility.MapTableLocalPath, e.Result);
                    DBMapWrapper.Instance.FillDatabaseFromfile(ProjectUtility.MapTableLocalPath);
                    int n = DBMapWrapper.Instance.GetNRecords();
                    // The version is stored only after the fill succeeds, so a failure is retried
                    // on the next download.
                    ProjectUtility.SetConfigInt(VERSIONMAPTABLE, versionserver);
                }
            }
            catch
            {
                this.SelectMapView.ErrorDownloadingMap();
                ProjectUtility.DeviceUtility.DisplayMessageDialog(SelectMapView, "Warning", "Check your intenet connection please.", null);
            }
            ProjectUtility.DeviceUtility.HideSpinner(SelectMapView);
            LoadAvailableMaps();
        }
        public void LoadAvailableMaps()
        {
            
            string[] countrys = CountryManager.Countrys;
            DataTable dt = DBMapWrapper.Instance.GetMapNameToDisplayAndIDWhereCountry(ProjectUtility.AvailableCountrys);

            // Two extra slots hold the fixed rows. For example, 3 stored maps give 5 items, with
            // the stored maps starting at index 2.
            TableSourceItem[] itemsource = new TableSourceItem[dt.Rows.Count + 2];
            // A missing or empty nearest map name falls back to a placeholder text.
            if(this._nearestmapname==null)
                _nearestmapname = "Nearest map";
            if (_nearestmapname == "")
                _nearestmapname = "Nearest map";
            itemsource[0].Text = "Nearest Map";
            // The image uses the country of Idnearmap, read from the database even when no nearest
            // map was found.
            itemsource[0].ImageFile = CountryManager.GetBitmapResourceFromIndex((COUNTRY)DBMapWrapper.Instance.GetCountryFromID(Idnearmap));
            itemsource[0].Subtext = this._nearestmapname;
            itemsource[0].ID = NEARESTMAP;
            itemsource[1].Text = "Free Map";
            
            itemsource[1].ImageFile = ProjectUtility.LoadImageFromBundle("logorect.png");
            itemsource[1].Subtext = "Arabba";
            itemsource[1].ID = FREEMAP;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                itemsource[i + 2].Text = DBUtility.checkString(dt.Rows[i][DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
                itemsource[i + 2].ImageFile = CountryManager.GetBitmapResourceFromIndex((COUNTRY)
                    DBUtility.checkInt(dt.Rows[i][DbMapHelper.COLUMN_NAME_COUNTRY]));
                itemsource[i + 2].Subtext = "";
                itemsource[i + 2].ID = DBUtility.checkInt(dt.Rows[i][DBbaseHelper._ID]);
            }
            SelectMapView.FillTable(itemsource);
        }
        
    }
}
