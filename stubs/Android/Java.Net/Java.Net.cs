// Stand-in for Java.Net: a socket that always reaches the device network (ANDROID_NETWORK), offline when it is unset.
namespace Java.Net
{
	public abstract class SocketAddress : Java.Lang.Object
	{
	}

	public class InetSocketAddress : SocketAddress
	{
		public InetSocketAddress(string hostname, int port) { }
	}

	public class ConnectException : Java.IO.IOException
	{
		public ConnectException(string? message) : base(message) { }
	}

	/// <summary>
	/// Every connection goes to the host and port of ANDROID_NETWORK (e.g. http://127.0.0.1:5080),
	/// whatever address the app names; with the setting unset the device is offline.
	/// </summary>
	public class Socket : Java.Lang.Object
	{
		readonly System.Net.Sockets.TcpClient client = new();

		public void Connect(SocketAddress endpoint, int timeout)
		{
			string? network = System.Environment.GetEnvironmentVariable("ANDROID_NETWORK");
			if (string.IsNullOrEmpty(network) || !System.Uri.TryCreate(network, UriKind.Absolute, out var uri))
			{
				throw new ConnectException("Network is unreachable");
			}

			try
			{
				if (!this.client.ConnectAsync(uri.Host, uri.Port).Wait(timeout <= 0 ? Timeout.Infinite : timeout))
				{
					throw new ConnectException("connect timed out");
				}
			}
			catch (AggregateException e)
			{
				throw new ConnectException(e.InnerException?.Message);
			}
		}

		public void Close() => this.client.Close();

		protected override void Dispose(bool disposing)
		{
			this.client.Dispose();
			base.Dispose(disposing);
		}
	}
}
