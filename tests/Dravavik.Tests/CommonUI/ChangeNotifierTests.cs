/*
 * Checks how ChangeNotifier passes dirty and error state from registered children up to a parent.
 * Page and Field are minimal subclasses that expose protected members to the tests. The page
 * decides through _errorsAreCollective how child errors combine. RegisterObject links a field to
 * the page, and ResetChangeStatus moves the baseline of a tracked list.
 */
using System.Collections.ObjectModel;
using Dravavik.Common.UI.Helpers;
using Xunit;

namespace Dravavik.Tests.CommonUI;

/// <summary>
/// The dirty and error tracking that the settings and configuration pages rest on.
/// </summary>
public class ChangeNotifierTests
{
    /// <summary>
    /// Stands in for a page; the constructor argument selects how child errors combine.
    /// </summary>
    private class Page : ChangeNotifier
    {
        public Page(bool collectiveErrors = true)
        {
            // Errors are tracked only when this is on, so the page must set it before children
            // fail.
            TrackErrors = true;
            _errorsAreCollective = collectiveErrors;
        }

        public void Fail(bool value) => SetError(value);

        public ObservableCollection<string> Rows { get; } = new();

        /// <summary>
        /// Takes the current rows as the baseline, so rows added earlier do not count as edits.
        /// </summary>
        public void TrackRows() => RegisterPassiveItemCollection(Rows);
    }

    private class Field : ChangeNotifier
    {
        private readonly string _saved;
        private string _text;

        public Field(string text)
        {
            // Saved and current text start equal, so a new field is clean.
            _saved = _text = text;
            TrackErrors = true;
            // Dirtiness is computed from the predicate, so setting the text back to the saved
            // value clears it.
            RegisterProp(nameof(Text), () => _text != _saved);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public void Fail(bool value) => SetError(value);
    }

    [Fact]
    public void AnEditMarksThePageDirtyAndUndoingItClearsItAgain()
    {
        var page = new Page();
        var field = new Field("a");
        page.RegisterObject(field);

        field.Text = "b";
        Assert.True(field.IsDirty);
        Assert.True(page.IsDirty);

        field.Text = "a";
        Assert.False(field.IsDirty);
        Assert.False(page.IsDirty);
    }

    /// <summary>
    /// With collective errors one failing child fails the page; without them the page fails here
    /// only while both children fail.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OneFailingChildFailsThePageOnlyWithCollectiveErrorsAndEveryFailingChildAlways(bool collectiveErrors)
    {
        var page = new Page(collectiveErrors);
        var first = new Field("a");
        var second = new Field("b");
        page.RegisterObject(first);
        page.RegisterObject(second);

        first.Fail(true);
        Assert.Equal(collectiveErrors, page.HasError);

        second.Fail(true);
        Assert.True(page.HasError);

        first.Fail(false);
        Assert.Equal(collectiveErrors, page.HasError);

        second.Fail(false);
        Assert.False(page.HasError);
    }

    [Fact]
    public void ASavedListIsTheBaselineForLaterEdits()
    {
        var page = new Page();
        page.Rows.Add("a");
        // The baseline is ["a"]; adding "b" afterwards makes the page dirty.
        page.TrackRows();

        page.Rows.Add("b");
        Assert.True(page.IsDirty);
        // Saved: the list with both rows is the new baseline.
        page.ResetChangeStatus();
        Assert.False(page.IsDirty);

        // This leaves ["a"], which differs from the new two-row baseline, so the page is dirty
        // again.
        page.Rows.RemoveAt(1);
        Assert.True(page.IsDirty);
    }
}
