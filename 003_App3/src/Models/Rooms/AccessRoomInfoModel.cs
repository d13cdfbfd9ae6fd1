/*
 * Plain holder pairing a purchase id with a map id and a room id.
 */
namespace App3.Models.Rooms
{
    public class AccessRoomInfoModel
    {
        public string PurchaseID { get; set; }
        public int MapID { get; set; }
        public string RoomID { get; set; }
    }
}
