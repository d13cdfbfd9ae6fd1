namespace App3.Droid.Activities
{
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using App3.Domain;
    using App3.Domain.Views.models;

    /// <summary>
    /// The itinerary screen of IMapView.LaunchSelectItinerary: pick the start junction, the end junction and the
    /// difficulty; ItineraryMaker computes the paths, returned as their IDs in IDPATHS.
    /// </summary>
    [Activity(Label = "Create Itinerary")]
    public class SelectItineraryActivity : FontListActivity
    {
        public static readonly string IDPATHS = "IDPATHS";

        Raccordo[] raccs;
        Raccordo start, end;
        GLRendering.GLComponents.Interfaces.IImage icon;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (Map.ActualMap == null)
            {
                Finish();
                return;
            }
            // GetItinerary goes from the start junction of one path to that of another.
            icon = ProjectUtility.LoadImageFromBundle("itineraryred.png");
            raccs = Map.ActualMap.GetRaccsToShow().Where(r => r.StartingPaths.Count > 0).ToArray();
            FillTable("From", raccs.Select(r => r.Name));
            SetContentView(Resource.Layout.selectmapactivitylayout);
        }

        void FillTable(string subtext, System.Collections.Generic.IEnumerable<string> texts)
        {
            ListAdapter = new SelectMapAdapter(this, texts.Select((t, i) => new TableSourceItem { Text = t, Subtext = subtext, ImageFile = icon, ID = i }).ToArray());
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            if (start == null)
            {
                start = raccs[position];
                FillTable("To", raccs.Select(r => r.Name));
                return;
            }
            if (end == null)
            {
                end = raccs[position];
                FillTable("Difficulty", System.Enum.GetNames(typeof(ItineraryMaker.DIFFICULTY_LEVEL)));
                return;
            }
            var paths = ItineraryMaker.Instance.GetItinerary(start.StartingPaths[0], end.StartingPaths[0], (ItineraryMaker.DIFFICULTY_LEVEL)position);
            if (paths == null || paths.Count == 0)
            {
                ProjectUtility.DeviceUtility.DisplayMessageDialog(this, "Create Itinerary", string.Format("No itinerary from {0} to {1} at this level", start.Name, end.Name));
                start = end = null;
                FillTable("From", raccs.Select(r => r.Name));
                return;
            }
            SetResult(Result.Ok, new Intent().PutExtra(IDPATHS, paths.Select(p => p.ID).ToArray()));
            Finish();
        }
    }
}
