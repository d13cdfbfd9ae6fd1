using App3.Serializable;
using System.Linq;
using System.Threading.Tasks;

namespace App3.Domain.JSONCommunication
{
    public static class PerformanceRequest
    {
        /// <summary>
        /// Publishes the run's performance figures for the actual map. Gives the web ID of the
        /// published performance, or null on failure.
        /// </summary>
        public static async Task<string> SendPerformance(RecordedPathList recordedPathList)
        {
            var performances = ProjectUtility.GetPerformanceFromRecordedPath(recordedPathList)
                .ToDictionary(item => item.Key.ToString(), item => item.Value.DoubleValue);
            var result = await JsonRequest.SendAsync(ProjectUtility.AddPerformance,
                new { MapID = Map.ActualMap.IdMap, Performances = performances });
            return string.IsNullOrWhiteSpace(result) ? null : result.Trim();
        }
    }
}
