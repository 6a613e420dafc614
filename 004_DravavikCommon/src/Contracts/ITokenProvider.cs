/*
 * Holds a settable token string and also publishes token values through an observable.
 */
namespace Dravavik.Common.Contracts
{
    public interface ITokenProvider
    {
        string Token { get; set; }
        IObservable<string> TokenStream { get; }
    }
}
