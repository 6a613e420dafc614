/*
 * Wraps one batch of alarm search results for the view. The implicit conversion from
 * AlarmSearchResultWrapper copies the final-result flag and wraps each result in an
 * AlarmSearchResultDetails row.
 */
using System.Text.Json;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Enums;
using System.Linq;
using Dravavik.Common.Models.Search;

namespace Dravavik.Search.ViewModels;

public class AlarmSearchResultVm : LocaleVm
{
    public AlarmSearchResultVm()
    {
        SubscribeLocaleChange();
    }


    /// <summary>
    /// multiple alarm events based on the selected alarm ids
    /// </summary>
    public AlarmSearchResultDetails[] AlarmQuerySearchResult { get; set; }
    public bool IsFinalResult { get; set; }

    /// <summary>
    /// A null wrapper converts to null, and a null result array stays null rather than becoming
    /// empty.
    /// </summary>
    public static implicit operator AlarmSearchResultVm(AlarmSearchResultWrapper alarmSearchResult)
    {
        if (alarmSearchResult == null)
            return null;

        return new AlarmSearchResultVm
        {
            IsFinalResult = alarmSearchResult.IsFinalResult,
            AlarmQuerySearchResult = alarmSearchResult.AlarmQuerySearchResult?.Select(x => new AlarmSearchResultDetails(x)).ToArray()
        };
    }
}
