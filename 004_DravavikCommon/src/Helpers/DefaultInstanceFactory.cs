/*
 * Each read of ExtendedLicense builds a new object with tier None.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Helpers
{
    public class DefaultInstanceFactory
    {
        public static ExtendedLicenseInfo ExtendedLicense =>
              new ExtendedLicenseInfo { Tier = LicenseTier.None };
    }
}
