/*
 * Composes the mini view from a tab view model and a resource tree view model, both filled in by
 * Unity property injection; resources are shown by default.
 */
using Unity;
using Dravavik.Common.UI.ViewModels;


namespace Dravavik.Monitoring.DravavikMini.ViewModels
{
    public class MiniVm : LocaleVm
    {
        [Dependency]
        public MiniTabVm TabVm { get; set; }

        [Dependency]
        public MiniTreeResourceVm TreeResourceVm { get; set; }

        public bool ShowResources { get; set; } = true;
    }
}
