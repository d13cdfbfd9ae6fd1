/*
 * Fetches restaurant and hotel places for the current map and stores each result as JSON in
 * DBConfigWrapper under ExtraByDBRest and ExtraByDBHotels. It then adds two tabs, each hosting
 * PoiListActivity with the request type as an extra. The tab intents carry only the type, not the
 * results. The createpoi menu item creates nothing here: it ends the activity with Result.Ok and
 * SHOW_ALL_POI_ON_MAPS set to true.
 */
namespace App3.Droid.Activities
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using App3.Domain;
    using App3.Domain.Controllers;
    using App3.Domain.Models;
    using App3.GLModels;
    using App3.GoogleSearch;
    using App3.Models;
    using App3.sqlite;
    using Newtonsoft.Json;

    [Activity(Label = "Select Poi", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class SelectPoiActivity : TabActivity, IMenuItemOnMenuItemClickListener
    {
        PlacesRootObject rest;
        PlacesRootObject hotel;
        private SearchView searchView;

        private static readonly string REST_SPEC = "REST_SPEC";
        private static readonly string HOTEL_SPEC = "HOTEL_SPEC";
        public static readonly string ExtraByDBHotels = "ExtraByDBHotels";

        public static readonly string SHOW_ALL_POI_ON_MAPS = "SHOW_ALL_POI_ON_MAPS";
        public static readonly string ExtraByDBRest = "ExtraByDBRest";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.selectmapactivitylayout);
            // The layout is set before the map check, and the activity closes when no map is
            // active.
            if (Map.ActualMap == null)
            {
                this.Finish();
                return;
            }
            LoadPOIS();
        }

        /// <summary>
        /// Marked async void, so OnCreate returns before the searches finish. The two requests run
        /// one after the other, and the tabs appear only after both have completed.
        /// </summary>
        private async void LoadPOIS()
        {
            rest = await GSearch.SearchForPlaces(new GoogleRequestModel()
            {
				MapID = Map.ActualMap.IdMap,
				GoogleRequestType = GoogleRequestType.Rest
			});
            // Each result is saved before the tabs are created, so the JSON is already stored by
            // the time a tab's activity can start.
            DBConfigWrapper.Instance.SetString(ExtraByDBRest, JsonConvert.SerializeObject(this.rest));

            hotel = await GSearch.SearchForPlaces(new GoogleRequestModel()
            {
                MapID = Map.ActualMap.IdMap,
                GoogleRequestType = GoogleRequestType.Hotel
            });
            DBConfigWrapper.Instance.SetString(ExtraByDBHotels, JsonConvert.SerializeObject(this.hotel));

            var ti = this.TabHost.NewTabSpec(REST_SPEC);
            ti.SetIndicator("Restaurants", this.Resources.GetDrawable(Resource.Drawable.restaurant));
            var i = new Intent(this, typeof(PoiListActivity));
            // The request type is passed as its int value under PoiListActivity.TYPEPOI.
            i.PutExtra(PoiListActivity.TYPEPOI, (int)GoogleRequestType.Rest);
            ti.SetContent(i);

            var ho = this.TabHost.NewTabSpec(HOTEL_SPEC);
            ho.SetIndicator("Hotels", this.Resources.GetDrawable(Resource.Drawable.restaurant));
            var i1 = new Intent(this, typeof(PoiListActivity));
            i1.PutExtra(PoiListActivity.TYPEPOI, (int)GoogleRequestType.Hotel);
            ho.SetContent(i1);

            this.TabHost.AddTab(ti);
            this.TabHost.AddTab(ho);

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.selectpoi, menu);

            IMenuItem buyitem = menu.FindItem(Resource.Id.createpoi);
            // This activity is the listener, so a click on this item goes to OnMenuItemClick.
            buyitem.SetOnMenuItemClickListener(this);

            return base.OnCreateOptionsMenu(menu);
        }


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Only createpoi registers this listener. Clicking it closes the activity, returning Ok
        /// with SHOW_ALL_POI_ON_MAPS set to true.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            Intent returnIntent = new Intent();
            returnIntent.PutExtra(SHOW_ALL_POI_ON_MAPS, true);
            SetResult(Android.App.Result.Ok, returnIntent);
            Finish();
            return true;
        }
    }
}
