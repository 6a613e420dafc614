/*
 * Combines client calls for quick setup, redundancy and default-password checks with local helpers
 * for IP and subnet handling. Each async method maps to one application-server endpoint through
 * the injected web API client, and DeleteRedundancySetting alone adds a client-side timeout. The
 * static helpers validate dotted IPv4 strings, check that an address range is ordered, and build a
 * dotted mask from a prefix length; Base64Encode builds a Basic authorization header value, and
 * none of these helpers make network calls.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using System;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    /// <summary>
    /// Provides methods for managing QuickConfig service. 
    /// </summary>
    public class QuickConfigService : IQuickConfigService
    {
        private readonly IWebApiClient _webApiClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickConfigService"/> class.
        /// </summary>
        public QuickConfigService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        /// <inheritdoc />
        public async Task<ExistenceModel> GetDefaultPwdExistence()
        {
            var commandUrl = "/AppServer/api/v1/devices/default-password";
            return await _webApiClient.GetAsync<ExistenceModel>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<List<QuickConfigModel>> GetPhysicalNetworkInterface()
        {
            var commandUrl = "/AppServer/api/v1/application-server/physical-network-interfaces";
            return await _webApiClient.GetAsync<List<QuickConfigModel>>(commandUrl).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public async Task<List<QuickConfigModel>> GetRedundancyPni(string hostIp)
        {
            // The host value selects which server's physical interfaces are listed, unlike the
            // application-server query above.
            var commandUrl = $"/AppServer/api/v1/redundancy/physical-network-interfaces?host={hostIp}";
            return await _webApiClient.GetAsync<List<QuickConfigModel>>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ErrorModel> SaveRedundancySetting(RedundencyModel redundencyModel)
        {
            // Save (POST) and read (GET) share this settings path, and the delete below uses it
            // too.
            var commandUrl = "/AppServer/api/v1/redundancy/settings";
            return await _webApiClient.PostAsync<ErrorModel, RedundencyModel>(commandUrl, redundencyModel, CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<ResponseRedundencyModel> GetRedundancySetting()
        {
            var url = "/AppServer/api/v1/redundancy/settings";
            return await _webApiClient.GetAsync<ResponseRedundencyModel>(url).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public async Task<bool> DeleteRedundancySetting(int timeoutInSecs = int.MaxValue)
        {
            var url = "/AppServer/api/v1/redundancy/settings";
            // The default int.MaxValue means no timeout: the delete is simply awaited.
            if (timeoutInSecs == int.MaxValue)
                return await _webApiClient.DeleteAsync(url).ConfigureAwait(false);

            var requestTask = _webApiClient.DeleteAsync(url);
            // Example: timeoutInSecs 5 gives a 5000 ms delay.
            var timeoutTask = Task.Delay(timeoutInSecs * 1000); 
 
            await Task.WhenAny(requestTask, timeoutTask); 
 
            // If the delay finishes first the result is false and the pending delete is not
            // cancelled; its later result is ignored. A request that completed in time returns its
            // own bool.
            return requestTask.IsCompleted && await requestTask;
        }

        /// <inheritdoc />
        public async Task<bool> QuickSetupStart(QuickStartModel model)
        {
            var url = "/AppServer/api/v1/quick-setup/start";
            return await _webApiClient.PostAsync(url, model).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public async Task<bool> QuickSetupAbort()
        {
            var url = "/AppServer/api/v1/quick-setup/abort";
            return await _webApiClient.PostApiAsync(url).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public async Task<QuickSetupReport> QuickSetupReport()
        {
            var url = "/AppServer/api/v1/quick-setup/report";
            return await _webApiClient.GetAsync<QuickSetupReport>(url).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public string Base64Encode(string username, string password)
        {
            string plainText = username + ":" + password;
            // Example: username a and password b give a:b, encoded as YTpi, so the result is Basic
            // YTpi.
            return "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }
        /// <inheritdoc />
        public async Task<bool> SwitchServer()
        {
            var url = "/AppServer/api/v1/redundancy/switch";
            // Switching sends a PUT with only the switch URL.
            return await _webApiClient.SendPutAsync(url).ConfigureAwait(false);
        }
        /// <inheritdoc />
        public static bool IsValidIP(string ipAddress)
        {
            var regex = @"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            return Regex.IsMatch(ipAddress, regex);
        }
        /// <inheritdoc />
        public static bool IsValidIpAddressRange(string fromIpAddress, string toIpAddress)
        {
            // Either address failing to parse ends the check with false before any comparison.
            if (!IPAddress.TryParse(fromIpAddress, out IPAddress startIp) || !IPAddress.TryParse(toIpAddress, out IPAddress endIp))
            {
                return false; // Invalid IP address format
            }

            byte[] startIpBytes = startIp.GetAddressBytes();
            byte[] endIpBytes = endIp.GetAddressBytes();

            // IPv4 yields 4 bytes and IPv6 16, so a mixed pair cannot be compared.
            if (startIpBytes.Length != endIpBytes.Length)
            {
                return false; // IP addresses are of different types (IPv4 vs IPv6)
            }

            for (int i = 0; i < startIpBytes.Length; i++)
            {
                if (startIpBytes[i] > endIpBytes[i])
                {
                    return false; // Invalid IP address range
                }
                else if (startIpBytes[i] < endIpBytes[i])
                {
                    return true;  // IP address range is valid
                }
            }

            return true; // IP addresses are equal, which is also a valid range
        }
        /// <inheritdoc />
        public static string GetSubNetMask(int subnetBits)
        {
            // The guard is needed because C# masks a uint shift count to five bits, so a shift by
            // 32 would leave MaxValue and give 0.0.0.0. Example: 24 gives ~0x000000FF =
            // 0xFFFFFF00, and 0 gives 0x00000000.
            var mask = subnetBits >= 32 ? uint.MaxValue : ~(uint.MaxValue >> subnetBits);
            // Convert the mask to a byte array
            var maskBytes = BitConverter.GetBytes(mask);

            // Reverse the bytes to get network byte order
            Array.Reverse(maskBytes);

            // Ensure the byte array has 4 bytes
            var fourByteArray = new byte[4];
            // On a little-endian host the reversed bytes for 24 bits are FF FF FF 00, joined as
            // 255.255.255.0.
            Array.Copy(maskBytes, fourByteArray, 4);

            // Join the bytes into dotted-decimal notation
            return string.Join(".", fourByteArray);
        }


    }
}
