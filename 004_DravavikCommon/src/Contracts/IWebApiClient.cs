/*
 * Declares an HTTP client contract: typed GET, POST, PUT, PATCH and DELETE helpers, byte and file
 * downloads, a file upload and a login call. Results come back in several forms: a bool, a typed
 * T, a (response, status) tuple, or a ResponseModel pairing a value with an ErrorModel. Several
 * overloads differ only in whether the CancellationToken comes before or after the url.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts;

public interface IWebApiClient
{
    Task<bool> DeleteAsync(string url, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the same parameters as the overload above in a different order; C# chooses between
    /// them by argument position, so swapping the arguments changes which overload runs.
    /// </summary>
    Task<bool> DeleteAsync(CancellationToken cancellationToken, string url);
    /// <summary>
    /// errorResponse defaults to false; PostAsync and PutAsync with two type arguments carry the
    /// same kind of flag.
    /// </summary>
    Task<T> DeleteAsync<T, TK>(string urlPart, TK content, CancellationToken cancellationToken, bool errorResponse = false);
    Task<ResponseModel<LoginResponse, ErrorModel>> DoLogin(string url, object content, CancellationToken cancellationToken);
    Task<byte[]> DownloadDataAsync(string url, CancellationToken cancellationToken);
    Task<bool> GetApiStatusAsync(CancellationToken cancellationToken, string url);
    Task<T> GetAsync<T>(string url, CancellationToken token);
    Task<T> GetAsync<T>(CancellationToken cancellationToken, string url);
    /// <summary>
    /// Both result types must be classes, and the error type must be ErrorModel or derive from it,
    /// as in PostAsyncWithErrorResponse, PutAsyncWithErrorResponse and UploadDataAsync.
    /// </summary>
    Task<ResponseModel<T, TK>> GetAsyncWithErrorResponse<T, TK>(string urlPart, CancellationToken cancellationToken) where T : class where TK : ErrorModel;
    /// <summary>
    /// Returns the result paired with an int status in a named tuple.
    /// </summary>
    Task<(T response, int status)> GetAsyncWithStatus<T>(string url, CancellationToken token);
    Task<(T response, int status)> GetAsyncWithStatus<T>(CancellationToken cancellationToken, string url);
    Task<byte[]> GetByteDataAsync(string urlPart, CancellationToken cancellationToken);
    Task GetDownloadAsync(string file, string urlPart, CancellationToken cancellationToken);
    string GetToken();
    string GetUrl(string format);
    /// <summary>
    /// The Task completes with an IObservable&lt;double&gt; rather than with the file contents.
    /// </summary>
    Task<IObservable<double>> GetWebDownloadAsync(string file, string urlPart, CancellationToken cancellationToken);
    Task<bool> PatchAsync<T>(string url, T content, CancellationToken cancellationToken);
    Task<bool> PostApiAsync(string urlPart, CancellationToken cancellationToken);
    Task<T> PostAsync<T, TK>(string url, TK content, CancellationToken token, bool parseErrorResponse = false);
    Task<T> PostAsync<T, TK>(TK content, CancellationToken cancellationToken, string url);
    /// <summary>
    /// The overload is chosen by the number of type arguments: this one-argument form returns only
    /// a bool, while PostAsync with two type arguments returns a typed result.
    /// </summary>
    Task<bool> PostAsync<T>(string url, T content, CancellationToken cancellationToken = default);
    Task<T> PostAsync<T>(string url, CancellationToken cancellationToken);
    Task<byte[]> PostAsyncDownload<TK>(string url, TK content, CancellationToken cancellationToken);
    Task<ResponseModel<T, TK>> PostAsyncWithErrorResponse<T, TK, TC>(string urlPart, TC content, CancellationToken cancellationToken) where T : class where TK : ErrorModel;
    Task<bool> PutAsync<T>(string url, T content, CancellationToken cancellationToken = default);
    Task<bool> PutAsync<T>(T content, CancellationToken cancellationToken, string url);
    Task<T> PutAsync<T, TK>(string url, TK content, CancellationToken cancellationToken, bool errorResponse = false);
    Task<T> PutAsync<T>(string urlPart, CancellationToken cancellationToken);
    Task<ResponseModel<T, TK>> PutAsyncWithErrorResponse<T, TK, TC>(string url, TC content, CancellationToken token) where T : class where TK : ErrorModel;
    /// <summary>
    /// The Restful members take server and api as separate strings and accept no CancellationToken,
    /// unlike the other request methods.
    /// </summary>
    Task RestfulDelete(string server, string api);
    Task<T> RestfulPost<T>(string server, string api, object content);
    Task<T> RestfulPut<T>(string server, string api, object content);
    Task<bool> SendPutAsync(string urlPart, CancellationToken cancellationToken);
    Task<ResponseModel<T, TK>> UploadDataAsync<T, TK>(string url, string file, CancellationToken cancellationToken) where T : class where TK : ErrorModel;
}
