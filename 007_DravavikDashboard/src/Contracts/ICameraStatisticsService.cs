/*
 * Declares an async contract that returns a list of NVR statistics for a string ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models.NVR;

namespace Dravavik.Dashboard.Contracts
{
    public interface ICameraStatisticsService
    {
        Task<List<NvrStatistics>> GetUserStatistics(string ID);
    }
}
