using System.Linq;
using Android.App;
using Android.OS;
using App3.Domain.Models;
using App3.sqlite;
using App3.Models;
using Newtonsoft.Json;

namespace App3.Droid.Activities
{
    /// <summary>
    /// One tab of SelectPoiActivity: the places of the kind TYPEPOI that it stored, nearest first.
    /// </summary>
    [Activity(Label = "Points of Interest")]
    public class PoiListActivity : ListActivity
    {
        public static string TYPEPOI = "TYPEPOI";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var type = (GoogleRequestType)Intent.GetIntExtra(TYPEPOI, (int)GoogleRequestType.Rest);
            var key = type == GoogleRequestType.Hotel ? SelectPoiActivity.ExtraByDBHotels : SelectPoiActivity.ExtraByDBRest;
            var places = JsonConvert.DeserializeObject<PlacesRootObject>(DBConfigWrapper.Instance.GetString(key));
            ListAdapter = new SelectPOIAdapter(this, places?.results?.ToArray() ?? new App3.Models.Result[0]);
        }
    }
}
