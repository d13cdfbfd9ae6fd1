/*
 * Declares a location source that raises events for position and heading changes and keeps a last
 * known speed and position. Mock updates start separately from real ones, and an accuracy target
 * can be set.
 */
using App3.Domain.Models;
using System;
using App3.Serializable;

namespace App3.Domain.Intefaces
{
    public interface ILocationManager
    {
        double DesiredAccuracy { get; set; }

        bool IsMocking { get; set; }

        void StartLocationUpdate();

        void StartMockingLocationUpdate();

        event System.EventHandler<LocationUpdatedEventArgs> LocationUpdated;
        event System.EventHandler<HeadingUpdatedEventArgs> HeadingUpdated;
        void ShowWarningMessage();
        SpeedAndPosition GetLastKnowLocation();
    }
}
