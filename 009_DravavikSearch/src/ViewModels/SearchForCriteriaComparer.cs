/*
 * Compares two search criteria view models by selected text, event description and bookmark text
 * in turn, then defers to their additional-criteria check, returning false at the first
 * difference.
 */
using System.Collections.Generic;

namespace Dravavik.Search.ViewModels;

public class SearchForCriteriaComparer : IEqualityComparer<SearchForCriteriaVm>
{
    public bool Equals(SearchForCriteriaVm? x, SearchForCriteriaVm? y)
    {
        if (x!.SelectedText.Equals(y!.SelectedText))
        {
            // When both sides have no selected event, each side yields null, so they count as
            // matching here.
            if (x.SelectedEvent?.EventDescription == y.SelectedEvent?.EventDescription)
            {
                if (x.BookmarkModel?.SelectedText == y.BookmarkModel?.SelectedText)
                {
                    return x.IsEqualAdditionalCriteria(y);
                }
            }
        }

        return false;
    }

    public int GetHashCode(SearchForCriteriaVm searchForCriteriaVm)
    {
        return searchForCriteriaVm.GetHashCode();
    }
}
