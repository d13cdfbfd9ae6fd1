/*
 * Carries one location update to its handlers: the position, the speed and a start time, all fixed
 * by the constructor.
 */
using System;
using App3.Serializable;

namespace App3.Domain.Models
{
    public class LocationUpdatedEventArgs : EventArgs
    {
        public LocationUpdatedEventArgs(DateTime startTime, LngLat location, float speed)
        {
            StartTime = startTime;
            Location = location;
            Speed = speed;
        }

        public DateTime StartTime { get; }

        public LngLat Location { get; }

        /// <summary>
        /// Metres per second.
        /// </summary>
        public float Speed { get; }
    }
}
