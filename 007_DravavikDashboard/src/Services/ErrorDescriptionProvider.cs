using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.Services;

/// <summary>
/// The readable text of an event type (or error key) is its locale string.
/// </summary>
public class ErrorDescriptionProvider : IErrorDescriptionProvider
{
    private readonly ILocaleService _localeService;

    public ErrorDescriptionProvider(ILocaleService localeService)
    {
        _localeService = localeService;
    }

    public string GetError(string eventType) => _localeService.GetLocaleString(eventType);
}
