using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts
{
    /// <summary>
    /// Contract for reading, activating and generating license data.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Gets if the current dravavik license is expired
        /// </summary>
        bool IsLicenseExpired { get; }

        /// <summary>
        /// Nullable, so a subscriber can tell that no license state is known yet apart from true or
        /// false.
        /// </summary>
        IObservable<bool?> LicenseStream { get; }

        /// <summary>
        /// Notifies when the current license info has been received.
        /// Will return an object of <see cref="ExtendedLicenseInfo"/> otherwise will return a <c>Null</c>
        /// </summary>
        IObservable<ExtendedLicenseInfo> LicenseInfoStream { get; }

        /// <summary>
        /// Latest value also pushed on LicenseInfoStream; the summary there says this may be null.
        /// </summary>
        ExtendedLicenseInfo ExtendedLicenseInfo { get; }

        List<Country> LicenseCountries { get; }

        void LoadResources();

        void ClearResources();

        /// <summary>
        /// Offline activation takes a file and returns bytes or an error in one response.
        /// </summary>
        Task<ResponseModel<byte[], ErrorModel>> OfflineLicenceActivation(string file);

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="model">The license activation payload.</param>
        Task<ErrorModel> OnlineFreeLicenceActivation(LicenseActivationPayload model);

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="model">The license activation payload.</param>
        Task<ErrorModel> OnlineLicenceActivation(LicenseActivationPayload model);

        /// <summary>
        /// Both generators return raw file bytes for the caller to save.
        /// </summary>
        Task<byte[]> GenerateFreeLimitedVersion(LicenseActivationPayload model);

        Task<byte[]> GenerateRequestFile(LicenseActivationPayload model);

        /// <summary>
        /// Load here before reading ExtendedLicenseInfo or LicenseInfoStream.
        /// </summary>
        void LoadExtendedLicenseInfo();
    }
}
