using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services.PLC;
using Dravavik.Common.UI.Helpers;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Monitoring;

public class LayoutKeyTests
{
    [Fact]
    public void APlcLayoutChoiceNamesATemplateWithItsCellsAndItsVmdcName()
    {
        // The PLC command names the layout by its resource id, which a grid takes as its template key.
        var layout = new BaseResource { Id = Guid.Parse(LayoutTemplateKeys.Basic_Layout_4), ShortcutNumber = 7 };
        var resources = Fake<IResourceService>.With(new() { ["get_LayoutResources"] = _ => Observable.Return(new List<BaseResource> { layout }) });
        var command = new SelectLayoutTranslator(resources).Translate(new PLCCommand
        {
            PLCRequestData = new PLCRequestData
            {
                CommandParams = new List<CommandParam> { new() { Name = "MonitorNumber", Value = "1" }, new() { Name = "LayoutNumber", Value = "7" } }
            }
        });

        Assert.Equal(LayoutTemplateKeys.Basic_Layout_4, command.LayoutKey);
        Assert.Equal(4, LayoutHelper.GetCellCount(command.LayoutKey));
        Assert.Equal("2x2", command.LayoutKey.GetViewName());
        Assert.Equal(command.LayoutKey, VmdcVmsRescuer.GetLayoutType("2x2"));
        // Every key is an id as the views page saves it (Guid.Parse) and reads it back (ToString).
        Assert.All(LayoutTemplateKeys.CellCounts.Keys, key => Assert.Equal(key, Guid.Parse(key).ToString()));
    }
}
