/*
 * Resolves the server address the client talks to, and exposes two process-wide flags read from
 * environment variables. ServerUrl and WebSocketUrl stay null until UpdateServer runs.
 * UpdateServer falls back to the DefaultServer app setting when it is given null.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using System.Configuration;

namespace Dravavik.Common.Services
{
    public class AppConfigService : IAppConfigService
    {
        private static bool? _debugMode;
        private static bool? _qaMode;

        /// <summary>
        /// The variable is read on first access and cached, so later changes to the environment are
        /// not seen.
        /// </summary>
        public static bool DebugModeEnabled => _debugMode ??= GetEnvironmentValue("DebugMode");
        public static bool QAModeEnabled => _qaMode ??= GetEnvironmentValue("QAMode");

        private readonly List<string> _httpsPorts = new List<string>
        {
            ":443", ":631", ":664", ":832", ":1129", ":1184", ":2381",
            ":4036", ":4849", ":5443", ":5989", ":5990", ":6443", ":6771",
            ":7202", ":7443", ":7677", ":8243", ":8443", ":8991", ":9295",
            ":9443", ":9444", ":16993", ":20003",
        };

        private string _server;

        public string DefaultServer { get; }

        public string ServerUrl { get; private set; }

        public string WebSocketUrl { get; private set; }

        public string ProcessProtocol(string serverUrl)
        {
            if (serverUrl.StartsWith("http"))
            {
                return serverUrl;
            }

            var isHttps = _httpsPorts.Any(serverUrl.Contains);

            return isHttps == false ? $"http://{serverUrl}" : $"https://{serverUrl}";
        }

        public void UpdateServer(string server)
        {
            GlobalState.LoggedInServer = server;
            _server = server;
            var serverUrl = _server ?? DefaultServer;
            ServerUrl = ProcessProtocol(serverUrl);
            WebSocketUrl = ServerUrl.Replace("http", "ws");
        }

        private static bool GetEnvironmentValue(string key)
        {
            string variableString = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.Process);
            // bool.TryParse ignores case, so "TRUE" turns a flag on. A missing or unparsable value
            // leaves result false.
            _ = bool.TryParse(variableString, out bool result);
            return result;
        }

        public AppConfigService()
        {
            DefaultServer = ConfigurationManager.AppSettings["DefaultServer"];
        }
    }
}
