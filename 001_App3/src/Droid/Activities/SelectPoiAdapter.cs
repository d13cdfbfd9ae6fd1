/*
 * Shows place search results sorted by distance from the last known location, nearest first, with
 * name, vicinity, distance and up to five stars. Distances are computed once in the constructor
 * and kept in listdistResultOrdered. Items is built in the same order, so position i in both lists
 * refers to the same place. Nothing is recalculated when the location changes later.
 */
namespace App3.Droid.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using App3.Domain;
    using App3.Domain.Views.models;
    using App3.GLModels;
    using App3.Models;
    using App3.Serializable;
    using MvvmCross;
    using Result = App3.Models.Result;

    public class SelectPOIAdapter : BaseAdapter<Result>
    {
        public List<Result> Items;
        private List<DistanceAndResult> listdistResultOrdered;
        private Activity context;
        private Typeface plain;
        private Dictionary<CheckBox, int> checkBoxlist = new Dictionary<CheckBox, int>();
        public SelectPOIAdapter(Activity context, Result[] items)
        {
            this.listdistResultOrdered = new List<DistanceAndResult>();
            // With no last known location every distance stays 0. OrderBy is a stable sort, so the
            // places then keep their incoming order.
            var lastLocation = Mvx.IoCProvider.Resolve<Domain.Intefaces.ILocationManager>().GetLastKnowLocation();
            foreach (var item in items)
            {
                // LngLat takes longitude first, then latitude.
                var posResult = new LngLat(item.geometry.location.lng, item.geometry.location.lat);
                float d = 0;
                if (lastLocation != null)
                {
                    var m = lastLocation.position;
                    d = ProjectUtility.GetDistance(posResult, m);
                }
                this.listdistResultOrdered.Add(new DistanceAndResult()
                {
                    result = item,
                    dist = d
                });
            }
            // Sorted ascending, so for distances 300, 50 and 120 the order becomes 50, 120, 300.
            this.listdistResultOrdered = this.listdistResultOrdered.OrderBy(item => item.dist).ToList();

            this.context = context;
            // Items is taken from the sorted list so that it lines up with the distances used in
            // GetView.
            this.Items = this.listdistResultOrdered.Select(item => item.result).ToList();
            var fonts = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IUtilityDomain>();
            var assets = Android.App.Application.Context.Assets;
            this.plain = Android.Graphics.Typeface.CreateFromAsset(assets, fonts.FontToUseRegular);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Result this[int position]
        {
            get { return Items[position]; }
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.SelectPOILayout, null);

            view.FindViewById<TextView>(Resource.Id.NameTextView).Text = Items[position].name;
            view.FindViewById<TextView>(Resource.Id.VicinityTextView).Text = Items[position].vicinity;
            var distString = "";
            // The distance is rounded to two decimals and given the suffix " m", so 153.456 is
            // shown as "153.46 m".
            distString = string.Format("{0} m", Math.Round(this.listdistResultOrdered[position].dist, 2));
            view.FindViewById<TextView>(Resource.Id.DistanceTextView).Text = distString;

            var arrstars = new ImageView[]
            {
                view.FindViewById<ImageView>(Resource.Id.star1),
                view.FindViewById<ImageView>(Resource.Id.star2),
                view.FindViewById<ImageView>(Resource.Id.star3),
                view.FindViewById<ImageView>(Resource.Id.star4),
                view.FindViewById<ImageView>(Resource.Id.star5),
            };
            // The rating is cut down to a whole number and a null rating counts as 0. So 3.7 shows
            // three stars, a null rating shows none, and anything from 5 up shows all five.
            var stars = (int)(Items[position].rating ?? 0);
            for (var j = 0; j < 5; j++)
            {
                arrstars[j].Visibility = stars >= (j + 1) ? ViewStates.Visible : ViewStates.Gone;
            }
            DroidUtilityStatic.OverrideFonts(Android.App.Application.Context, view, plain);
            return view;
        }
        /// <summary>
        /// Keeps each place together with its computed distance while sorting and afterwards.
        /// </summary>
        private class DistanceAndResult
        {
            public Result result { get; set; }
            public float dist { get; set; }
        }
    }
}
