// Stand-in for Java.Util: Date.
namespace Java.Util
{
	public class Date : Java.Lang.Object
	{
		public Date(long milliseconds) => this.Time = milliseconds;
		/// <summary>
		/// Read-only here, unlike Xamarin's settable Date.Time.
		/// </summary>
		public long Time { get; }
		internal DateTimeOffset ToDateTimeOffset() => DateTimeOffset.FromUnixTimeMilliseconds(this.Time);
	}
}
