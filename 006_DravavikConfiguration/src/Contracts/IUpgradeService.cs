using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Configuration.Contracts;

/// <summary>
/// This interface contains methods to configure the Upgrades
/// </summary>
public interface IUpgradeService
{
    /// <summary>
    /// Method to upload the upgrade file
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    Task<ResponseModel<byte[], ErrorModel>> UploadUpgradeFile(string file);

    /// <summary>
    /// Method to upgrade the version
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    Task<bool> UpgradeVersion(UpgradeversionModel model);

    /// <summary>
    /// Separate from UpgradeVersion and takes its own model type, so recorder upgrades go through
    /// this call only.
    /// </summary>
    Task<bool> UpgradeNvrVersion(UpgradeNvrModel model);
}
