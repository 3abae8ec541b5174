// Stand-in helper: the device network (Xamarin.Android.Net.AndroidMessageHandler) as the stand-in system services use it.
namespace Android.Net
{
	internal static class DeviceHttp
	{
		static readonly HttpClient client = new(new Xamarin.Android.Net.AndroidMessageHandler());

		internal static Task<HttpResponseMessage> GetAsync(string url, IEnumerable<KeyValuePair<string, string>>? headers, CancellationToken cancellationToken = default)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, url);
			foreach (var header in headers ?? [])
			{
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			return client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
		}
	}
}
