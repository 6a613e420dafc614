/*
 * Posts the request to the audit-log-by-category endpoint and turns the returned JSON object into
 * an ActivityModel that maps each key to a list of activity names.
 */
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Services
{

    public class ActivityMappingService : IActivityMappingService
    {
        private readonly IWebApiClient _webApiClient;

        public ActivityMappingService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }



        public async Task<ActivityModel> GetActivitiesAsync(ActivityMappingRequestData requestData )
        {
            string url = $"/AppServer/api/v1/audit-logs/audit-log-by-category";

            // A null response becomes an empty map. A string value is split on commas, with blank
            // entries dropped and names trimmed, so "a, b,,c" gives [a, b, c]. An array value is
            // read as a string list, and any other token type maps to null.
            var data = ((IDictionary<string, JToken>)((await _webApiClient.PostAsync<object, ActivityMappingRequestData>(url, requestData, CancellationToken.None)) ?? new Dictionary<string, JToken>()))
                .ToDictionary(
                    kv => kv.Key,
                    kv => kv.Value.Type == JTokenType.String
                        ? ((string)kv.Value)
                            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(activity => activity.Trim()).ToList()
                        : kv.Value.Type == JTokenType.Array
                            ? kv.Value.ToObject<List<string>>()
                            : null
                );

      
            return new ActivityModel
            {
                Data = data
            };
        }
    }
}
