// Stand-in for Mono.Android's Android.OS, Android.Util, Android.Net, Android.Icu.Text, Android.Support.V4 (local
// broadcasts), Android.Locations and Android.Hardware: the device's storage, log, GPS and sensors, the last two fed
// from the device console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Stubs;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder : Android.Runtime.IJavaObject { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Device.DataDir, type));
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => Device.IsUiThread ? MainLooper : null;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = Device.Density;
    }

    // The device log: what logcat shows.
    public static class Log
    {
        static readonly List<BlockingCollection<string>> readers = new List<BlockingCollection<string>>();

        public static int Verbose(string tag, string msg) => Write("V", tag, msg);

        public static int Verbose(string tag, string format, params object[] args) => Write("V", tag, string.Format(format, args));

        static int Write(string level, string tag, string msg)
        {
            var line = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + level + "/" + tag + ": " + msg;
            lock (readers)
                foreach (var reader in readers)
                    reader.Add(line);
            return line.Length;
        }

        /// <summary>A stream of the log lines written from now on, as logcat gives them.</summary>
        internal static Stream Open()
        {
            var lines = new BlockingCollection<string>();
            lock (readers)
                readers.Add(lines);
            return new LineStream(lines);
        }

        sealed class LineStream : Stream
        {
            readonly BlockingCollection<string> lines;
            byte[] pending = new byte[0];
            int at;

            public LineStream(BlockingCollection<string> lines) { this.lines = lines; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (at == pending.Length)
                {
                    pending = Encoding.UTF8.GetBytes(lines.Take() + "\n");
                    at = 0;
                }
                int n = Math.Min(count, pending.Length - at);
                Array.Copy(pending, at, buffer, offset, n);
                at += n;
                return n;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.RelativeOrAbsolute, out uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Path => uri == null ? null : uri.IsAbsoluteUri ? uri.AbsolutePath : text.Split('?', '#')[0];

        public override string ToString() => text;
    }
}

namespace Android.Icu.Text
{
    public sealed class ListFormatter { }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat { }
}

namespace Android.Support.V4.Content
{
    // Broadcasts inside the app, delivered on the main thread.
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager instance = new LocalBroadcastManager();
        readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public static LocalBroadcastManager GetInstance(Context context) => instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
        }

        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
                matching = receivers.Where(r => r.Value.Action == intent.Action).Select(r => r.Key).ToList();
            foreach (var receiver in matching)
                Device.Post(() => receiver.OnReceive(Android.App.Application.Context, intent));
            return matching.Count > 0;
        }
    }
}

namespace Android.Locations
{
    public enum Availability { }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
    }

    // Fixes come from the device console ("gps LAT LNG [SPEED]") and reach the listeners on the main thread.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        readonly Dictionary<string, Location> last = new Dictionary<string, Location>();
        readonly List<Request> requests = new List<Request>();

        class Request
        {
            public string Provider;
            public float MinDistance;
            public ILocationListener Listener;
            public Location Sent;
        }

        /// <summary>
        /// enabledOnly is ignored and the list is fixed; Android's LocationManager leaves out
        /// disabled providers when it is true.
        /// </summary>
        public IList<string> GetProviders(bool enabledOnly) => new List<string> { GpsProvider, NetworkProvider };

        public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;

        public Location GetLastKnownLocation(string provider)
        {
            lock (last)
                return last.TryGetValue(provider, out var location) ? location : null;
        }

        /// <summary>
        /// minTime is ignored here, so only minDistance thins the updates; Android also uses it as
        /// the minimum interval between updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (requests)
                requests.Add(new Request { Provider = provider, MinDistance = minDistance, Listener = listener });
        }

        internal void Fix(Location location)
        {
            lock (last)
                last[location.Provider] = location;
            List<Request> matching;
            lock (requests)
                matching = requests.Where(r => r.Provider == location.Provider && (r.Sent == null || Meters(r.Sent, location) >= r.MinDistance)).ToList();
            foreach (var request in matching)
            {
                request.Sent = location;
                Device.Post(() => request.Listener.OnLocationChanged(location));
            }
        }

        static double Meters(Location a, Location b)
        {
            double k = Math.PI / 180, x = (b.Longitude - a.Longitude) * k * Math.Cos((a.Latitude + b.Latitude) / 2 * k), y = (b.Latitude - a.Latitude) * k;
            return Math.Sqrt(x * x + y * y) * 6371000;
        }
    }
}

namespace Android.Hardware
{
    public enum SensorType { Accelerometer = 1, MagneticField = 2 }

    public enum SensorDelay { Normal = 3 }

    public enum SensorStatus { }

    public interface ISensorEventListener : Android.Runtime.IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type) { Type = type; }

        public SensorType Type { get; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, float[] values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    // Readings come from the device console ("sensor accel|mag X Y Z", "sensor heading DEG").
    public class SensorManager : Java.Lang.Object
    {
        readonly Dictionary<SensorType, Sensor> sensors = new[] { SensorType.Accelerometer, SensorType.MagneticField }.ToDictionary(t => t, t => new Sensor(t));
        readonly List<KeyValuePair<ISensorEventListener, Sensor>> listeners = new List<KeyValuePair<ISensorEventListener, Sensor>>();

        /// <summary>
        /// A type outside this table throws KeyNotFoundException in this stub; Android's
        /// SensorManager returns null for a sensor the device lacks.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type) => sensors[type];

        /// <summary>
        /// rateUs is ignored and readings arrive only when the console feeds them; the result is
        /// always true here, whereas Android returns false when the sensor cannot be registered.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rateUs)
        {
            lock (listeners)
                listeners.Add(new KeyValuePair<ISensorEventListener, Sensor>(listener, sensor));
            return true;
        }

        internal void Feed(SensorType type, float[] values)
        {
            var e = new SensorEvent(sensors[type], values);
            List<ISensorEventListener> matching;
            lock (listeners)
                matching = listeners.Where(l => l.Value.Type == type).Select(l => l.Key).ToList();
            foreach (var listener in matching)
                Device.Post(() => listener.OnSensorChanged(e));
        }

        /// <summary>
        /// The rotation matrix R (device to world: east, north, up) from gravity and the magnetic field, and the
        /// inclination matrix I. False when the device is in free fall or the field is parallel to gravity.
        /// </summary>
        public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
        {
            double ax = gravity[0], ay = gravity[1], az = gravity[2];
            double ex = geomagnetic[0], ey = geomagnetic[1], ez = geomagnetic[2];
            double g2 = ax * ax + ay * ay + az * az;
            if (g2 < 0.01 * 9.81 * 9.81)
                return false;
            // east = field x gravity, north = gravity x east
            double hx = ey * az - ez * ay, hy = ez * ax - ex * az, hz = ex * ay - ey * ax;
            double h = Math.Sqrt(hx * hx + hy * hy + hz * hz);
            if (h < 0.1)
                return false;
            hx /= h; hy /= h; hz /= h;
            double a = Math.Sqrt(g2);
            ax /= a; ay /= a; az /= a;
            double mx = ay * hz - az * hy, my = az * hx - ax * hz, mz = ax * hy - ay * hx;
            if (R != null)
            {
                var rows = new[] { new[] { hx, hy, hz }, new[] { mx, my, mz }, new[] { ax, ay, az } };
                int stride = R.Length == 16 ? 4 : 3;
                for (int i = 0; i < R.Length; i++)
                    R[i] = 0;
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        R[r * stride + c] = (float)rows[r][c];
                if (stride == 4)
                    R[15] = 1;
            }
            if (I != null)
            {
                double e = Math.Sqrt(ex * ex + ey * ey + ez * ez);
                double cos = (ex * mx + ey * my + ez * mz) / e, sin = (ex * ax + ey * ay + ez * az) / e;
                int stride = I.Length == 16 ? 4 : 3;
                for (int i = 0; i < I.Length; i++)
                    I[i] = 0;
                I[0] = 1;
                I[stride + 1] = (float)cos;
                I[stride + 2] = (float)sin;
                I[2 * stride + 1] = (float)-sin;
                I[2 * stride + 2] = (float)cos;
                if (stride == 4)
                    I[15] = 1;
            }
            return true;
        }

        /// <summary>Azimuth (about -z, from north), pitch and roll in radians, from a rotation matrix.</summary>
        public static float[] GetOrientation(float[] R, float[] values)
        {
            int s = R.Length == 16 ? 4 : 3;
            values[0] = (float)Math.Atan2(R[1], R[s + 1]);
            values[1] = (float)Math.Asin(-R[2 * s + 1]);
            values[2] = (float)Math.Atan2(-R[2 * s], R[2 * s + 2]);
            return values;
        }
    }
}
