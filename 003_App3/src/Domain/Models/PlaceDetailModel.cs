namespace App3.Domain.Models
{
    /// <summary>
    /// Body of the GSearch/GetPlaceDetail request; ID is the place's IntID.
    /// </summary>
    public class PlaceDetailModel
    {
        public int ID { get; set; }
    }
}
