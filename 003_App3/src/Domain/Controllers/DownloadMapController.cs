/*
 * Runs a map download screen. Setting IDMap loads that map's purchase state, credit count, names
 * and store product table, and DownloadMap then decides whether the zip may be fetched. The fetch
 * streams the file to disk and reports progress to the view. Only a successful fetch reaches the
 * completion step, which installs the map as current and, when a credit paid for it, records the
 * purchase and removes one credit. TryAccessRoom is a second entry point that grants the map
 * through room access before downloading. All shared state lives in private fields used by these
 * steps.
 */
using App3.Domain;
using App3.Serializable;
using App3.Domain.Controllers.Interfaces;
using App3.Domain.DB;
using App3.Domain.Intefaces;
using App3.Domain.JSONCommunication;
using App3.Models.Rooms;
using App3.sqlite;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace App3.Domain.Controllers
{
    public class DownloadMapController
    {
        private IDownloadMapView downloadMapView;
        private int idMap;
        /// <summary>
        /// Set when DownloadMap pays with a credit. DownloadDataCompleted reads it to mark the map
        /// bought and charge one credit, and TryAccessRoom clears it so room access costs nothing.
        /// </summary>
        private bool dascalarecredito = false;
        private bool freemap = false;
        /// <summary>
        /// Credit count cached by the IDMap setter and by UpdateGUI, so DownloadMap tests it
        /// without querying again.
        /// </summary>
        private int _ncredits = 0;
        /// <summary>
        /// Cached purchase state for idMap, refreshed at the same points as _ncredits.
        /// </summary>
        private bool mapBought = false;
        /// <summary>
        /// Keyed by store product ID, so product types that share an ID keep only the first one
        /// added.
        /// </summary>
        public Dictionary<string, PRODUCTTYPE> products;
        private IProductManager productManager;
        private ILocationManager LocationManager;
        private string destfile;

        /// <summary>
        /// Both services come from the MvvmCross IoC container, so they must be registered before
        /// the controller is built.
        /// </summary>
        public DownloadMapController(IDownloadMapView downloadMapView)
        {
            this.downloadMapView = downloadMapView;
            this.productManager = Mvx.IoCProvider.Resolve<IProductManager>();
            this.LocationManager = Mvx.IoCProvider.Resolve<ILocationManager>();
        }
        public bool Freemap
        {
            get
            {
                return freemap;
            }
            set
            {
                freemap = value;
            }
        }
        public string displaymapname { get; set; }
        public string MapName { get; set; }
        public SpeedAndPosition GetLastLocation()
        {
            return this.LocationManager.GetLastKnowLocation();
        }
        public int IDMap
        {
            get
            {
                return this.idMap;
            }
            set
            {
                this.idMap = value;
                // Setting the ID refreshes every cached value derived from it, so callers set
                // IDMap before DownloadMap or UpdateGUI.
                this.mapBought = ProjectUtility.GetMapIsBought(IDMap);
                this._ncredits = ProjectUtility.GetCredits();
                MapName = DBMapWrapper.Instance.GetMapNameFromID(idMap);
                displaymapname = DBMapWrapper.Instance.GetMapNameToDislpayFromID(idMap);
                // A new dictionary on each set drops the products of a previous map. ALLMAPS is
                // added first, so it wins if another type returns the same ID.
                products = new Dictionary<string, PRODUCTTYPE>();
                AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.ALLMAPS), PRODUCTTYPE.ALLMAPS);
                AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_1), PRODUCTTYPE.MAP_1);
                // Kids builds list only ALLMAPS, MAP_1, THREEMAPS and PARTY_MAP.
                if (ProjectUtility.AppBuilded != ProjectUtility.APPBUILD.KIDS_APP)
                {
                    AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_2), PRODUCTTYPE.MAP_2);
                    AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_3), PRODUCTTYPE.MAP_3);
                    AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_4), PRODUCTTYPE.MAP_4);
                    AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_5), PRODUCTTYPE.MAP_5);
                    AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.MAP_6), PRODUCTTYPE.MAP_6);
                }
                AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.THREEMAPS), PRODUCTTYPE.THREEMAPS);
                AddIfNotPresent(products, productManager.GetProductIDFromProductType(PRODUCTTYPE.PARTY_MAP), PRODUCTTYPE.PARTY_MAP);

            }
        }
        /// <summary>
        /// Joins the integer values of the countries with commas. For example, ITALY and SWISS give
        /// "0,3", and an empty array gives an empty string.
        /// </summary>
        public static string ComposeUrl(COUNTRY[] avc)
        {
            var valueStrings = avc.Select(c => ((int)c).ToString()).ToArray();
            string csvValues = string.Join(",", valueStrings);
            return csvValues;
        }
        /// <summary>
        /// Skips a key that is already present, where Dictionary.Add would throw.
        /// </summary>
        private void AddIfNotPresent(Dictionary<string,PRODUCTTYPE> dict,string key,PRODUCTTYPE value)
        {
            if (!dict.ContainsKey(key))
                dict.Add(key, value);
        }
        /// <summary>
        /// Called by StartDownloadTask only after a successful download.
        /// </summary>
        private async void DownloadDataCompleted()
        {

            try
            {
                this.downloadMapView.DownladMapCompleted = true;
                ProjectUtility.SetConfigActualMap(IDMap);
                // The null check covers the case where no map is loaded yet.
                if (Map.ActualMap != null)
                    Map.ActualMap.IdMap = -1;
                // Purchase and credit are recorded only after the file is in place, so a failed
                // download charges nothing.
                if (dascalarecredito)
                {
                    ProjectUtility.SetMapIsBought(IDMap);
                    ProjectUtility.RemoveCredits(1);
                }

            }
            catch (Exception ex)
                { throw new Exception("error installing map", ex); }
            // Reached only when none of the steps above threw.
            downloadMapView.Finished();
        }


        /// <summary>
        /// Free or already bought maps download directly; otherwise a credit is needed. For
        /// example, with 2 credits the download starts and a charge is flagged, and with 0 credits
        /// nothing happens here.
        /// </summary>
        public void DownloadMap()
        {
            if (freemap || mapBought)
                StartDownloadTask();
            else if (_ncredits > 0)
            {
                StartDownloadTask();
                dascalarecredito = true;
            }

        }
        public async void TryAccessRoom(AccessRoomInfoModel arim)
        {
            bool resultaccess = await RoomsAccessRequest.TryAccessAsync(arim);
            if (resultaccess)
            {
                // Assigning IDMap reloads names, products and cached state for the room's map
                // before the map is marked bought.
                this.IDMap = arim.MapID;
                ProjectUtility.SetMapIsBought(IDMap);
                this.mapBought = true;
                // Cleared so that the download that follows takes the bought branch and no credit
                // is charged.
                dascalarecredito = false;
                DownloadMap();

            }
            else
                ProjectUtility.DeviceUtility.DisplayMessageDialog(downloadMapView, "Error", "You need to login before using qr code!", null);

        }
        private async void StartDownloadTask()
        {
            string mapurl = ProjectUtility.GetMapURL(MapName);
            this.downloadMapView.DownladMapCompleted = false;
            string filemap = ProjectUtility.DeviceUtility.GetMapZipFile(MapName);
            // Any old zip is deleted first, so File.Create starts from an empty file.
            if (File.Exists(filemap))
                File.Delete(filemap);
            bool result=false;
            
                // The using block disposes the writer, which closes the file before
                // DownloadDataCompleted runs.
                using (var newfile = new StreamWriter(File.Create(filemap)))
                {

                    result = await ProjectUtility.DownloadFile(mapurl, newfile.BaseStream, (perc) =>
                    {
                        // Progress outside 0..1 is shown as 0. For example, 1.2 and -0.1 both
                        // become 0.
                        if (perc > 1 || perc < 0)
                            perc = 0;
                        this.downloadMapView.SetProgressDownload((float)perc);
                    });
                }
            // A failed download leaves the partial file on disk and the view's completion flag at
            // false.
            if (result)
                DownloadDataCompleted();
        }
        /// <summary>
        /// Re-reads purchase state and credits so the view reflects purchases made since IDMap was
        /// set.
        /// </summary>
        public void UpdateGUI()
        {
            mapBought = ProjectUtility.GetMapIsBought(IDMap);
            var productbought = ProjectUtility.GetProductIsBought(PRODUCTTYPE.PARTY_MAP);

            // Any positive value from GetProductIsBought counts as the party map being owned.
            bool multiplayerbought = productbought>0;
            _ncredits = ProjectUtility.GetCredits();
            string strDownlad="";
            if (freemap)
                strDownlad = "Download for free";
            else if (mapBought)
                strDownlad = "Download this map";
            else if (_ncredits > 0)
                strDownlad = "Buy this map (1 credit) ";
            else
                strDownlad = "Buy this map: " + this.downloadMapView.Pricetextoneproduct;

            downloadMapView.UpdateGUI(displaymapname, _ncredits, mapBought, multiplayerbought);
        }
    }
}
