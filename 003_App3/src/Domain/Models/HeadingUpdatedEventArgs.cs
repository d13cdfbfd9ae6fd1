/*
 * Carries a new heading value to the handlers of a heading-update event.
 */
using System;

namespace App3.Domain.Models
{
    public class HeadingUpdatedEventArgs : EventArgs
    {
        public HeadingUpdatedEventArgs(float heading)
        {
            Heading = heading;
        }

        public float Heading { get; }
    }
}
