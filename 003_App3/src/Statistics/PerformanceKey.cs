/*
 * Names the performance statistics keys, numbered from USER_NAME as 0 to DISLIVELLOTOT_M as 8.
 */
using App3.Serializable;

namespace App3.Statistics
{
    public enum PerformanceKey
    {
        USER_NAME,
        MAXSPEED,
        MEANSPEED,
        KM,
        NSLOPES,
        SLOPES_AT_H,        
        EFFECTIVETIME_H,
        TIMERATIO,
        DISLIVELLOTOT_M,
    }
}
