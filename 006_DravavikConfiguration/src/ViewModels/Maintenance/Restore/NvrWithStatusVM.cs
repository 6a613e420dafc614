/*
 * Pairs an Nvr with a status text that starts as Offline. DisplayName is built only once, in the
 * constructor, from host, name and status, so later Status changes don't update it; with no
 * EndPoint it stays null.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore
{
    public class NvrWithStatusVM : ChangeNotifier
    {
        public const string OfflineText = "Offline";

        public string Status { get; set; } = OfflineText;

        public NvrWithStatusVM(Nvr nvr)
        {
            Nvr = nvr;

            if (nvr?.EndPoint != null)
            {
                DisplayName = $"{Nvr.EndPoint.Host} {Nvr.Name} ({Status})";
            }
        }

        public Nvr Nvr { get; set; }
        public string DisplayName { get; set; }
    }
}
