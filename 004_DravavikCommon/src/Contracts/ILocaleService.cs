/*
 * Gives localized strings by key or by display text, and pushes culture changes and notification
 * flags as observables.
 */
using System;
using System.Globalization;

namespace Dravavik.Common.Contracts
{
    public interface ILocaleService 
    {
        IObservable<bool> NotificationChannel { get; }

        IObservable<CultureInfo> CultureInfoStream { get; }

        string GetLocaleString(string key);

        string GetLocaleStringByDisplayText(string displayText);
    }
}
