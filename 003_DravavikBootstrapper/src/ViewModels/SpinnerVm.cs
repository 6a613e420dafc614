using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{
    /// <summary>
    /// Content of the full-window dialog shown while logging off: a spinner (ShowSpinner) with a
    /// caption given by its locale key.
    /// </summary>
    public class SpinnerVm : LocaleVm
    {
        public string CaptionKey { get; set; }

        public string Caption => _localeService?.GetLocaleString(CaptionKey) ?? CaptionKey;
    }
}
