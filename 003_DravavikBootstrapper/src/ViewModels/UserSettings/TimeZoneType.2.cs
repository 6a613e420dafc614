/*
 * Declares a three-value enum, Local, Server and Custom, for choosing which time zone applies.
 */
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Service.Contracts;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public enum TimeZoneType
    {
        Local,
        Server,
        Custom
    }
}
