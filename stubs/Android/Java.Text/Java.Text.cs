// Stand-in for Java.Text: date formats (Java patterns turned into .NET ones, in the local time zone).
using System.Globalization;

namespace Java.Text
{
	public abstract class DateFormat : Java.Lang.Object
	{
		public abstract string Format(Java.Util.Date date);
	}

	public class SimpleDateFormat : DateFormat
	{
		readonly string pattern;

		public SimpleDateFormat(string pattern) => this.pattern = pattern.Replace("EEEE", "dddd").Replace("EEE", "ddd").Replace("a", "tt");

		public override string Format(Java.Util.Date date) => date.ToDateTimeOffset().ToLocalTime().ToString(this.pattern, CultureInfo.CurrentCulture);
	}
}
