/*
 * Wraps HTTP calls to a configured server so that callers get deserialized models, success flags
 * or bytes instead of raw responses. Most methods take either a path appended to
 * _configService.ServerUrl or a full URL. Each builds a fresh client per call through GetClient,
 * GetWebClient or GetDownloadService, attaching the bearer token from _tokenProvider, and reads
 * typed bodies through the shared _formatters. When the caller passes CancellationToken.None, the
 * token of GlobalState.CancellationTokenSource is used instead, so a global cancel also stops
 * these calls. Most failures are logged and turned into false, default or null, while a cancelled
 * token is raised again as OperationCanceledException; the download methods report progress
 * through a Subject<double> returned as an observable.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reactive.Subjects;
using System.Web;
using Downloader;
using Newtonsoft.Json;
using RestSharp;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Services;

/// <summary>
/// Among same-named overloads, the one whose string parameter comes last takes a full URL. The one
/// that starts with a string takes a path and prefixes ServerUrl by plain concatenation, with no
/// slash inserted: ServerUrl ending in "/api/" plus path "users/5" gives ".../api/users/5", and if
/// neither side has the slash the two parts run together.
/// </summary>
public class WebApiClient : IWebApiClient
{
    /// <summary>
    /// Supplies ServerUrl, the prefix that every path-taking method concatenates with its urlPart.
    /// </summary>
    private readonly IAppConfigService _configService;
    /// <summary>
    /// Used only by GetWebClientDownloadAsync, to parse the Content-Disposition file name and to
    /// pass the target path through ValidateFile.
    /// </summary>
    private readonly IFileService _fileService;
    /// <summary>
    /// Formatters tried by ReadAsAsync for every typed response read; the one matching the response
    /// content type deserializes the body, and if none matches the read throws, which the calling
    /// method catches and logs.
    /// </summary>
    private readonly MediaTypeFormatter[] _formatters;
    /// <summary>
    /// Network logger: requests built here log their URL at Info, failures at Error, and response
    /// bodies at Debug through DebugLog.
    /// </summary>
    private readonly ISystemLogger _logger;

    /// <summary>
    /// Read only by DoLogin, for the client id sent in the ClientID header.
    /// </summary>
    private readonly ISystemInfra _systemInfra;
    /// <summary>
    /// The token is read each time a client is built, so a token changed between calls is picked up
    /// by the next request; GetToken and GetUrl expose it for use inside URLs.
    /// </summary>
    private readonly ITokenProvider _tokenProvider;

    public WebApiClient(ITokenProvider tokenProvider, IAppConfigService configService, ILoggerFactory loggerFactory,
        ISystemInfra systemInfra, IFileService fileService)
    {
        _configService = configService;
        _tokenProvider = tokenProvider;
        _systemInfra = systemInfra;
        _fileService = fileService;
        _logger = loggerFactory.GetSystemLogger(SystemLogger.NetworkLogger);
        // TypeNameHandling.None means any $type metadata in a response body is not used to choose
        // the .NET type being created; the requested T alone decides.
        var jsonFormatter = new JsonMediaTypeFormatter
        {
            SerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            }
        };
        // ReadAsAsync takes the first formatter that can read the type for the response's content
        // type, so JSON is consulted before the text formatter.
        _formatters = [jsonFormatter, new TextMediaTypeFormatter()];
    }

    /// <summary>
    /// Sends DELETE to a full URL and reports whether the status was 2xx. Like most methods here,
    /// the TaskCanceledException catch sits before the OperationCanceledException catch because a
    /// derived type's catch must precede its base's. Both are swallowed, other exceptions are
    /// logged, and the finally throws only if the token was cancelled. So an HttpClient timeout,
    /// which raises TaskCanceledException while the token stays uncancelled, ends in false, and a
    /// token cancelled just after a successful response still throws instead of returning.
    /// </summary>
    public async Task<bool> DeleteAsync(CancellationToken cancellationToken, string url)
    {
        try
        {
            // CancellationToken.None equals default(CancellationToken), so a caller passing
            // default also gets the global token; the substituted token is the one the finally
            // checks.
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            // GetClient sets the handler, base address and auth headers; disposing the client at
            // the end of the method also disposes the handler it created.
            using var client = GetClient(url);

            _logger.Info("Calling DeleteAsync for " + url);

            var response = await client.DeleteAsync(url, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The response's ToString shows status and headers but not the body; bodies appear
                // only in Debug logs from DebugLog.
                _logger.Error($"Failed to run query : {url} ({response.StatusCode}). Response : {response}");
            }

            return response.IsSuccessStatusCode;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// Path form: prefixes ServerUrl and delegates, so token substitution and error handling happen
    /// in the full-URL overload.
    /// </summary>
    public async Task<bool> DeleteAsync(string urlPart, CancellationToken cancellationToken)
    {
        var url = _configService.ServerUrl + urlPart;

        return await DeleteAsync(cancellationToken, url);
    }

    /// <summary>
    /// Sends DELETE with a JSON body, which HttpClient.DeleteAsync cannot carry, so the request
    /// message is built by hand. With errorResponse true, the body of a failed response is also
    /// deserialized into T so an error payload can be read through the same type. With
    /// errorResponse false, a failed status returns default without an error log.
    /// </summary>
    public async Task<T?> DeleteAsync<T, TK>(string urlPart, TK content, CancellationToken cancellationToken, bool errorResponse)
    {
        // Declared before the try so the general catch can log it; it is still empty if the
        // failure happens before the URL is built.
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling DeleteAsync for " + url);

            // No RequestUri is set, so HttpClient falls back to BaseAddress, which GetClient set
            // to this same URL. JsonContent.Create serializes with System.Text.Json, while replies
            // are read with the Newtonsoft-based formatters.
            var httpRequestMessage = new HttpRequestMessage
            {
                Content = System.Net.Http.Json.JsonContent.Create(content),
                Method = HttpMethod.Delete
            };

            var httpResponse = await client.SendAsync(httpRequestMessage, cancellationToken);

            // DebugLog reads the body as a string first; this works because SendAsync buffers the
            // whole body by default, so the later ReadAsAsync can read it again.
            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode || errorResponse)
            {
                if (!httpResponse.IsSuccessStatusCode)
                {
                    _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
                }
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// Posts login data with an extra ClientID header and wraps the outcome: a 2xx fills Result,
    /// and any other status fills Error. It returns null rather than a wrapper when the send or the
    /// error-body read throws, so a null result means no usable server answer was parsed.
    /// </summary>
    public async Task<ResponseModel<LoginResponse, ErrorModel>?> DoLogin(string urlPart, object content,
        CancellationToken cancellationToken)
    {
        var response = new ResponseModel<LoginResponse, ErrorModel>();
        var url = string.Empty;
        LoginResponse? resultModel = null;
        ErrorModel? errorModel = null;

        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            // The client id may be null, and ?.ToString() then yields null; GetClient skips the
            // ClientID header for null or blank values.
            using var client = GetClient(url, _systemInfra.DravavikClientId?.ToString());

            _logger.Info($"Calling PostAsyncWithErrorResponse for {url} ClientId: {_systemInfra.DravavikClientId}");

            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            if (httpResponse.IsSuccessStatusCode)
            {
                // A 2xx body that fails to parse is dropped, leaving both Result and Error null in
                // the returned wrapper.
                try
                {
                    resultModel = await httpResponse.Content.ReadAsAsync<LoginResponse>(_formatters, cancellationToken);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            else
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");

                // If the error body cannot be read as ErrorModel, the exception bypasses the
                // wrapper and the method returns null.
                errorModel = await httpResponse.Content.ReadAsAsync<ErrorModel>(_formatters, cancellationToken);
            }

            response.Result = resultModel;
            response.Error = errorModel;

            return response;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return null;
    }

    /// <summary>
    /// Fetches the raw bytes at a full URL through WebClient. The token is not passed to
    /// DownloadDataTaskAsync, so it only decides, in the finally, whether to throw once the
    /// download has ended; any other failure returns null.
    /// </summary>
    public async Task<byte[]?> DownloadDataAsync(string url, CancellationToken cancellationToken)
    {
        // Starts as null so that every failed path returns null; null! only silences the nullable
        // warning for this local.
        byte[] data = null!;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            using var client = GetWebClient(url);
            _logger.Info("Calling DownloadDataAsync for " + url);

            data = await client.DownloadDataTaskAsync(url);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
        return data;
    }

    /// <summary>
    /// Returns true only for a 2xx status of a GET to a full URL; the body is read only by
    /// DebugLog.
    /// </summary>
    public async Task<bool> GetApiStatusAsync(CancellationToken cancellationToken, string url)
    {
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            using var client = GetClient(url);
            _logger.Info("Calling GetApiStatusAsync for " + url);
            var httpResponse = await client.GetAsync(url, cancellationToken);
            DebugLog(url, httpResponse);
            var result = httpResponse.IsSuccessStatusCode;
            if (result == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return result;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
        return false;
    }

    /// <summary>
    /// Path form of GetAsync: prefixes ServerUrl and returns whatever the full-URL overload
    /// returns.
    /// </summary>
    public async Task<T?> GetAsync<T>(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            return await GetAsync<T>(cancellationToken, url);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }

        cancellationToken.ThrowIfCancellationRequested();

        return default;
    }

    /// <summary>
    /// Full-URL GET: a 2xx body is deserialized into T through the shared formatters, and any other
    /// status is logged and gives default.
    /// </summary>
    public async Task<T?> GetAsync<T>(CancellationToken cancellationToken, string url)
    {
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            using var client = GetClient(url);

            _logger.Info("Calling GetAsync for " + url);

            var httpResponse = await client.GetAsync(url, cancellationToken);
            DebugLog(url, httpResponse);
            if (httpResponse.IsSuccessStatusCode)
            {
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        return default;
    }

    /// <summary>
    /// Returns a wrapper holding either Result, from a 2xx body read as T, or Error, from any other
    /// body read as TK. If the request or either parse throws, it returns null instead. Unlike the
    /// POST variant, a failed parse of a 2xx body therefore also ends in null here.
    /// </summary>
    public async Task<ResponseModel<T, TK>?> GetAsyncWithErrorResponse<T, TK>(string urlPart,
        CancellationToken cancellationToken)
        where T : class
        where TK : ErrorModel
    {
        var response = new ResponseModel<T, TK>();
        T? resultModel = null;
        TK? errorModel = null;
        var url = string.Empty;

        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;
            using var client = GetClient(url);

            _logger.Info("Calling GetAsync for " + url);

            var httpResponse = await client.GetAsync(url, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                resultModel = await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
            else
            {
                // The error body is read before the log line, so a body that is not a TK skips
                // this log and is logged by the general catch instead.
                errorModel = await httpResponse.Content.ReadAsAsync<TK>(_formatters,
                    cancellationToken);
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            response.Result = resultModel;
            response.Error = errorModel;

            return response;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return null;
    }

    /// <summary>
    /// Path form: when the token is cancelled, the OperationCanceledException thrown in the inner
    /// overload's finally is caught by this method's handler and raised again by the check after
    /// the try.
    /// </summary>
    public async Task<(T? response, int status)> GetAsyncWithStatus<T>(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            return await GetAsyncWithStatus<T>(cancellationToken, url);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }

        cancellationToken.ThrowIfCancellationRequested();

        return default;
    }

    /// <summary>
    /// Returns the parsed body together with the numeric status. A 2xx gives (body, code) and any
    /// other response gives (default, code), so a 404 gives (default, 404); an exception gives
    /// (default, 0), because the default tuple zeroes the int.
    /// </summary>
    public async Task<(T? response, int status)> GetAsyncWithStatus<T>(CancellationToken cancellationToken, string url)
    {
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            using var client = GetClient(url);

            _logger.Info("Calling GetAsyncWithStatus for " + url);

            var httpResponse = await client.GetAsync(url, cancellationToken);
            DebugLog(url, httpResponse);
            if (httpResponse.IsSuccessStatusCode)
            {
                var result = await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
                return (result, (int)httpResponse.StatusCode);
            }

            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            return (default(T), (int)httpResponse.StatusCode);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// Path form of DownloadDataAsync, using the same relay: the inner finally's cancellation
    /// exception is caught here and raised again by the check below.
    /// </summary>
    public async Task<byte[]?> GetByteDataAsync(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            return await DownloadDataAsync(url, cancellationToken);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }

        cancellationToken.ThrowIfCancellationRequested();

        return null;
    }

    /// <summary>
    /// Streams a GET response into the file at the given path. Unlike most methods, ordinary
    /// failures are not swallowed: a non-2xx status becomes an HttpRequestException carrying the
    /// status, which is logged and rethrown along with every other exception that is not a
    /// cancellation.
    /// </summary>
    public async Task GetDownloadAsync(string file, string urlPart, CancellationToken cancellationToken)
    {
        if (cancellationToken.Equals(CancellationToken.None))
        {
            cancellationToken = GlobalState.CancellationTokenSource.Token;
        }

        var url = _configService.ServerUrl + urlPart;
        try
        {
            using var client = GetClient(url);
            _logger.Info("Calling GetDownloadAsync for " + url);
            // ResponseHeadersRead returns once the headers arrive, so the body is copied from the
            // network stream as it comes instead of being buffered; DebugLog is not called here
            // because it would read the whole body.
            using var httpResponse = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (httpResponse.IsSuccessStatusCode)
            {
                // The using declarations are disposed in reverse order, so the file stream closes
                // before the network stream, the response and the client.
                await using var stream = await httpResponse.Content.ReadAsStreamAsync(cancellationToken);
                // FileInfo.Create creates or truncates the file, so an existing file at this path
                // is overwritten.
                var writerFileInfo = new FileInfo(file);
                await using var writerStream = writerFileInfo.Create();
                await stream.CopyToAsync(writerStream, cancellationToken);
            }
            else
            {
                throw new HttpRequestException("Download failed : " + url, null, httpResponse.StatusCode);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
            throw;
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Returns the token as a "VII-Authorization=Bearer &lt;token&gt;" pair with the token not
    /// URL-encoded; GetUrl is the encoded variant.
    /// </summary>
    public string GetToken()
    {
        return "VII-Authorization=Bearer " + _tokenProvider.Token;
    }

    /// <summary>
    /// Fills a format string where {0} receives ServerUrl and {1} the token pair: the format
    /// "{0}files?{1}" gives ServerUrl + "files?VII-Authorization=Bearer " + the encoded token. Only
    /// the token is encoded; the space after Bearer is inserted as it is.
    /// </summary>
    public string GetUrl(string format)
    {
        var token = "VII-Authorization=Bearer " + HttpUtility.UrlEncode(_tokenProvider.Token);
        return string.Format(format, _configService.ServerUrl, token);
    }

    /// <summary>
    /// Downloads with WebClient into a temp file, then copies it into the folder given by file
    /// under the name taken from the Content-Disposition header. Progress percentages and the final
    /// 100 or an error are pushed to a Subject. Because the download is awaited before the method
    /// returns, the subject is handed back after those events have been pushed.
    /// </summary>
    public async Task<IObservable<double>> GetWebClientDownloadAsync(string file, string urlPart,
        CancellationToken cancellationToken)
    {
        if (cancellationToken.Equals(CancellationToken.None))
        {
            cancellationToken = GlobalState.CancellationTokenSource.Token;
        }

        // A Subject does not replay values, so a subscriber sees only the events pushed after it
        // subscribes.
        var subject = new Subject<double>();
        var url = _configService.ServerUrl + urlPart;

        void OnProgressChanged(object? _, System.Net.DownloadProgressChangedEventArgs e)
        {
            subject.OnNext(e.ProgressPercentage);
        }

        // Handles DownloadFileCompleted. An error or a cancellation ends the stream with OnError,
        // a cancellation as OperationCanceledException. Otherwise a final 100 is pushed before
        // completion, so observers see 100 on success even if the last progress event reported
        // less.
        void OnCompleted(object? _, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                subject.OnError(e.Error);
                return;
            }

            if (e.Cancelled)
            {
                subject.OnError(new OperationCanceledException());
                return;
            }

            subject.OnNext(100);
            subject.OnCompleted();
        }

        try
        {
            using var client = GetWebClient(url);
            // Registering CancelAsync lets a cancelled token abort the WebClient transfer;
            // disposing the registration when this block is left unhooks it.
            await using var _ = cancellationToken.Register(client.CancelAsync);

            client.DownloadProgressChanged += OnProgressChanged;
            client.DownloadFileCompleted += OnCompleted;
            // GetTempFileName creates an empty file with a unique name, which
            // DownloadFileTaskAsync then overwrites.
            var temp = Path.GetTempFileName();

            try
            {
                await client.DownloadFileTaskAsync(url, temp).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                subject.OnError(ex);
                throw;
            }

            // ResponseHeaders holds the headers of the finished download. Without a
            // Content-Disposition header nothing is copied, and the data stays in the temp file.
            var contentDisposition = client.ResponseHeaders["Content-Disposition"];

            if (!string.IsNullOrWhiteSpace(contentDisposition))
            {
                var fileName = _fileService.ParseFileNameFromContentDisposition(contentDisposition);
                // The target path is joined with a backslash, so file is treated as a folder path,
                // and the path returned by ValidateFile is the one written.
                var validFileName = _fileService.ValidateFile(file + @"\" + fileName);

                // File.Copy without overwrite throws if the target already exists; the outer catch
                // then logs it, and the temp file is not deleted.
                File.Copy(temp, validFileName);
                File.Delete(temp);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Error in GetWebDownloadAsync : " + url + ", exception : ", ex);
        }

        // This delay runs outside the try, so a cancelled token makes it throw
        // TaskCanceledException to the caller.
        await Task.Delay(100, cancellationToken);
        return subject;
    }

    /// <summary>
    /// Starts a chunked download into filePath through the Downloader library's DownloadService and
    /// returns a Subject fed by its progress and completion events. The download task is not
    /// awaited, so the method returns after the short delay while the transfer may still be
    /// running, and later progress reaches subscribers through the subject.
    /// </summary>
    public async Task<IObservable<double>> GetWebDownloadAsync(string filePath, string urlPart,
        CancellationToken cancellationToken)
    {
        if (cancellationToken.Equals(CancellationToken.None))
        {
            cancellationToken = GlobalState.CancellationTokenSource.Token;
        }

        var subject = new Subject<double>();
        var url = _configService.ServerUrl + urlPart;

        void OnProgressChanged(object? _, Downloader.DownloadProgressChangedEventArgs e)
        {
            subject.OnNext(e.ProgressPercentage);
        }

        // Ends the stream with OnError when the service reports an error; otherwise it pushes a
        // final 100 and completes.
        void OnCompleted(object? _, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                subject.OnError(e.Error);
                return;
            }

            subject.OnNext(100);
            subject.OnCompleted();
        }

        try
        {
            var downloadService = GetDownloadService();
            downloadService.DownloadStarted += (_, _) =>
            {
            };
            downloadService.DownloadProgressChanged += OnProgressChanged;
            downloadService.DownloadFileCompleted += OnCompleted;

            var downloadBuilder = downloadService.DownloadFileTaskAsync(url, filePath, cancellationToken);
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Error in GetWebDownloadAsync : " + url + ", exception : ", ex);
        }

        // As in the WebClient variant, this delay is outside the try, so a cancelled token throws
        // TaskCanceledException to the caller here.
        await Task.Delay(100, cancellationToken);
        return subject;
    }

    /// <summary>
    /// Sends PATCH with a JSON body from JsonContent.Create; returns true only for a 2xx status,
    /// and logs any other status.
    /// </summary>
    public async Task<bool> PatchAsync<T>(string urlPart, T content, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PatchAsync for " + url);

            var httpResponse = await client.PatchAsync(url, System.Net.Http.Json.JsonContent.Create(content), cancellationToken);

            DebugLog(url, httpResponse);

            if (!httpResponse.IsSuccessStatusCode)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return httpResponse.IsSuccessStatusCode;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// Sends POST with no body to a path and reports only whether the status was 2xx.
    /// </summary>
    public async Task<bool> PostApiAsync(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PostApiAsync for " + url);

            // A null content sends the POST without a body.
            var httpResponse = await client.PostAsync(url, null, cancellationToken);

            var result = httpResponse.IsSuccessStatusCode;

            DebugLog(url, httpResponse);

            if (result == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return result;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// Full-URL POST of content as JSON: a 2xx body is deserialized into T, and any other status is
    /// logged and gives default.
    /// </summary>
    public async Task<T?> PostAsync<T, TK>(TK content, CancellationToken cancellationToken, string url)
    {
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            using var client = GetClient(url);

            _logger.Info("Calling PostAsync for " + url);

            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// Path form of the JSON POST, with a ten-minute client timeout. With parseErrorResponse true,
    /// a failed response is logged and then also parsed as T; with false, it returns default
    /// without an error log.
    /// </summary>
    public async Task<T?> PostAsync<T, TK>(string urlPart, TK content, CancellationToken cancellationToken, bool parseErrorResponse = false)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PostAsync for " + url);
            // Timeout is set before anything is sent because HttpClient rejects changes once a
            // request has started. When it expires, HttpClient throws TaskCanceledException, which
            // is swallowed, so a timed-out call returns default unless the token itself was
            // cancelled.
            client.Timeout = TimeSpan.FromMinutes(10);
            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode || parseErrorResponse)
            {
                if (!httpResponse.IsSuccessStatusCode)
                {
                    _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
                }
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// POST of content as JSON to a path that returns only whether the status was 2xx; the response
    /// body is read only by DebugLog.
    /// </summary>
    public async Task<bool> PostAsync<T>(string urlPart, T content, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PostAsJsonAsync for " + url);

            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            var result = httpResponse.IsSuccessStatusCode;

            if (result == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return result;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// POST with no body that deserializes a 2xx response into T and returns default for any other
    /// status.
    /// </summary>
    public async Task<T?> PostAsync<T>(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PostAsync for " + url);

            var httpResponse = await client.PostAsync(url, null, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// POST of content as JSON that returns the raw response bytes on 2xx, without deserializing.
    /// DebugLog is not called, so the body is read only once, as bytes.
    /// </summary>
    public async Task<byte[]?> PostAsyncDownload<TK>(string urlPart, TK content, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }
            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PostAsyncDownload for " + url);

            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            if (httpResponse.IsSuccessStatusCode)
            {
                return await httpResponse.Content.ReadAsByteArrayAsync(cancellationToken);
            }
            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return null;
    }

    /// <summary>
    /// Generic form of the login wrapper: a 2xx fills Result as T, and any other status fills Error
    /// as TK. A 2xx body that fails to parse is dropped, leaving both null, while an error body
    /// that fails to parse makes the method return null.
    /// </summary>
    public async Task<ResponseModel<T, TK>?> PostAsyncWithErrorResponse<T, TK, TC>(string urlPart, TC content,
        CancellationToken cancellationToken)
        where T : class
        where TK : ErrorModel
    {
        var url = string.Empty;
        var response = new ResponseModel<T, TK>();
        T? resultModel = null;
        TK? errorModel = null;

        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;
            using var client = GetClient(url);

            _logger.Info("Calling PostAsyncWithErrorResponse for " + url);

            var httpResponse = await client.PostAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                try
                {
                    resultModel = await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            else
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
                errorModel = await httpResponse.Content.ReadAsAsync<TK>(_formatters, cancellationToken);
            }

            response.Result = resultModel;
            response.Error = errorModel;

            return response;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return null;
    }

    /// <summary>
    /// Path form: prefixes ServerUrl and delegates the whole request, including token substitution
    /// and error handling.
    /// </summary>
    public async Task<bool> PutAsync<T>(string urlPart, T content, CancellationToken cancellationToken)
    {
        var url = _configService.ServerUrl + urlPart;

        return await PutAsync(content, cancellationToken, url);
    }

    /// <summary>
    /// Sends PUT with content as JSON to a full URL; returns true only for a 2xx status.
    /// </summary>
    public async Task<bool> PutAsync<T>(T content, CancellationToken cancellationToken, string url)
    {
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            using var client = GetClient(url);

            _logger.Info("Calling PutAsync for " + url);

            var httpResponse = await client.PutAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return httpResponse.IsSuccessStatusCode;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// Sends PUT with a JSON body and logs a failed status first. It then parses the body as T on a
    /// 2xx, or on any status when errorResponse is true; otherwise it returns default.
    /// </summary>
    public async Task<T?> PutAsync<T, TK>(string urlPart, TK content, CancellationToken cancellationToken, bool errorResponse = false)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PutAsync for " + url);

            var httpResponse = await client.PutAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            if (httpResponse.IsSuccessStatusCode || errorResponse)
            {
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// Sends PUT with no body and deserializes a 2xx response into T.
    /// </summary>
    public async Task<T?> PutAsync<T>(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PutAsync for " + url);

            var httpResponse = await client.PutAsync(url, null, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                return await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
            }
            _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return default;
    }

    /// <summary>
    /// PUT counterpart of PostAsyncWithErrorResponse, except that a 2xx body that fails to parse is
    /// logged with its exception instead of being dropped silently; Result then stays null.
    /// </summary>
    public async Task<ResponseModel<T, TK>?> PutAsyncWithErrorResponse<T, TK, TC>(string urlPart, TC content,
        CancellationToken cancellationToken)
        where T : class
        where TK : ErrorModel
    {
        var url = string.Empty;
        var response = new ResponseModel<T, TK>();
        T? resultModel = null;
        TK? errorModel = null;

        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling PutAsyncWithErrorResponse for " + url);

            var httpResponse = await client.PutAsJsonAsync(url, content, cancellationToken);

            DebugLog(url, httpResponse);

            if (httpResponse.IsSuccessStatusCode)
            {
                try
                {
                    resultModel = await httpResponse.Content.ReadAsAsync<T>(_formatters, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to parse result of query : {url}, ({httpResponse.StatusCode}), Response : {httpResponse}", ex);
                }
            }
            else
            {
                // As in the GET variant, the error body is read before logging, so a parse failure
                // moves the log to the general catch and the method returns null.
                errorModel = await httpResponse.Content.ReadAsAsync<TK>(_formatters, cancellationToken);
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            response.Result = resultModel;
            response.Error = errorModel;

            return response;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return null;
    }

    /// <summary>
    /// The RestSharp methods take the server and the API path separately and do not use GetClient.
    /// They therefore send no VII-Authorization or ClientID header, take no cancellation token and
    /// have no try/catch. Here the DELETE response is discarded.
    /// </summary>
    public async Task RestfulDelete(string server, string api)
    {
        var client = new RestClient(server);

        var request = new RestRequest(api, Method.Delete);
        await client.ExecuteAsync(request);
    }

    /// <summary>
    /// Sends content as a JSON body and returns only the deserialized Data. By default RestSharp
    /// records HTTP failures on the response instead of throwing, so a failed call yields the
    /// default Data value.
    /// </summary>
    public async Task<T?> RestfulPost<T>(string server, string api, object content)
    {
        var client = new RestClient(server);

        var request = new RestRequest(api, Method.Post);
        request.RequestFormat = DataFormat.Json;
        request.AddBody(content);

        var response = await client.ExecutePostAsync<T>(request);

        return response.Data;
    }

    /// <summary>
    /// Same as RestfulPost, sent as PUT.
    /// </summary>
    public async Task<T?> RestfulPut<T>(string server, string api, object content)
    {
        var client = new RestClient(server);

        var request = new RestRequest(api, Method.Put);
        request.RequestFormat = DataFormat.Json;
        request.AddBody(content);

        var response = await client.ExecutePutAsync<T>(request);

        return response.Data;
    }

    /// <summary>
    /// Sends PUT with an empty string body instead of no content, so the request carries a
    /// zero-length body with a text/plain content header; returns whether the status was 2xx.
    /// </summary>
    public async Task<bool> SendPutAsync(string urlPart, CancellationToken cancellationToken)
    {
        var url = string.Empty;
        try
        {
            if (cancellationToken.Equals(CancellationToken.None))
            {
                cancellationToken = GlobalState.CancellationTokenSource.Token;
            }

            url = _configService.ServerUrl + urlPart;

            using var client = GetClient(url);

            _logger.Info("Calling SendPutAsync for " + url);

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);
            httpRequestMessage.Content = new StringContent(string.Empty);
            var httpResponse = await client.SendAsync(httpRequestMessage, cancellationToken);
            var isSuccessful = httpResponse.IsSuccessStatusCode;

            DebugLog(url, httpResponse);

            if (isSuccessful == false)
            {
                _logger.Error($"Failed to run query : {url} ({httpResponse.StatusCode}). Response : {httpResponse}");
            }

            return isSuccessful;
        }
        catch (TaskCanceledException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to run query : " + url + ", exception : ", ex);
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return false;
    }

    /// <summary>
    /// Uploads the file at path file with WebClient.UploadFileTaskAsync and wraps the outcome. The
    /// returned wrapper is never null: a 2xx fills Result, an error status arrives as a
    /// WebException and fills Error, and other failures leave both null.
    /// </summary>
    public async Task<ResponseModel<T, TK>?> UploadDataAsync<T, TK>(string urlPart, string file,
        CancellationToken cancellationToken)
        where T : class
        where TK : ErrorModel
    {
        var url = string.Empty;
        var response = new ResponseModel<T, TK>();

        try
        {
            // The inner try handles the request; the outer try exists so that its finally can
            // raise cancellation after any of the inner catches.
            try
            {
                if (cancellationToken.Equals(CancellationToken.None))
                {
                    cancellationToken = GlobalState.CancellationTokenSource.Token;
                }
                url = _configService.ServerUrl + urlPart;

                using var client = GetWebClient(url);

                _logger.Info("Calling UploadDataAsync for " + url);

                var result = await client.UploadFileTaskAsync(url, file);

                // UploadFileTaskAsync returns the response body as byte[], so the as-cast yields a
                // value only when T is byte[] or a base of it such as object; for any other T,
                // Result stays null.
                response.Result = result as T;
            }
            catch (WebException exw)
            {
                try
                {
                    // The exception's Response is null when no HTTP response arrived, such as on a
                    // connection failure; the StreamReader constructor then throws, and the
                    // fallback error below is used.
                    var readText = await new StreamReader(exw.Response?.GetResponseStream()).ReadToEndAsync(cancellationToken);
                    response.Error = JsonConvert.DeserializeObject<TK>(readText);
                }
                catch (Exception)
                {
                    // The fallback is a plain ErrorModel, so the as-cast yields it only when TK is
                    // ErrorModel itself; for a derived TK, Error stays null.
                    response.Error = new ErrorModel { Message = "Error Deserializing UploadDataAsync<T, K> API response." } as TK;
                }
                finally
                {
                    // Logged in finally so that it runs both when the error body parsed and when
                    // the fallback was used.
                    _logger.Error($"Failed to run UploadDataAsync query : {url}, Exception : {exw}");
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to run query : " + url + ", exception : ", ex);
            }
        }
        finally
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        return response;
    }

    /// <summary>
    /// Logs the full response body at Debug level. ReadAsStringAsync().Result blocks until the body
    /// is read, which for buffered responses is already in memory. Any failure is logged and
    /// swallowed, so a logging problem does not end the request.
    /// </summary>
    private void DebugLog(string url, HttpResponseMessage httpResponse)
    {
        try
        {
            _logger.Debug("---------------------Debug response : " + url + ",  Response : " +
                          httpResponse.Content.ReadAsStringAsync().Result);
        }
        catch (Exception e)
        {
            _logger.Error("Debug log error...", e);
        }
    }

    /// <summary>
    /// Builds a new client per request with automatic decompression of every supported encoding and
    /// manual client-certificate selection, so no certificate is picked from the store on its own.
    /// BaseAddress is the request URL itself, which lets DeleteAsync&lt;T, TK&gt; send a message
    /// without a RequestUri. new Uri(url) throws for a relative or empty URL, and callers turn that
    /// into a logged failure.
    /// </summary>
    private HttpClient GetClient(string url, string clientId = "")
    {
        var httpClient = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            ClientCertificateOptions = ClientCertificateOption.Manual
        })
        {
            BaseAddress = new Uri(url)
        };

        var token = _tokenProvider.Token;

        // The auth header is added only for a non-blank token, so calls made before a token exists
        // go out without it.
        if (!string.IsNullOrWhiteSpace(token))
        {
            httpClient.DefaultRequestHeaders.Add("VII-Authorization", "Bearer " + token);
        }

        if (!string.IsNullOrWhiteSpace(clientId))
        {
            httpClient.DefaultRequestHeaders.Add("ClientID", clientId);
        }

        return httpClient;
    }

    /// <summary>
    /// Configures the Downloader library to fetch each file in eight chunks in parallel. Headers
    /// are fixed here, including the bearer token read at this moment; unlike GetClient, the token
    /// header is added even when the token is blank.
    /// </summary>
    private DownloadService GetDownloadService()
    {
        return new DownloadService(new DownloadConfiguration
        {
            Timeout = 60000,
            ChunkCount = 8,
            ParallelDownload = true,
            RequestConfiguration =
            {
                Headers = new WebHeaderCollection
                {
                    "VII-Authorization: Bearer " + _tokenProvider.Token,
                    "Upgrade-Insecure-Requests: 1",
                    "Accept-Encoding: gzip, deflate"
                }
            }
        });
    }

    /// <summary>
    /// WebClient counterpart of GetClient, used by the byte download, file download and upload
    /// methods; BaseAddress is the full URL, and the token header is added only when the token is
    /// not blank.
    /// </summary>
    private WebClient GetWebClient(string url)
    {
        var client = new WebClient { BaseAddress = url };
        var token = _tokenProvider.Token;

        if (!string.IsNullOrWhiteSpace(token))
        {
            client.Headers.Add("VII-Authorization", "Bearer " + token);
        }

        return client;
    }
}
