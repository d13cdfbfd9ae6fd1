/*
 * Two states, STANDBY and STARTED, for monitoring.
 */
namespace App3
{
    public enum MonitoringState {STANDBY,STARTED}
}
