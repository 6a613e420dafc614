using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Search.Helpers
{
    public static class RecordingSettingExtensions
    {
        /// <summary>
        /// The recorded stream whose profile a recording plan of the setting records; the first
        /// stream when no plan names one of them.
        /// </summary>
        public static StreamingInfoModel GetRecordingStreamSetting(this RecordingSetting recordingSetting, List<StreamingInfoModel> streams)
        {
            var profileIds = recordingSetting?.Plans?.Select(p => p.Settings?.Data?.ProfileId).Where(id => id != null).ToList() ?? [];
            return streams.FirstOrDefault(s => profileIds.Any(id => string.Equals(id, s.Id.ToString(), StringComparison.OrdinalIgnoreCase)))
                   ?? streams.FirstOrDefault();
        }
    }
}
