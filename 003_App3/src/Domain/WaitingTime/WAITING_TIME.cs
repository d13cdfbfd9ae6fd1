/*
 * Lists the waiting time bands from shortest to longest, ending with Closed.
 */
using App3.Domain.Models;
using App3.Models;

namespace App3.Domain.WaitingTime
{
    public enum WAITING_TIME
    {
        Less_30_seconds,
        Less_1_minute,
        BW_1_minute_2_minute,
        BW_2_minute_3_minute,
        BW_3_minute_5_minute,
        More_5_minute,
        /// <summary>
        /// As the last member, Closed has value 6, after More_5_minute at 5.
        /// </summary>
        Closed
    }
}
