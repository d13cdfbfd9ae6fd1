/*
 * One team member and their last position, as TeamLocationRequest.GetAsync reads them from JSON.
 */
using System;
using App3.Domain.Models.DB;
using App3.Serializable;

namespace App3.Domain.Models
{
    public class TeamUserLocationUpdatedEventArgs : EventArgs
    {
        public TeamUserModel User { get; set; }

        public LngLat Position { get; set; }
    }
}
