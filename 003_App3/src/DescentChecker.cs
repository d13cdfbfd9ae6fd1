/*
 * Keeps the map elevations of the last five positions and classifies their trend as rising (true),
 * falling (false) or unclear (null). Each SetPosition call looks up the elevation, updates the
 * window and evaluates the whole window again.
 */
using System.Collections.Generic;
using App3.Serializable;

namespace App3
{
    public class DescentChecker
    {
        List<float> altitudes = new List<float>();
        bool? Growing = null;

        public bool? SetPosition(LngLat lnglat)
        {
            float Elevation = Map.ActualMap.GetElevationFromLngLat(lnglat);
            altitudes.Add(Elevation);

            if (altitudes.Count > 5)
                altitudes.RemoveAt(0);

            Growing = CheckGrowing();

            return Growing;

        }



        /// <summary>
        /// Equal neighbours count as rising. Example: 10, 9, 9, 8 reads falling and then rising, so
        /// the result is null. Two equal pairs anywhere in the window also give null, and so do
        /// fewer than two samples.
        /// </summary>
        private bool? CheckGrowing()
        {
            bool? value = null;

            int sameCount = 0;

            for (var i = 0; i < altitudes.Count - 1; i++)
            {
                if (altitudes[i] == altitudes[i + 1])
                    sameCount++;
                if (sameCount >= 2)
                    return null;
                if (value == null)
                    value = altitudes[i] > altitudes[i + 1] ? false : true;
                else
                {
                    if (((altitudes[i] > altitudes[i + 1] ) ? false : true) != value)
                        return null;
                }
            }

            return value;
        }

    }
}
