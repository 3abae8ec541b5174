/*
 * Every public method funnels into Send. Send builds one HttpRequestMessage from an HttpRequest,
 * sends it through a single shared HttpClient and maps the status to a ResultCode. On success it
 * hands the response to a read delegate that gives the typed result. The entry points differ only
 * in the body they attach and the delegate they pass: the body as a string, a parsed stream, or
 * the final request address.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace Music
{
    /// <summary>
    /// All of the app's HTTP. Each call answers an OperationResult: Success for a 2xx status, the
    /// ResultCode named after the status for 304, 400, 401, 403, 404, 500, 502 and 503, HttpError for
    /// other statuses, NoConnectivity when no connection could be made. A failed status carries the
    /// body as OptionalErrorResponse. Statuses in expectedStatusCodes are answered the same way but not
    /// logged; uriToLog stands for the address in the log, which otherwise shows it without its query.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// One client serves every call, so connections are reused instead of opened for each
        /// request; the Android message handler uses the platform's own network stack.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new Xamarin.Android.Net.AndroidMessageHandler());

        public class HttpRequest
        {
            public HttpRequest(string url, string method = "GET", Dictionary<string, string> headers = null, DateTimeOffset? ifModifiedSince = null)
            {
                Url = url;
                Method = method;
                // Null headers become an empty dictionary, so Send can enumerate them without a
                // check.
                Headers = headers ?? new Dictionary<string, string>();
                IfModifiedSince = ifModifiedSince;
            }

            public string Url { get; }
            public string Method { get; }
            public Dictionary<string, string> Headers { get; }
            public DateTimeOffset? IfModifiedSince { get; }
        }

        public static Task<OperationResult<string>> HttpGet(string url, string caller = null, DateTimeOffset? ifModifiedSince = null, HttpStatusCode[] expectedStatusCodes = null, string uriToLog = null)
        {
            return HttpGet(new HttpRequest(url, "GET", null, ifModifiedSince), caller, expectedStatusCodes, uriToLog);
        }

        /// <summary>
        /// Takes the address, method and headers of a request built the old way and sends it like the others.
        /// </summary>
        public static Task<OperationResult<string>> HttpGet(HttpWebRequest request)
        {
            // Copies each header name with its value string; the request itself is never sent.
            var headers = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k]);
            // No caller is passed, so a logged failure names HttpHelper.
            return HttpGet(new HttpRequest(request.RequestUri.AbsoluteUri, request.Method, headers));
        }

        public static Task<OperationResult<string>> HttpGet(HttpRequest request, string caller = null, HttpStatusCode[] expectedStatusCodes = null, string uriToLog = null)
        {
            return Send(request, null, caller, expectedStatusCodes, uriToLog, response => response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Hands the response body stream to parse; an exception from parse answers Error.
        /// </summary>
        public static Task<OperationResult<T>> HttpGet<T>(HttpRequest request, string caller, Func<Stream, Task<T>> parse, HttpStatusCode[] expectedStatusCodes = null, string uriToLog = null)
        {
            return Send(request, null, caller, expectedStatusCodes, uriToLog, async response =>
            {
                // The stream is disposed once parse completes, so parse must finish reading before
                // its task ends.
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    return await parse(stream).ConfigureAwait(false);
                }
            });
        }

        public static Task<OperationResult<string>> HttpPost(HttpRequest request, string caller, string body, string contentType, HttpStatusCode[] expectedStatusCodes = null, string uriToLog = null)
        {
            // A null body is sent as empty, encoded as UTF-8.
            var content = new StringContent(body ?? string.Empty, Encoding.UTF8);
            // Parse throws on a malformed content type; this runs before Send's try, so the
            // exception reaches the caller instead of becoming Error.
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            return Send(request, content, caller, expectedStatusCodes, uriToLog, response => response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Follows the redirects and answers the address the last response came from.
        /// </summary>
        public static Task<OperationResult<string>> HttpGetToResponseUri(HttpRequest request, string caller, HttpStatusCode[] expectedStatusCodes = null, string uriToLog = null)
        {
            // The body is never read; only the address of the response's request message is
            // returned.
            return Send(request, null, caller, expectedStatusCodes, uriToLog, response => Task.FromResult(response.RequestMessage.RequestUri.AbsoluteUri));
        }

        private static async Task<OperationResult<T>> Send<T>(HttpRequest request, HttpContent content, string caller, HttpStatusCode[] expectedStatusCodes, string uriToLog, Func<HttpResponseMessage, Task<T>> read)
        {
            uriToLog ??= request.Url.Split('?')[0];
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url) { Content = content })
                {
                    foreach (var header in request.Headers)
                    {
                        // The bool result is ignored, so a header the collection refuses is
                        // dropped silently.
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    // A null value leaves the header out.
                    message.Headers.IfModifiedSince = request.IfModifiedSince;

                    // ResponseHeadersRead returns once the headers arrive, and read streams the
                    // body later; read is awaited inside this using so the response stays open
                    // until the body is consumed.
                    using (var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        var code = GetResultCode(response.StatusCode);
                        if (code == ResultCode.Success)
                        {
                            return new OperationResult<T>(code, await read(response).ConfigureAwait(false));
                        }

                        // 304 is the normal answer to If-Modified-Since and is never logged;
                        // comparing with true treats a null expectedStatusCodes as none expected.
                        if (code != ResultCode.NotModified_304 && expectedStatusCodes?.Contains(response.StatusCode) != true)
                        {
                            Logger.LogEvent_Silence("HttpError", (caller ?? nameof(HttpHelper), $"{(int)response.StatusCode} {uriToLog}"));
                        }

                        // The failure body is read and kept for callers that inspect the error;
                        // Result stays default.
                        return new OperationResult<T>(code, default, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                }
            }
            catch (HttpRequestException e) when (e.StatusCode == null)
            {
                return new OperationResult<T>(ResultCode.NoConnectivity);
            }
            catch (Exception e)
            {
                e.LogException((caller ?? nameof(HttpHelper), uriToLog));
                return new OperationResult<T>(ResultCode.Error);
            }
        }

        private static ResultCode GetResultCode(HttpStatusCode status)
        {
            switch ((int)status)
            {
                // For example, 204 gives Success, while 429 falls to the default and gives
                // HttpError.
                case >= 200 and < 300:
                    return ResultCode.Success;
                case 304:
                    return ResultCode.NotModified_304;
                case 400:
                    return ResultCode.BadRequest_400;
                case 401:
                    return ResultCode.Unauthorized_401;
                case 403:
                    return ResultCode.Forbidden_403;
                case 404:
                    return ResultCode.NotFound_404;
                case 500:
                    return ResultCode.InternalServerError_500;
                case 502:
                    return ResultCode.BadGateway_502;
                case 503:
                    return ResultCode.ServiceUnavailable_503;
                default:
                    return ResultCode.HttpError;
            }
        }
    }
}
