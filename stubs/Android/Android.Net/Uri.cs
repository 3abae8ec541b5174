// Stand-in for Android.Net.Uri: an immutable URI string, parsed leniently as Android does.
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string value;

		Uri(string value) => this.value = value;

		/// <summary>The part before the first ':' (null for a relative reference).</summary>
		public string? Scheme
		{
			get
			{
				int colon = this.value.IndexOf(':');
				int slash = this.value.IndexOf('/');
				return colon > 0 && (slash < 0 || colon < slash) ? this.value.Substring(0, colon) : null;
			}
		}

		/// <summary>The decoded path (e.g. "/sdcard/a b.mp3" for "file:///sdcard/a%20b.mp3").</summary>
		public string? Path => System.Uri.TryCreate(this.value, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : null;

		public string? LastPathSegment => this.Path?.TrimEnd('/').Split('/')[^1];

		public static Uri Parse(string uriString) => new(uriString ?? throw new ArgumentNullException(nameof(uriString)));

		public static Uri FromParts(string scheme, string ssp, string? fragment) =>
			new(scheme + ":" + System.Uri.EscapeDataString(ssp) + (fragment == null ? string.Empty : "#" + System.Uri.EscapeDataString(fragment)));

		public override string ToString() => this.value;

		public override bool Equals(object? obj) => obj is Uri other && other.value == this.value;

		public override int GetHashCode() => this.value.GetHashCode();
	}
}
