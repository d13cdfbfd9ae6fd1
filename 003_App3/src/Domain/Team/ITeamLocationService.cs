/*
 * Declares a team location channel: separate send and receive connections, disconnect calls and a
 * NewLocation event for incoming positions.
 */
using System;
using App3.Domain.Models;

namespace App3.Domain.Team
{
    public interface ITeamLocationService
    {
        void ConnectToSend();
        void ConnectToReceiveAsync();
        void DisconnectToSend();
        void Disconnect();
        event EventHandler<TeamUserLocationUpdatedEventArgs> NewLocation;
    }
}
