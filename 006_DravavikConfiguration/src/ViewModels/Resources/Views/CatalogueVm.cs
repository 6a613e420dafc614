/*
 * Builds a fixed catalogue of layout templates in four categories. Each category is a
 * LayoutCategoryVm that holds one GridVm per template key. The categories are built once in the
 * constructor. Header starts from the SelectLayout resource key.
 */
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

using System.Collections.ObjectModel;
using System.Linq;
using static Dravavik.Configuration.Constants.ResourceKey;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class CatalogueVm : LocaleVm
    {
        public string Header { get => _header; set => SetProperty(ref _header, value); }
        public ObservableCollection<LayoutCategoryVm> LayoutCategoryCollection { get; } = new ObservableCollection<LayoutCategoryVm>();

        /// <summary>
        /// The starting value is the SelectLayout constant, imported statically from ResourceKey,
        /// not literal text.
        /// </summary>
        string _header = SelectLayout;

        public CatalogueVm()
        {
            SubscribeLocaleChange();
            CreateVms();
        }
        void CreateVms()
        {
            LayoutCategoryVm horizontalLayouts = CreateCategory("Horizontal", LayoutTemplateKeys.Horizontal_Layout_2, LayoutTemplateKeys.Horizontal_Layout_1_2, LayoutTemplateKeys.Horizontal_Layout_1_4);
            LayoutCategoryVm verticalLayouts = CreateCategory("Vertical", LayoutTemplateKeys.Vertical_Layout_2, LayoutTemplateKeys.Vertical_Layout_1_2, LayoutTemplateKeys.Vertical_Layout_10, LayoutTemplateKeys.Vertical_Layout_1_4);
            LayoutCategoryVm mixedLayouts = CreateCategory("Mixed", LayoutTemplateKeys.Mixed_Layout_1_3, LayoutTemplateKeys.Mixed_Layout_2_4, LayoutTemplateKeys.Mixed_Layout_3_4, LayoutTemplateKeys.Mixed_Layout_2_8, LayoutTemplateKeys.Mixed_Layout_1_12);
            LayoutCategoryVm standard = CreateCategory("Standard", LayoutTemplateKeys.Basic_Layout_1, LayoutTemplateKeys.Basic_Layout_4, LayoutTemplateKeys.Basic_Layout_6, LayoutTemplateKeys.Basic_Layout_9, LayoutTemplateKeys.Basic_Layout_16,
                LayoutTemplateKeys.Basic_Layout_25, LayoutTemplateKeys.Basic_Layout_36,
                 LayoutTemplateKeys.Basic_Layout_1_5, LayoutTemplateKeys.Basic_Layout_1_7, LayoutTemplateKeys.Basic_Layout_1_9, LayoutTemplateKeys.Basic_Layout_1_16
                );

            // Categories are added in this order rather than the order they were created above, so
            // Standard comes first in the collection, followed by Horizontal, Vertical and Mixed.
            LayoutCategoryCollection.Add(standard);
            LayoutCategoryCollection.Add(horizontalLayouts);
            LayoutCategoryCollection.Add(verticalLayouts);
            LayoutCategoryCollection.Add(mixedLayouts);
        }

        LayoutCategoryVm CreateCategory(string resourceKey, params string[] templateKeys)
        {
            // Grids built here use the parameterless GridVm constructor, so they carry no resource
            // service or logger; only TemplateKey is set.
            LayoutCategoryVm category = new LayoutCategoryVm() { ResourceKey = resourceKey };
            // Grids keep the argument order of the template keys. For example, the Horizontal
            // category gets three grids: Horizontal_Layout_2, then Horizontal_Layout_1_2, then
            // Horizontal_Layout_1_4. An empty params array gives an empty category.
            templateKeys.ToList().ForEach(v => { category.LayoutCollection.Add(new GridVm() { TemplateKey = v }); });
            return category;
        }
    }

}
