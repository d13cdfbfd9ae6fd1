/*
 * Data shapes for a place lookup reply: each Result converts its geographic location into a screen
 * point on the current map, and PlacesRootObject holds a list of results or a single one, plus a
 * paging token and a status.
 */
using App3.Domain.Models;
using App3.Serializable;
using System.Collections.Generic;

namespace App3.Models
{
    public class Result : BaseResult
    {
        public override System.Drawing.PointF GetMediumScreenPoint()
        {
            GLComponents.Models.IVector3 pointf = Map.ActualMap.GetScreenPointFromLngLat(new LngLat(geometry.location.lng, geometry.location.lat));
            mediumpoint =new System.Drawing.PointF(pointf.X, pointf.Y);
            return mediumpoint;
        }
    }
    public class PlacesRootObject
    {
        public List<object> html_attributions { get; set; }
        public string next_page_token { get; set; }
        public List<Result> results { get; set; }
        public Result result { get; set; }
        public string status { get; set; }
    }
}
