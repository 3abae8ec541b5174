// Stand-in for Android.Database: the cursor interface and the in-memory MatrixCursor that the stand-in services answer with.
namespace Android.Database
{
	public interface ICursor : Java.Lang.IJavaObject
	{
		int Count { get; }
		bool MoveToFirst();
		bool MoveToNext();
		bool MoveToPosition(int position);
		int GetColumnIndex(string columnName);
		string? GetString(int columnIndex);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		void Close();
	}

	/// <summary>Rows of values kept in memory; numbers are read from a value's text as Android does.</summary>
	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columnNames;
		readonly List<Java.Lang.Object?[]> rows = new();

		public MatrixCursor(string[] columnNames) => this.columnNames = columnNames;

		public int Count => this.rows.Count;
		int Position { get; set; } = -1;

		public void AddRow(Java.Lang.Object?[] columnValues)
		{
			if (columnValues.Length != this.columnNames.Length)
			{
				throw new ArgumentException($"columnNames.length = {this.columnNames.Length}, columnValues.length = {columnValues.Length}");
			}
			this.rows.Add(columnValues);
		}

		public bool MoveToFirst() => this.MoveToPosition(0);
		public bool MoveToNext() => this.MoveToPosition(this.Position + 1);

		public bool MoveToPosition(int position)
		{
			this.Position = Math.Clamp(position, -1, this.rows.Count);
			return this.Position >= 0 && this.Position < this.rows.Count;
		}

		public int GetColumnIndex(string columnName) => Array.IndexOf(this.columnNames, columnName);

		public string? GetString(int columnIndex) => this.Get(columnIndex)?.ToString();
		public int GetInt(int columnIndex) => (int)this.GetLong(columnIndex);
		public long GetLong(int columnIndex) => this.Get(columnIndex) is { } value ? long.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture) : 0;

		Java.Lang.Object? Get(int columnIndex) => this.rows[this.Position][columnIndex];

		/// <summary>The rows stay readable, as with Android's MatrixCursor.</summary>
		public void Close() { }
	}
}
