// Stand-in for Android.Text: the line layout of a TextView, the text-change event arguments and the locale date format.
namespace Android.Text
{
	/// <summary>Lines are the text's own lines; those past MaxLines count as ellipsized into the last shown one.</summary>
	public class Layout : Java.Lang.Object
	{
		readonly string[] lines;
		readonly int maxLines;

		internal Layout(string text, int maxLines)
		{
			this.lines = text.Split('\n');
			this.maxLines = maxLines;
		}

		public int LineCount => Math.Min(this.lines.Length, this.maxLines);

		public int GetEllipsisCount(int line) => line == this.LineCount - 1 && this.lines.Length > this.LineCount
			? this.lines.Skip(this.LineCount).Sum(l => l.Length + 1)
			: 0;
	}

	public interface IEditable : Java.Lang.ICharSequence
	{
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char>? text, int start, int before, int after)
		{
			this.Text = text;
			this.Start = start;
			this.BeforeCount = before;
			this.AfterCount = after;
		}

		public IEnumerable<char>? Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable? editable) => this.Editable = editable;
		public IEditable? Editable { get; }
	}

	/// <summary>Named by the app in a static using; it calls none of its members.</summary>
	public static class TextDirectionHeuristics
	{
	}
}

namespace Android.Text.Format
{
	public static class DateFormat
	{
		/// <summary>The medium date format of the device's locale, e.g. "Jan 3, 2024".</summary>
		public static Java.Text.DateFormat GetMediumDateFormat(Android.Content.Context? context) => new Java.Text.SimpleDateFormat("MMM d, yyyy");
	}
}
