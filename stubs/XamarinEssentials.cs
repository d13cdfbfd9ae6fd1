// Stand-in for the members of Xamarin.Essentials 1.8.1 that 001 and 003 call. The real package's netstandard build
// throws for DeviceDisplay and Share, and its types would clash with these, so the whole called surface is here and
// the real package must not be referenced next to this assembly.
using System;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Miles = 1 }

    public class Location
    {
        /// <summary>Great-circle distance (haversine, mean Earth radius 6371 km).</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double k = Math.PI / 180;
            double dLat = (latitudeEnd - latitudeStart) * k, dLng = (longitudeEnd - longitudeStart) * k;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(latitudeStart * k) * Math.Cos(latitudeEnd * k) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            double km = 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
            return km / 1.609344;
        }
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>The system share sheet: printed.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Device.Print("share: " + request.Title + " - " + request.Text + (request.Uri == null ? "" : " " + request.Uri));
            return Task.CompletedTask;
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Device.ScreenWidth, Device.ScreenHeight, Device.Density);
    }
}
