using App3.Domain.Models;
using App3.Serializable;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App3.Domain.JSONCommunication
{
    public static class TeamLocationRequest
    {
        /// <summary>
        /// Gives the signed-in user's position to the room; the server keeps each user's last one.
        /// </summary>
        public static Task SendAsync(string roomid, LngLat position)
        {
            return JsonRequest.SendAsync(string.Format(ProjectUtility.TeamPositionURL, roomid), position);
        }

        /// <summary>
        /// The last positions of the room's other users; none on failure.
        /// </summary>
        public static async Task<List<TeamUserLocationUpdatedEventArgs>> GetAsync(string roomid)
        {
            var result = await JsonRequest.SendAsync(string.Format(ProjectUtility.TeamPositionURL, roomid));
            return result == null ? new List<TeamUserLocationUpdatedEventArgs>() : JsonConvert.DeserializeObject<List<TeamUserLocationUpdatedEventArgs>>(result);
        }
    }
}
