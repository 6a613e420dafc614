using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Push;

namespace Dravavik.Common.Helpers
{
    public class DefaultInstanceFactory
    {
        public static ExtendedLicenseInfo ExtendedLicense =>
              new ExtendedLicenseInfo { Tier = LicenseTier.None };
    }
}
