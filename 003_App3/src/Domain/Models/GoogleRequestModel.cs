namespace App3.Domain.Models
{
    /// <summary>
    /// Body of the GSearch/index request: the places of one kind near a map.
    /// </summary>
    public class GoogleRequestModel
    {
        public int MapID { get; set; }

        public GoogleRequestType GoogleRequestType { get; set; }
    }
}
