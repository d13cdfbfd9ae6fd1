/*
 * The shape of a place in GSearch replies as Newtonsoft.Json reads it by property name, with
 * coordinates nested under geometry.location. The JsonIgnore members hold map-side state (the GL
 * element, its button texture, whether it can be selected) and are left out of serialization.
 */
using App3.Domain.Intefaces;
using GLRendering.GLComponents;
using Newtonsoft.Json;
using System.Drawing;

namespace App3.Models
{
    /// <summary>
    /// A place of the GSearch replies, selectable on the map.
    /// </summary>
    public class BaseResult : InTheMap
    {
        public PlaceGeometry geometry { get; set; }
        public string name { get; set; }
        public string vicinity { get; set; }
        /// <summary>
        /// Null when the reply has no rating.
        /// </summary>
        public double? rating { get; set; }
        /// <summary>
        /// The value a place-detail request sends as PlaceDetailModel.ID.
        /// </summary>
        public int IntID { get; set; }

        [JsonIgnore]
        public GLBase GLTag { get; set; }
        [JsonIgnore]
        public BitmapAndTexture batButton { get; set; }
        [JsonIgnore]
        public bool SelectionEnabled { get; set; } = true;

        protected PointF mediumpoint;

        public virtual PointF GetMediumScreenPoint()
        {
            return mediumpoint;
        }
    }

    public class PlaceGeometry
    {
        public PlaceLocation location { get; set; }
    }

    public class PlaceLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}
