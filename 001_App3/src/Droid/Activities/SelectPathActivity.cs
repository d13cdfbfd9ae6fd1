/*
 * Lists the paths of the current map, then returns the tapped path's ID to the caller under IDPATH
 * with Result.Ok. If no map is active, the activity closes at once and OnDestroy skips its
 * cleanup.
 */
namespace App3.Droid.Activities
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using App3.Domain;
    using App3.Domain.Controllers;
    using App3.Domain.Views.models;
    using App3.GLModels;

    [Activity(Label = "Select Path", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SelectPathActivity : FontListActivity
    {
        public static readonly string IDPATH = "IDPATH";

        private SelectPathController SelectPathController;
        TableSourceItem[] _items;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Closes when there is no current map, which leaves the controller null for the check
            // in OnDestroy.
            if (Map.ActualMap == null)
            {
                this.Finish();
                return;
            }
            this.SelectPathController = new SelectPathController();

            FillTable(SelectPathController.GetTablePaths());
            this.SetContentView(Resource.Layout.selectmapactivitylayout);
        }
        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            Intent returnIntent = new Intent();
            var itemtoSend = _items[position];
            // _items is the same array given to the adapter, so the clicked position picks the
            // matching item.
            returnIntent.PutExtra(IDPATH, itemtoSend.ID);
            SetResult(Result.Ok, returnIntent);
            Finish();
        }

        public void FillTable(TableSourceItem[] items)
        {
            this._items = items;
            ListAdapter = new SelectMapAdapter(this, items);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (SelectPathController == null)
                return;
            SelectPathController.Dispose();
            ListAdapter.Dispose();
            // Forces a garbage collection after the controller and adapter have been disposed.
            System.GC.Collect();
        }
    }
}
