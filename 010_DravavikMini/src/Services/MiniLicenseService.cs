using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Licence stub: reports a non-expired licence with no licence details, so features gated on
    /// expiry stay available.
    /// </summary>
    public class MiniLicenseService: ILicenseService
    {
        /// <summary>
        /// Neither subject is ever pushed to, so subscribers never receive a licence state or
        /// licence info.
        /// </summary>
        private readonly Subject<bool?> _licenseStream = new Subject<bool?>();
        private readonly Subject<ExtendedLicenseInfo> _licenseInfoStream = new Subject<ExtendedLicenseInfo>();
        public bool IsLicenseExpired => false;
        public IObservable<bool?> LicenseStream => _licenseStream;
        public IObservable<ExtendedLicenseInfo> LicenseInfoStream => _licenseInfoStream;
        public LicenseInfo LicenseInfo => null;
        public void ClearResources()
        {
        }
        public void LoadResources()
        {
        }

        public ExtendedLicenseInfo ExtendedLicenseInfo => null;
        public List<Country> LicenseCountries => new List<Country>();

        /// <summary>
        /// The player has no licence server, so every activation is refused.
        /// </summary>
        public Task<ResponseModel<byte[], ErrorModel>> OfflineLicenceActivation(string file)
        {
            return Task.FromResult<ResponseModel<byte[], ErrorModel>>(null);
        }

        public Task<ErrorModel> OnlineFreeLicenceActivation(LicenseActivationPayload model)
        {
            return Task.FromResult(new ErrorModel { Message = "No licence server" });
        }

        public Task<ErrorModel> OnlineLicenceActivation(LicenseActivationPayload model)
        {
            return Task.FromResult(new ErrorModel { Message = "No licence server" });
        }

        public Task<byte[]> GenerateFreeLimitedVersion(LicenseActivationPayload model)
        {
            return Task.FromResult<byte[]>(null);
        }

        public Task<byte[]> GenerateRequestFile(LicenseActivationPayload model)
        {
            return Task.FromResult<byte[]>(null);
        }

        public void LoadExtendedLicenseInfo()
        {
        }
    }
}
