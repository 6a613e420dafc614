/*
 * Holds one bindable text value, raising change notification whenever Content changes.
 */
using Prism.Mvvm;

namespace Dravavik.Common.UI.ViewModels
{
    public class BannerVm : BindableBase
    {

        private string _content;
        public string Content
        {
            get { return this._content; }
            set { SetProperty(ref _content, value); }
        }

    }
}
