/*
 * Lists the place categories for requests; Rest is only an alias.
 */
using Newtonsoft.Json;

namespace App3.Domain.Models
{
    public enum GoogleRequestType
    {
        Restaurant,
        Hotel,
        BandB,
        /// <summary>
        /// Rest takes the value 0, the same as Restaurant, so the two compare equal.
        /// </summary>
        Rest = Restaurant,
    }
}
