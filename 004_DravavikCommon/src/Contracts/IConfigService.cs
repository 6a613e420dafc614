/*
 * Reads the recording setting for a resource and sends copy-settings and numeric-id updates, each
 * of which returns a bool. It also clears held resources.
 */
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Contracts;

public interface IConfigService
{
    Task<RecordingSetting> GetRecordingSetting(string resourceId);
    Task<bool> UpdateVideosCopySettings(ApplyToRequestModel requestModel);
    Task<bool> UpdateNumericId(List<NumericIdModel> requestModel);
    void ClearResources();
}
