/*
 * Supplies the app's position and compass heading on Android, either from the platform location
 * providers or by replaying map path coordinates in a background task. Both sources raise
 * LocationUpdated and pass along the shared StartTime. Heading is worked out from the latest
 * accelerometer and magnetometer readings and raised through HeadingUpdated. StartLocationUpdate
 * turns mocking off and registers the real listeners once. StartMockingLocationUpdate stamps
 * StartTime and starts the replay loop, which runs until IsMocking becomes false or bstop is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Widget;
using App3.Domain;
using App3.Domain.Intefaces;
using App3.Domain.Models;
using App3.Serializable;
using OpenTK;
using Android.Hardware;
using Android.Support.V4.Content;
using Android.OS;

namespace App3.Droid.Background
{
    /// <summary>
    /// The same instance is registered both as location listener and as sensor listener, so the
    /// platform calls back into OnLocationChanged and OnSensorChanged on this object.
    /// </summary>
    public class DroidLocationManager : Java.Lang.Object, ILocationManager, ILocationListener,ISensorEventListener
    {


        LocationManager locationManager;
        Android.Hardware.SensorManager sensorManager;
        bool _started;
        Android.Hardware.Sensor mSensorMagnetic;
        Android.Hardware.Sensor mSensorAccelerometer;

        public DroidLocationManager()
        {
            _started = false;
            // Mocking is reported as on until StartLocationUpdate switches it off; the replay loop
            // checks this flag on every step.
            _isMocking = true;
            if (locationManager == null)
            {
                locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            }
            sensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
            // These two sensors feed OnSensorChanged, whose readings are combined into the
            // heading.
            mSensorMagnetic = sensorManager.GetDefaultSensor(Android.Hardware.SensorType.MagneticField);
            mSensorAccelerometer = sensorManager.GetDefaultSensor(Android.Hardware.SensorType.Accelerometer);

        }

        //set precision
        public double DesiredAccuracy { get; set; }
        public event EventHandler<HeadingUpdatedEventArgs> HeadingUpdated;
        public event EventHandler<LocationUpdatedEventArgs> LocationUpdated;


        bool _isMocking;
        public bool IsMocking
        {
            get => _isMocking; set { _isMocking = value; }

        }

        /// <summary>
        /// Three-value buffers holding the latest x, y and z readings; each new sensor event
        /// overwrites its own buffer only.
        /// </summary>
        float[] accelerometerReading = new float[3];
        float[] magnetometerReading = new float[3];

        /// <summary>
        /// A 3x3 rotation matrix stored row by row (9 values); orientationAngles receives azimuth,
        /// pitch and roll in radians.
        /// </summary>
        float[] rotationMatrix = new float[9];
        float[] orientationAngles = new float[3];

        bool bstop = true;
        Task MockingTask;
        DateTime StartTime;
        public void StartMockLocations()
        {
            // Without a loaded map there are no coordinates to replay, so the call leaves every
            // flag as it was.
            if (Map.ActualMap == null)
                return;
            IsMocking = true;
            bstop = false;

            // Only one replay task is created at a time; calling again while it runs just resets
            // the flags the loop reads.
            if (MockingTask == null || MockingTask.IsCompleted)
            {
                MockingTask = new Task(() => {


                    float speed = 0f;





                    List<Path> pth = Map.ActualMap.GetPaths();


                    List<Path> pths = new List<Path>();


                    // The first path of each of the five kinds is taken in this fixed order; a
                    // kind that has none adds a null, which OfType skips below.
                    pths.Add(pth.FirstOrDefault(item => item.GetTipoPercorso() == Percorso.Risalita));
                    pths.Add(pth.FirstOrDefault(item => item.GetTipoPercorso() == Percorso.Agonistica));
                    pths.Add(pth.FirstOrDefault(item => item.GetTipoPercorso() == Percorso.Pista));
                    pths.Add(pth.FirstOrDefault(item => item.GetTipoPercorso() == Percorso.Risalitanonagonistica));
                    pths.Add(pth.FirstOrDefault(item => item.GetTipoPercorso() == Percorso.Avvistamento));

                    IEnumerable<LngLat> coordinates = null;



                    // Coordinates are joined into one route in the order above, so the replay
                    // walks Risalita first, then Agonistica, Pista, Risalitanonagonistica and
                    // Avvistamento.
                    foreach (var item in pths.OfType<Path>())
                    {
                        if (item != null)
                        {
                            if (coordinates == null)
                                coordinates = item.getPathCoord().AsEnumerable();
                            else
                                coordinates = coordinates.Concat(item.getPathCoord());

                        }

                    }
                    // If none of the five kinds exists, coordinates stays null and ToArray throws inside
                    // the task.
                    LngLat[] lngLat = coordinates.ToArray();


                    // The index is incremented before use, so for a 3-point route the points
                    // emitted are 1, 2, 0, 1, and so on, wrapping to 0 past the last.
                    int pointIndex = 0;

                    while (true)
                    {
                        if (bstop || IsMocking == false) break;
                        // The reported speed cycles 1, 2 … 9, 0, 1: reaching 10 resets it to 0.
                        speed++;
                        if (speed == 10)
                            speed = 0;

                        if (++pointIndex > lngLat.Length - 1)
                            pointIndex = 0;
                        LocationUpdated?.Invoke(this, new LocationUpdatedEventArgs(StartTime, lngLat[pointIndex], speed));
                        // One replayed point is raised every 600 ms.
                        System.Threading.Thread.Sleep(600);
                    }
                });

                MockingTask.Start();

                // The sensor listeners are registered here too, so heading keeps updating while
                // mocked positions are replayed.
                sensorManager.RegisterListener(this, mSensorMagnetic, SensorDelay.Normal);
                sensorManager.RegisterListener(this, mSensorAccelerometer, SensorDelay.Normal);

            }

        }
        public void Dispose()
        {
        }

        //return current location like a struct
        public SpeedAndPosition GetLastKnowLocation()
        {

            Android.Locations.Location position = getLastKnownLocation();
            if (position == null) return null;


            // Speed and the other numeric fields are set to 0, and the timestamp is the current
            // time rather than the time of the fix.
            return new SpeedAndPosition(position.Longitude, position.Latitude, 0, DateTime.Now, 0);
        }

        //return the most accurate location
        Android.Locations.Location getLastKnownLocation()
        {
            // Only enabled providers are asked. Among their cached fixes, the one with the
            // smallest Accuracy value is kept, since Android reports accuracy as an error radius
            // in metres.
            IList<string> providers = locationManager.GetProviders(true);
            Android.Locations.Location bestLocation = null;
            foreach (string provider in providers)
            {
                Android.Locations.Location l = locationManager.GetLastKnownLocation(provider);
                if (l == null)
                {
                    continue;
                }
                if (bestLocation == null || l.Accuracy < bestLocation.Accuracy)
                {
                    bestLocation = l;
                }
            }
            return bestLocation;
        }

        //add event for changelocation
        public void OnLocationChanged(Android.Locations.Location location)
        {
            if (location == null) return;

            // Speed is passed through as the provider reports it; the shared StartTime marks the
            // start of the session.
            LocationUpdated?.Invoke(this, new LocationUpdatedEventArgs(StartTime, new LngLat(location.Longitude,
            location.Latitude), location.Speed));
        }

        //nonn used 
        public void OnProviderDisabled(string provider)
        {

        }
        //nonn used 
        public void OnProviderEnabled(string provider)
        {

        }

        //nonn used 
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {

        }

        public void ShowWarningMessage()
        {

            //don't do anythis
        }

        public void StartLocationUpdate()
        {
            try
            {
                // Clearing this flag also makes a running replay loop exit on its next step.
                IsMocking = false;
                // Only the first call that succeeds registers listeners; later calls just turn mocking off.
                if (_started) return;
                // The flag is set before registering; if registration throws, the catch clears it
                // so a later call tries again.
                _started = true;
                StartTime = DateTime.Now;
                if (locationManager.IsProviderEnabled(LocationManager.GpsProvider))
                {
                    // A minimum time of 0 and a minimum distance of 5 metres. With GPS enabled,
                    // both GPS and network providers report, so fixes from both arrive in
                    // OnLocationChanged.
                    locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 5, this);
                    locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 5, this);
                }
                else
                {
                    locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 5, this);
                }
                sensorManager.RegisterListener(this, mSensorMagnetic, SensorDelay.Normal);
                sensorManager.RegisterListener(this, mSensorAccelerometer, SensorDelay.Normal);
            }
            catch (Exception ex)
            {
                _started = false;
            }
        }

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }

        public void OnSensorChanged(SensorEvent e)
        {
            // Only the first three values (x, y, z) of the event are copied into the matching
            // buffer.
            if (e.Sensor.Type == SensorType.Accelerometer)
            {
                for (int i = 0; i < accelerometerReading.Length; i++)
                    accelerometerReading[i] = e.Values[i];
            }
            else if (e.Sensor.Type == SensorType.MagneticField)
            {
                for (int i = 0; i < magnetometerReading.Length; i++)
                    magnetometerReading[i] = e.Values[i];
            }
            // Heading is recomputed after each reading from either sensor, always from the latest
            // values of both buffers.
            updateOrientationAngles();
        }

        public  void updateOrientationAngles()
        {
            // Compute rotation matrix.
            SensorManager.GetRotationMatrix(rotationMatrix, null, accelerometerReading, magnetometerReading);

            // Compute Tilt and Orientation Angles.
            SensorManager.GetOrientation(rotationMatrix, orientationAngles);

            // Azimuth in degrees falls between -180 and 180; adding 360 and taking modulo 360 maps
            // it to 0–360, e.g. -90° becomes 270°.
            float heading = (MathHelper.RadiansToDegrees(orientationAngles[0]) + 360) % 360;
            HeadingUpdated?.Invoke(this, new HeadingUpdatedEventArgs(heading));
        }

        public void StartMockingLocationUpdate()
        {
            // StartTime is stamped first so that every replayed event carries the time of this
            // call.
            StartTime = DateTime.Now;
            StartMockLocations();
        }
    }
}
