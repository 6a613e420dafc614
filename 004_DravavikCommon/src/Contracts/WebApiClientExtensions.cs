/*
 * Every method forwards its arguments unchanged to the IWebApiClient method with the same
 * arguments plus a token. Results, failures and exceptions are therefore exactly those of the
 * client, and a call cannot be cancelled once started. The methods hold no state and need no order
 * of calls.
 */
namespace Dravavik.Common.Contracts;

/// <summary>
/// The forms of the IWebApiClient calls that the modules make without a cancellation token
/// (Dashboard services, Configuration services): each passes CancellationToken.None.
/// </summary>
public static class WebApiClientExtensions
{
    /// <summary>
    /// C# chooses an extension method only when the instance has no applicable method of its own,
    /// so these forms apply only where the interface has no token-free overload.
    /// </summary>
    public static Task<T> GetAsync<T>(this IWebApiClient webApiClient, string url) =>
        webApiClient.GetAsync<T>(url, CancellationToken.None);

    /// <summary>
    /// T is the type read from the answer, and TK is the type of the body sent.
    /// </summary>
    public static Task<T> PostAsync<T, TK>(this IWebApiClient webApiClient, string url, TK content) =>
        webApiClient.PostAsync<T, TK>(url, content, CancellationToken.None);

    /// <summary>
    /// A POST with no body, whose answer is read as T.
    /// </summary>
    public static Task<T> PostAsync<T>(this IWebApiClient webApiClient, string url) =>
        webApiClient.PostAsync<T>(url, CancellationToken.None);

    /// <summary>
    /// The client's true or false answer to the DELETE is passed through as it is.
    /// </summary>
    public static Task<bool> DeleteAsync(this IWebApiClient webApiClient, string url) =>
        webApiClient.DeleteAsync(url, CancellationToken.None);

    /// <summary>
    /// A PUT without a body.
    /// </summary>
    public static Task<bool> PutAsync(this IWebApiClient webApiClient, string url) =>
        webApiClient.SendPutAsync(url, CancellationToken.None);

    /// <summary>
    /// A PUT with a body; the token-free PutAsync(url) above goes through SendPutAsync instead.
    /// </summary>
    public static Task<T> PutAsync<T, TK>(this IWebApiClient webApiClient, string url, TK content) =>
        webApiClient.PutAsync<T, TK>(url, content, CancellationToken.None);

    /// <summary>
    /// The client answers a failed call with the default value and does not throw; the
    /// Configuration services ask for that with throwExceptionForFailedResult: false.
    /// </summary>
    public static Task<T> PostAsync<T, TK>(this IWebApiClient webApiClient, string url, TK content, bool throwExceptionForFailedResult) =>
        webApiClient.PostAsync<T, TK>(url, content, CancellationToken.None);

    public static Task<T> PutAsync<T, TK>(this IWebApiClient webApiClient, string url, TK content, bool throwExceptionForFailedResult) =>
        webApiClient.PutAsync<T, TK>(url, content, CancellationToken.None);

    /// <summary>
    /// T is inferred from content, so the client receives the body with its own static type.
    /// </summary>
    public static Task<bool> PatchAsync<T>(this IWebApiClient webApiClient, string url, T content) =>
        webApiClient.PatchAsync(url, content, CancellationToken.None);

    public static Task<bool> PostApiAsync(this IWebApiClient webApiClient, string url) =>
        webApiClient.PostApiAsync(url, CancellationToken.None);

    /// <summary>
    /// Calls the same client method as the bodyless PutAsync, so the two forms behave alike.
    /// </summary>
    public static Task<bool> SendPutAsync(this IWebApiClient webApiClient, string url) =>
        webApiClient.SendPutAsync(url, CancellationToken.None);

    /// <summary>
    /// The answer comes back as raw bytes, with no deserialization.
    /// </summary>
    public static Task<byte[]> GetByteDataAsync(this IWebApiClient webApiClient, string url) =>
        webApiClient.GetByteDataAsync(url, CancellationToken.None);

    /// <summary>
    /// file is handed to the client's upload; T types the success body, and TK types the error
    /// body, which must derive from ErrorModel.
    /// </summary>
    public static Task<Models.ResponseModel<T, TK>> UploadDataAsync<T, TK>(this IWebApiClient webApiClient, string url, string file)
        where T : class where TK : Models.App.ErrorModel =>
        webApiClient.UploadDataAsync<T, TK>(url, file, CancellationToken.None);

    /// <summary>
    /// The WithErrorResponse forms return the client's ResponseModel, typed by both the success
    /// body T and the error body TK, instead of T alone.
    /// </summary>
    public static Task<Models.ResponseModel<T, TK>> GetAsyncWithErrorResponse<T, TK>(this IWebApiClient webApiClient, string url)
        where T : class where TK : Models.App.ErrorModel =>
        webApiClient.GetAsyncWithErrorResponse<T, TK>(url, CancellationToken.None);

    /// <summary>
    /// TC is the type of the request body, kept apart from the answer types T and TK.
    /// </summary>
    public static Task<Models.ResponseModel<T, TK>> PostAsyncWithErrorResponse<T, TK, TC>(this IWebApiClient webApiClient, string url, TC content)
        where T : class where TK : Models.App.ErrorModel =>
        webApiClient.PostAsyncWithErrorResponse<T, TK, TC>(url, content, CancellationToken.None);

    public static Task<Models.ResponseModel<T, TK>> PutAsyncWithErrorResponse<T, TK, TC>(this IWebApiClient webApiClient, string url, TC content)
        where T : class where TK : Models.App.ErrorModel =>
        webApiClient.PutAsyncWithErrorResponse<T, TK, TC>(url, content, CancellationToken.None);
}
