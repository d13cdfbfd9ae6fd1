/*
 * Detects a steady rise or descent from the map elevations of the last five positions. SetPosition
 * returns true once the same direction has held for several consecutive updates, and Value exposes
 * the latest direction, which is null before the first call.
 */
using App3.Serializable;
using System.Collections.Generic;
using static App3.RouteMonitoring;

namespace App3
{
    public class DescentChecker2
    {
        List<float> altitudes = new List<float>();
        bool? LastGrowing = null;
        int isthesamecounter;

        public bool SetPosition(LngLat lnglat)
        {
            var Elevation = Map.ActualMap.GetElevationFromLngLat(lnglat);

            altitudes.Add(Elevation);

            if (altitudes.Count > 5)
                altitudes.RemoveAt(0);
            
            float totalpercentage = 0;
            for (int i = 0; i < altitudes.Count-1; i++)
            {
                // Averages the ratios between consecutive elevations: 100 then 110 gives 1.1,
                // which is above 1, so rising. With a single sample the mean is 0/0, which is not
                // above 1.
                totalpercentage += (altitudes[i + 1] ) / (altitudes[i ]);
            }
            float mean = totalpercentage / (altitudes.Count - 1);
            bool growing = mean > 1;
            // The counter restarts at each change of direction, so true first comes on the fifth
            // consecutive call with the same direction.
            isthesamecounter++;
            if (LastGrowing != growing)
                isthesamecounter = 0;
            LastGrowing = growing;
            return (isthesamecounter > 3);

        }

        public bool? Value { get { return LastGrowing; } }
    }
}
