/*
 * Holds one plotted series together with the objects that display it. The zoom window is two
 * fractions from 0 to 1 that the property getters apply when they are read. Values set through
 * ListVvalues are smoothed once and stored. Reading ListVvalues returns the slice that lies in the
 * window. Reading ListHvalues or ListHvaluesTimes returns a new, evenly spaced axis with as many
 * points as the stored list, covering the zoomed span.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    public class ValuesPacket
    {
        /// <summary>
        /// Fractions of the full series, kept between 0 and 1 by the property setters.
        /// </summary>
        private float _PercentualStartZoom;
        private float _PercentualStopZoom;
        public List<PointF> pointsPath;
        public string horizontalName;

        public string ValueName;
        public string horizontalunit;
        public string unit;
        public IColor color;
        public List<double> _ListVvalues;

        public double[] interpoletedValues;
        public List<double> _ListHvalues;
        public List<DateTime> _ListHvaluesTimes;
        public double MaxValue;
        public double MinValue;
        public GLTransparent glimageGraph;
        public GLTransparent glCircle;
        public bool shown;
        public GLText2D gltextValue;
        public GL2DButton glShowHide;
        public BitmapAndTexture bathide, batshow, batCircle;

        /// <summary>
        /// Assigns through the properties, so the vertical values are filtered here. The zoom
        /// starts as the full range, 0 to 1.
        /// </summary>
        public ValuesPacket(string ValueName, string horizontalName, string unit, string horizontalunit,
            IColor color, List<double> listVvalues, List<double> listHvalues, List<DateTime> listHvaluesTime,
            double MaxValue, double MinValue)
        {
            this.ValueName = ValueName;
            this.unit = unit;
            this.horizontalunit = horizontalunit;
            this.ListVvalues = listVvalues;
            this.color = color;
            this.ListHvalues = listHvalues;
            this.ListHvaluesTimes = listHvaluesTime;
            this.MaxValue = MaxValue;
            this.MinValue = MinValue;
            this.horizontalName = horizontalName;
            this.shown = true;
            PercentualStartZoom = 0f;
            PercentualStopZoom = 1f;
        }

        public float PercentualStartZoom
        {
            get { return _PercentualStartZoom; }
            // Values outside 0–1 are ignored and the previous value stays. Nothing checks that
            // start is at most stop.
            set { if (value >= 0f && value <= 1f) _PercentualStartZoom = value; }
        }

        public float PercentualStopZoom
        {
            get { return _PercentualStopZoom; }
            set { if (value >= 0f && value <= 1f) _PercentualStopZoom = value; }
        }

        public List<double> ListVvalues
        {
            get
            {
                // The int casts truncate. For example, with Count 100, start 0.25 and stop 0.75,
                // this returns GetRange(25, 50).
                int start = (int) (_ListVvalues.Count*_PercentualStartZoom);
                int stop = (int) (_ListVvalues.Count*_PercentualStopZoom);

                return this._ListVvalues.GetRange(start, stop - start);
            }
            // Stores the output of Utility.Savitzky_Golayfilter as a new list, not the caller's
            // list.
            set
            {
                //filter the results
                _ListVvalues = Utility.Savitzky_Golayfilter(value.ToArray()).ToList();
            }
        }

        public List<double> ListHvalues
        {
            get
            {
                // Example: 11 stored values from 0 to 10 with a zoom of 0.2–0.6 return 2, 2.4, …,
                // 6. This uses only the first and last stored values. An empty list throws here.
                var startvalue = _ListHvalues[0];
                var stopvalue = _ListHvalues[_ListHvalues.Count - 1];

                var startvalueplus = startvalue + (stopvalue - startvalue)*_PercentualStartZoom;
                var stopvalueplus = startvalue + (stopvalue - startvalue)*PercentualStopZoom;

                // Dividing by Count − 1 puts the last point on the window end. With a single value
                // this is 0/0.
                double delta = (stopvalueplus - startvalueplus)/(_ListHvalues.Count - 1);

                var tempList = new List<double>();

                for (int i = 0; i < _ListHvalues.Count; i++)
                    tempList.Add(startvalueplus + i*delta);

                return tempList;
            }
            set
            {
                _ListHvalues = value;
            }
        }

        public List<DateTime> ListHvaluesTimes
        {
            get
            {
                // A null time list is the only case that returns null instead of a list.
                if (_ListHvaluesTimes == null) return null;

                // The tick arithmetic uses long, so the interval division truncates. With a single
                // timestamp it throws DivideByZeroException.
                long startvalue = _ListHvaluesTimes[0].Ticks;
                long stopvalue = _ListHvaluesTimes[_ListHvaluesTimes.Count - 1].Ticks;

                var startvalueplus = startvalue + (long) ((stopvalue - startvalue)*_PercentualStartZoom);
                var stopvalueplus = startvalue + (long) ((stopvalue - startvalue)*PercentualStopZoom);

                // As in ListHvalues the last timestamp falls on the window end.
                long delta = (stopvalueplus - startvalueplus)/(_ListHvaluesTimes.Count - 1);

                var tempList = new List<DateTime>();

                for (int i = 0; i < _ListHvaluesTimes.Count; i++)
                    tempList.Add(new DateTime(startvalueplus + i*delta));

                return tempList;
            }
            set
            {
                _ListHvaluesTimes = value;
            }
        }

        /// <summary>
        /// Returns the first stored timestamp and ignores the zoom. This throws if no time list was
        /// given.
        /// </summary>
        public DateTime StartTime
        {
            get { return _ListHvaluesTimes[0]; }
        }
    }
}
