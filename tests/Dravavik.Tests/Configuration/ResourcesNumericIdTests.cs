/*
 * Builds rows of the numeric ID page from resource models and gives them all one shared
 * ShortcutNumberValidator. Each test edits a row's ShortcutNumber text and reads that row's
 * ChangeDetectorObject for errors and unsaved changes. Because the validator is shared, one row
 * can see the numbers held by the others.
 */
using Dravavik.Common.Models;
using Dravavik.Configuration.ViewModels.Resources.NumericId;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class ResourcesNumericIdTests
{
    /// <summary>The rows of the numeric ID page, sharing one validator as NumericIdConfigVm wires them.</summary>
    private static List<ResourceNumericIdVm> Rows(params long?[] shortcutNumbers)
    {
        var rows = shortcutNumbers
            .Select(n => new ResourceNumericIdVm(new ResourceModel { Id = Guid.NewGuid(), Name = "r", ShortcutNumber = n }, null, null))
            .ToList();
        var validator = new ShortcutNumberValidator(rows);
        // Each row gets the same instance, built over the full list, so a number typed in one row
        // is checked against every other row.
        rows.ForEach(v => v.ShortcutNumberValidator = validator);
        return rows;
    }

    [Fact]
    public void ANumericIdTakenByAnotherResourceIsAnErrorAndAFreeOneIsSaved()
    {
        var rows = Rows(7, null);

        rows[1].ShortcutNumber = "7";
        Assert.True(rows[1].ChangeDetectorObject.HasError);

        rows[1].ShortcutNumber = "8";
        Assert.False(rows[1].ChangeDetectorObject.HasError);
        Assert.True(rows[1].ChangeDetectorObject.IsDirty);
        // Editing the second row leaves the first row clean, even though the first row holds 7.
        Assert.False(rows[0].ChangeDetectorObject.IsDirty);
    }

    [Fact]
    public void OnlyDigitsOrNoNumericIdAreValid()
    {
        var rows = Rows(7);

        rows[0].ShortcutNumber = "7a";
        Assert.True(rows[0].ChangeDetectorObject.HasError);

        rows[0].ShortcutNumber = "";
        Assert.False(rows[0].ChangeDetectorObject.HasError);
    }
}
