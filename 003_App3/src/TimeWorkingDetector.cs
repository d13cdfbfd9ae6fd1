/*
 * Splits elapsed time into running and sleeping periods from speed samples, switching state
 * whenever a sample crosses the threshold of 5.
 */
using System;

namespace App3
{
    public class TimeWorkingDetector
    {
        public TimeSpan runningTime;
        public TimeSpan sleepingTime;
        private bool running;
        private bool firstData;
        private DateTime LastTimeUpdate;

        public TimeWorkingDetector(DateTime startTime)
        {
            running = false;
            firstData = true;
            LastTimeUpdate = startTime;
            runningTime = new TimeSpan();
            sleepingTime = new TimeSpan();
        }

        public void AddSample(float speed)
        {
            bool newresult = checkRunning(speed);
            // Time is credited only at a state change, to the state being left, so the period
            // since the last change is in neither total. The detector starts as sleeping, counted
            // from the start time.
            if(newresult != running)
            {
                if(running)
                    runningTime += DateTime.Now - LastTimeUpdate;
                else
                    sleepingTime += DateTime.Now - LastTimeUpdate;
                LastTimeUpdate = DateTime.Now;
                running = newresult;
            }
        }

        private bool checkRunning(float speed)
        {
            if (speed > 5)
                return true;
            return false;
        }
    }
}
