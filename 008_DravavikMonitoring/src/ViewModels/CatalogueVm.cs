/*
 * Builds a fixed catalogue of layout choices: four named categories, each holding one GridVm for
 * every layout template key passed to it. These GridVm instances carry only a TemplateKey and are
 * built without a resource service. LayoutCategoryCollection exposes the catalogue for binding,
 * and it is filled once in the constructor.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Monitoring.ViewModels;

public class CatalogueVm : LocaleVm
{
    public ObservableCollection<LayoutCategoryVm> LayoutCategoryCollection { get; } = new();

    public CatalogueVm()
    {
        // The locale subscription is set up before the categories are created.
        SubscribeLocaleChange();
        CreateVms();
    }

    private void CreateVms()
    {
        var horizontalCategory = CreateCategory("Horizontal",
            LayoutTemplateKeys.Horizontal_Layout_2,
            LayoutTemplateKeys.Horizontal_Layout_1_2,
            LayoutTemplateKeys.Horizontal_Layout_1_4
        );


        var verticalCategory = CreateCategory("Vertical",
            LayoutTemplateKeys.Vertical_Layout_2,
            LayoutTemplateKeys.Vertical_Layout_1_2,
            LayoutTemplateKeys.Vertical_Layout_10,
            LayoutTemplateKeys.Vertical_Layout_1_4
        );

        var mixedCategory = CreateCategory("Mixed",
            LayoutTemplateKeys.Mixed_Layout_1_3,
            LayoutTemplateKeys.Mixed_Layout_2_4,
            LayoutTemplateKeys.Mixed_Layout_3_4,
            LayoutTemplateKeys.Mixed_Layout_2_8,
            LayoutTemplateKeys.Mixed_Layout_1_12
        );

        var basicLayouts = CreateCategory("Basic",
            LayoutTemplateKeys.Basic_Layout_1,
            LayoutTemplateKeys.Basic_Layout_4,
            LayoutTemplateKeys.Basic_Layout_6,
            LayoutTemplateKeys.Basic_Layout_9,
            LayoutTemplateKeys.Basic_Layout_16,
            LayoutTemplateKeys.Basic_Layout_25,
            LayoutTemplateKeys.Basic_Layout_36,
            LayoutTemplateKeys.Basic_Layout_1_5,
            LayoutTemplateKeys.Basic_Layout_1_7,
            LayoutTemplateKeys.Basic_Layout_1_9,
            LayoutTemplateKeys.Basic_Layout_1_16
        );

        // Categories are added as Basic, Horizontal, Vertical, Mixed, which is not the order they
        // were created in.
        LayoutCategoryCollection.Add(basicLayouts);
        LayoutCategoryCollection.Add(horizontalCategory);
        LayoutCategoryCollection.Add(verticalCategory);
        LayoutCategoryCollection.Add(mixedCategory);
    }

    /// <summary>
    /// The resource key is stored on the category unchanged.
    /// </summary>
    private LayoutCategoryVm CreateCategory(string resourceKey, params string[] templateKeys)
    {
        var category = new LayoutCategoryVm
        {
            ResourceKey = resourceKey
        };

        // Grids are added in the order the keys are passed, so the layouts in a category keep the
        // argument order.
        templateKeys.ToList().ForEach(v => { category.GridVmCollection.Add(new GridVm { TemplateKey = v }); });

        return category;
    }
}
