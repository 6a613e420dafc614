/*
 * Declares operations on the events database settings: reading the current details, checking the
 * existing or a remote connection, and changing the user credentials or the database itself. The
 * check calls return a bool; the change calls return an ErrorModel.
 */
using System.Threading.Tasks;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IEventsDbSettingsService
    {
        Task<EventsDbSettingsModel> GetEventDetails();
        Task<bool> CheckExistingDbConnection(EventDbCheckConnectionModel model);
        Task<ErrorModel> ChangeDbUserCredentials(EventDbCheckConnectionModel model);
        Task<bool> CheckDatabaseRemoteConnection(EventDbCheckRemoteConnectionModel model);
        Task<ErrorModel> ChangeDatabase(EventDbCheckRemoteConnectionModel model);
    }
}
