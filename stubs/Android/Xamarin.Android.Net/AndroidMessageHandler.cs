// Stand-in for the Android HTTP handler: the device's network is the address in ANDROID_NETWORK; unset, the device is offline.
namespace Xamarin.Android.Net;

/// <summary>
/// Sends https://host/path?q to $ANDROID_NETWORK/host/path?q and follows http(s) redirects itself, so every hop
/// goes the same way (a redirect to another scheme is answered as it is); the response's RequestMessage carries the last original address.
/// </summary>
public class AndroidMessageHandler : HttpMessageHandler
{
    private const int MaxRedirects = 10;

    private readonly HttpMessageInvoker inner = new(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false }, true);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var network = Environment.GetEnvironmentVariable("ANDROID_NETWORK");
        if (string.IsNullOrEmpty(network))
        {
            throw new HttpRequestException("The device is offline.");
        }

        global::Android.StandIn.Device.NetworkRequestStarted();
        try
        {
            return await this.Forward(network, request, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            global::Android.StandIn.Device.NetworkRequestEnded();
        }
    }

    private async Task<HttpResponseMessage> Forward(string network, HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var uri = request.RequestUri!;
        var method = request.Method;
        var content = request.Content;
        for (var hop = 0; ; hop++)
        {
            var forwarded = new HttpRequestMessage(method, network.TrimEnd('/') + "/" + uri.Authority + uri.PathAndQuery) { Content = content };
            foreach (var header in request.Headers)
            {
                forwarded.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            var response = await inner.SendAsync(forwarded, cancellationToken).ConfigureAwait(false);
            var status = (int)response.StatusCode;
            if (status is 301 or 302 or 303 or 307 or 308 && response.Headers.Location is { } location && (!location.IsAbsoluteUri || location.Scheme.StartsWith("http")) && hop < MaxRedirects)
            {
                uri = new Uri(uri, location);
                if (status is 301 or 302 or 303 && method != HttpMethod.Head)
                {
                    method = HttpMethod.Get;
                    content = null;
                }

                response.Dispose();
                continue;
            }

            response.RequestMessage = new HttpRequestMessage(method, uri);
            return response;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
