/*
 * List adapter that shows TableSourceItem rows with a caption, subtext and image, plus optional
 * checkboxes for picking several rows. The ListView recycles row views, so checked state is stored
 * per item in checkedItems rather than in the views. checkBoxlist records which item each bound
 * checkbox is currently showing. CheckBoxVisible switches every known checkbox on or off,
 * CheckPositions returns the checked items, and RemoveItem and ResetCheckBox support deleting
 * them.
 */
namespace App3.Droid.Activities
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Views;
    using Android.Widget;
    using App3.Domain.Intefaces;
    using App3.Domain.Views.models;
    using MvvmCross;

    public class SelectMapAdapter : BaseAdapter<TableSourceItem>
    {
        private List<TableSourceItem> items;
        private Activity context;
        private Android.Graphics.Typeface plain;

        private bool _CheckBoxVisible;
        /// <summary>
        /// Every checkbox view that has been bound, mapped to the item it currently shows. An entry
        /// is overwritten when its view is reused for another position.
        /// </summary>
        private Dictionary<CheckBox, TableSourceItem> checkBoxlist = new Dictionary<CheckBox, TableSourceItem>();
        /// <summary>
        /// Checked items. This set outlives view recycling, so scrolling a row away and back
        /// restores its check mark.
        /// </summary>
        private HashSet<TableSourceItem> checkedItems = new HashSet<TableSourceItem>();

        public SelectMapAdapter(Activity context, TableSourceItem[] items)
        {
            this.context = context;
            this.items = items.ToList();
            var fonts = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IUtilityDomain>();
            var assets = Android.App.Application.Context.Assets;
            // Typeface loaded from app assets using the regular font name from IUtilityDomain,
            // then applied to every row in GetView.
            plain = Android.Graphics.Typeface.CreateFromAsset(assets, fonts.FontToUseRegular);
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override TableSourceItem this[int position]
        {
            get { return items[position]; }
        }

        public void RemoveItem(TableSourceItem itemtoremove)
        {
            this.items.Remove(itemtoremove);
            this.NotifyDataSetChanged();
        }
        public void ResetCheckBox()
        {
            foreach (var item in checkBoxlist.Keys)
            {
                item.Checked = false;
            }
            // Unchecking the bound boxes fires their handlers, which remove items one by one.
            // Clearing the set also covers checked items whose rows are not currently bound.
            checkedItems.Clear();
        }

        public override int Count
        {
            get { return items.Count; }
        }
        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.ChooseApplicationModelEntry, null);

            view.FindViewById<TextView>(Resource.Id.textCaption2).Text = items[position].Subtext;
            // ImageFile is cast to DroidImage to get its bitmap, so any other image type throws
            // InvalidCastException here.
            view.FindViewById<ImageView>(Resource.Id.imageViewColorField).SetImageBitmap(((GLModels.DroidImage)items[position].ImageFile).Image);
            view.FindViewById<TextView>(Resource.Id.textView).Text = items[position].Text;

            view.FindViewById<CheckBox>(Resource.Id.checkbox).Visibility = ViewStates.Gone;


            var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkbox);
            checkBox.Visibility = this._CheckBoxVisible ? ViewStates.Visible : ViewStates.Gone;
            // The handler is attached only the first time a checkbox is seen. It looks up
            // checkBoxlist when the event fires, so after the view is reused it updates the item
            // the view now shows.
            if (!checkBoxlist.ContainsKey(checkBox))
                checkBox.CheckedChange += (sender, e) => { if (e.IsChecked) checkedItems.Add(checkBoxlist[checkBox]); else checkedItems.Remove(checkBoxlist[checkBox]); };
            // The item must be bound before Checked is set below. Setting Checked can raise
            // CheckedChange, and the handler needs to find the new item, not the old one.
            checkBoxlist[checkBox] = items[position];
            checkBox.Checked = checkedItems.Contains(items[position]);

            DroidUtilityStatic.OverrideFonts(Android.App.Application.Context, view, plain);
            return view;
        }

        public List<TableSourceItem> CheckPositions
        {
            get
            {
                // Filters the list instead of returning the set, so the result follows display
                // order and leaves out items already removed.
                return this.items.Where(item => checkedItems.Contains(item)).ToList();
            }
        }

        public bool CheckBoxVisible
        {
            get { return _CheckBoxVisible; }
            set
            {
                // Changes only the checkboxes already bound. Rows bound later get the current
                // setting in GetView.
                if (this._CheckBoxVisible != value)
                {
                    foreach (var checkbox in checkBoxlist.Keys)
                    {
                        checkbox.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                    }
                }
                this._CheckBoxVisible = value;

            }
        }
    }
}
