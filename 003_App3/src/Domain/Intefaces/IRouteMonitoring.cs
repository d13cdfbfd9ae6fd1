/*
 * Declares a route recorder with a start and stop lifecycle, elapsed time, photo capture
 * notifications and position events.
 */
using System;

namespace App3.Domain.Intefaces
{
    public interface IRouteMonitoring
    {
        MonitoringState MonitoringStatus { get; }

        void Start();
        TimeSpan GetTimeElapsed();

        void PhotoCaptured(string filepath);

        void Stop();

        /// <summary>
        /// Nullable, so it can report that no record ID is set.
        /// </summary>
        int? LastrecID { get;   }

        string FilePath { get; }

        event RouteMonitoring.NewSpeedAndPositionEventHandler NewSpeedAndPosition;
    }
}
