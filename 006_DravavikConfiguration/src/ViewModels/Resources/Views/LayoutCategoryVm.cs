/*
 * Pairs a category resource key with an observable list of template grids; CatalogueVm fills both
 * when it builds its categories.
 */
using Dravavik.Common.UI.ViewModels;

using System.Collections.ObjectModel;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class LayoutCategoryVm : LocaleVm
    {
        string _key;
        public string ResourceKey { get => _key; set => SetProperty(ref _key, value); }
        public ObservableCollection<GridVm> LayoutCollection { get; private set; } = new ObservableCollection<GridVm>();
    }
}
