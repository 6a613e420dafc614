using System;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Holds the session token that AuthService sets at login and WebApiClient sends with each
    /// call. Every change is pushed on TokenStream; a new subscriber gets the current token first.
    /// </summary>
    public class TokenProvider : ITokenProvider
    {
        private readonly BehaviorSubject<string> _tokenSubject = new BehaviorSubject<string>(null);

        public string Token
        {
            get => _tokenSubject.Value;
            set => _tokenSubject.OnNext(value);
        }

        public IObservable<string> TokenStream => _tokenSubject;
    }
}
