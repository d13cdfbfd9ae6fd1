using App3.Models.Rooms;
using System.Threading.Tasks;

namespace App3.Domain.JSONCommunication
{
    public static class RoomsAccessRequest
    {
        /// <summary>
        /// Asks the server to let the signed-in user into the room of the scanned code. True only
        /// when the server answers true.
        /// </summary>
        public static async Task<bool> TryAccessAsync(AccessRoomInfoModel accessRoomInfo)
        {
            var result = await JsonRequest.SendAsync(ProjectUtility.accessRoomRequestURL, accessRoomInfo);
            return bool.TryParse(result?.Trim(), out bool ok) && ok;
        }
    }
}
