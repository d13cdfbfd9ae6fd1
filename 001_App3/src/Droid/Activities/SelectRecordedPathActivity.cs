/*
 * Lists the recorded tracks of the current map. Tapping a row returns that record's file path and
 * run ID, both taken from the controller after it selects the item. The qrcode menu item switches
 * checkbox mode on and off, and the remove item is visible only while checkbox mode is on. Remove
 * asks for confirmation, then deletes each checked record from the controller and from the list.
 */
namespace App3.Droid.Activities
{
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using App3.Domain;
    using App3.Domain.Controllers;
    using App3.Domain.Controllers.Interfaces;
    using App3.Domain.Intefaces;
    using App3.Domain.sqlite;
    using App3.Domain.Views.models;
    using App3.GLModels;

    [Activity(Label = "Select Recorded Track", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class SelectRecordedPathActivity : FontListActivity, IMenuItemOnMenuItemClickListener
    {
        public static readonly string SELECTEDFILEPATH = "SELECTEDFILEPATH";
        public static readonly string SELECTEDRUNID = "SELECTEDRUNID";
        private SelectRecordedPathController selectRecordedPathController;
        TableSourceItem[] _items;
        private IMenuItem removeItem;
        private bool checkvis;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // With no current map the activity closes, and OnDestroy skips disposal because the
            // controller is still null.
            if (Map.ActualMap == null)
            {
                this.Finish();
                return;
            }
            this.selectRecordedPathController = new SelectRecordedPathController();

            FillTable(this.selectRecordedPathController.GetRecordedPath());
            this.SetContentView(Resource.Layout.selectmapactivitylayout);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.deletepath, menu);
            this.removeItem = menu.FindItem(Resource.Id.removepath);
            // Hidden until checkbox mode is switched on in OnMenuItemClick.
            removeItem.SetVisible(false);
            removeItem.SetOnMenuItemClickListener(this);

            // In this activity the item with ID qrcode is the one that switches checkbox mode.
            IMenuItem checkboxitem = menu.FindItem(Resource.Id.qrcode);
            checkboxitem.SetOnMenuItemClickListener(this);
            return base.OnCreateOptionsMenu(menu);
        }

        public void FillTable(TableSourceItem[] items)
        {
            this._items = items;
            ListAdapter = new SelectMapAdapter(this, items);
        }

        public string SelectedFilePath
        {
            get { return this.selectRecordedPathController.SelectedFilePath; }
        }
        public int SelectedRunID
        {
            get { return this.selectRecordedPathController.SelectedRunID; }
        }
        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            Intent returnIntent = new Intent();
            // The controller has to select the item first, because SelectedFilePath and
            // SelectedRunID read the controller's current selection.
            this.selectRecordedPathController.SelectedItem(this._items[position]);
            returnIntent.PutExtra(SELECTEDFILEPATH, this.SelectedFilePath);
            returnIntent.PutExtra(SELECTEDRUNID, this.SelectedRunID);
            SetResult(Result.Ok, returnIntent);
            Finish();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (selectRecordedPathController == null)
                return;
            selectRecordedPathController.Dispose();
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (item == this.removeItem)
            {
                this.AskAndRemoveItem();
            }
            else
            {
                // checkvis holds the checkbox mode. Both the adapter's checkboxes and the remove
                // item's visibility follow it.
                checkvis = !checkvis;
                (this.ListAdapter as SelectMapAdapter).CheckBoxVisible = checkvis;
                removeItem.SetVisible(checkvis);
            }
            return true;
        }

        private async Task AskAndRemoveItem()
        {
            // Nothing is deleted unless the translated confirmation dialog returns Yes.
            var result = await ProjectUtility.DeviceUtility.DisplayYESNODialog(this, DBLanguageWrapper.Translate("Warning"),
                                                                          DBLanguageWrapper.Translate("Do you want to delete these records?"),
                                                                          DBLanguageWrapper.Translate("Yes"),
                                                                          DBLanguageWrapper.Translate("No"));
            if (result == AlertDialogResult.Yes)
            {
                // CheckPositions builds a new list, so removing rows from the adapter inside this
                // loop does not change the sequence being looped over.
                foreach (var itemtoremove in (this.ListAdapter as SelectMapAdapter).CheckPositions)
                {
                    // Each record is deleted in the controller first, then its row is removed from
                    // the adapter, which refreshes the list.
                    this.selectRecordedPathController.Delete(itemtoremove);
                    (this.ListAdapter as SelectMapAdapter).RemoveItem(itemtoremove);

                }
                (this.ListAdapter as SelectMapAdapter).ResetCheckBox();
            }
        }
    }
}
