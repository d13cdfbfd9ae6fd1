/*
 * Fetches the best value for each performance measurement through Authenticator and, when nothing
 * comes back, falls back to a fixed set of default values. PerformanceItem holds one measurement's
 * value, rounds it on assignment, formats it for display according to its key and rates another
 * value on a scale of 0 to 5 against it. The three static arrays on PerformanceItem hold the
 * header image, label and unit of each measurement.
 */
using App3.NET;
using App3.Statistics;
using App3.Domain.sqlite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App3.Statistics
{
    public static class OnlinePerformanceGather
    {
        public static async Task<Dictionary<PerformanceKey, PerformanceItem>> GetTheBestPerformance()
        {
            bool online = false;
            Dictionary<PerformanceKey, PerformanceItem> dict = await Authenticator.GetBestPerformanceForEachMeasurement();

            // A null or empty result counts as offline and is replaced by the defaults below.
            if (dict != null)
                if (dict.Count > 0)
                    online = true;
            if(!online)
            {
                dict = new Dictionary<PerformanceKey, PerformanceItem>();
                dict.Add(PerformanceKey.DISLIVELLOTOT_M, new PerformanceItem(PerformanceKey.DISLIVELLOTOT_M) { DoubleValue = 12000 });
                // 1000 * 60 * 60 * 5 = 18,000,000 milliseconds, i.e. five hours, matching the
                // millisecond value StringToDisplay expects for this key.
                dict.Add(PerformanceKey.EFFECTIVETIME_H, new PerformanceItem(PerformanceKey.EFFECTIVETIME_H) { DoubleValue = 1000 * 60 * 60 * 5 });
                dict.Add(PerformanceKey.MAXSPEED, new PerformanceItem(PerformanceKey.MAXSPEED) { DoubleValue = 30 });
                dict.Add(PerformanceKey.MEANSPEED, new PerformanceItem(PerformanceKey.MEANSPEED) { DoubleValue = 30 });
                dict.Add(PerformanceKey.KM, new PerformanceItem(PerformanceKey.KM) { DoubleValue = 50 });
                dict.Add(PerformanceKey.NSLOPES, new PerformanceItem(PerformanceKey.NSLOPES) { DoubleValue = 40 });
                dict.Add(PerformanceKey.SLOPES_AT_H, new PerformanceItem(PerformanceKey.SLOPES_AT_H) { DoubleValue = 10 });
                dict.Add(PerformanceKey.TIMERATIO, new PerformanceItem(PerformanceKey.TIMERATIO) { DoubleValue = 80 });
                dict.Add(PerformanceKey.USER_NAME, new PerformanceItem(PerformanceKey.USER_NAME) { StringValue = "USERNAME" });


            }
            return dict;

        }
    }

    public class PerformanceItem
    {
        public PerformanceKey key;

        /// <summary>
        /// Three parallel arrays with nine entries in the same order, so index i refers to the same
        /// measurement in each; the labels are translated once, during static initialization.
        /// </summary>
        public static readonly string[] HeaderImagesName = new string[] { "username.png", "maxspeedmenu.png", "meanspeed.png", "distance.png", "slopes.png", "slopeshours.png", "skitime.png", "skirest.png", "drop.png" };
        public static readonly string[] PerformanceItemStr = new string[] { DBLanguageWrapper.Translate("User Name", 10000), DBLanguageWrapper.Translate("Max Speed", 10000), DBLanguageWrapper.Translate("Mean Speed", 10000), DBLanguageWrapper.Translate("Traveled Distance", 10000), DBLanguageWrapper.Translate("Slopes", 10000), DBLanguageWrapper.Translate("Slopes / hours", 10000), DBLanguageWrapper.Translate("Ski Time", 10000), DBLanguageWrapper.Translate("Time Ratio", 10000), DBLanguageWrapper.Translate("Drop", 10000) };
        public static readonly string[] PerformanceItemStrUnits = new string[] { "User Name", "Km/h", "Km/h", "Km", "", "Slopes/h", "", "%", "m" };

        private double doubleValue;
        public string StringValue;

        public PerformanceItem(PerformanceKey pkey)
        {
            key = pkey;
        }

        /// <summary>
        /// Rounded to two decimals on assignment, e.g. 3.14159 is stored as 3.14.
        /// </summary>
        public double DoubleValue { get => doubleValue; set=> doubleValue = System.Math.Round(value, 2); }

        /// <summary>
        /// Scales a value against this best value and truncates it: with a best of 30, a value of
        /// 18 gives 5 * 18 / 30 = 3; values above the best give more than 5.
        /// </summary>
        public int Get5StarPerf(double value)
        {
            return (int)(5 * value / DoubleValue);
        }

        public string StringToDisplay
        {
            get {
                switch (key)
                {
                    case PerformanceKey.USER_NAME:
                        // An empty user name is replaced in place with a single space, which is
                        // also returned for keys not handled in the switch.
                        if (StringValue == "")
                            StringValue = " ";
                        return StringValue;
                    case PerformanceKey.MAXSPEED:
                    case PerformanceKey.MEANSPEED:
                        return DoubleValue.ToString() + " km/h";
                    case PerformanceKey.KM:
                        return DoubleValue.ToString() + " km";
                    case PerformanceKey.NSLOPES:
                        return DoubleValue.ToString();
                    case PerformanceKey.SLOPES_AT_H:
                        return DoubleValue.ToString();
                    case PerformanceKey.DISLIVELLOTOT_M:
                        return DoubleValue.ToString() + " m";
                    case PerformanceKey.TIMERATIO:
                        return DoubleValue.ToString();
                    case PerformanceKey.EFFECTIVETIME_H:
                        // Only the hours component is shown, so 18,000,000 ms displays as
                        // "5h:0':0''", and durations of a day or more lose the whole days.
                        var ts = System.TimeSpan.FromMilliseconds(DoubleValue);
                        return string.Format("{0}h:{1}':{2}''", ts.Hours, ts.Minutes, ts.Seconds);

                }
                return " ";
            }
        }


    }
}
