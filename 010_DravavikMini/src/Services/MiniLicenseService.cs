using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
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
        private readonly Subject<LicenseInfo> _licenseInfoStream = new Subject<LicenseInfo>();
        public bool IsLicenseExpired => false;
        public IObservable<bool?> LicenseStream => _licenseStream;
        public IObservable<LicenseInfo> LicenseInfoStream => _licenseInfoStream;
        public LicenseInfo LicenseInfo => null;
        public void ClearResources()
        {
        }
        public Task LoadResources()
        {
            return Task.FromResult(1);
        }
    }
}
