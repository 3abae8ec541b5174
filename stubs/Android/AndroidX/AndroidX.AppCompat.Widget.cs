// Stand-in for the AppCompat views (Toolbar, SearchView, SwitchCompat) and the AndroidX cursor adapters behind search suggestions.
using Android.App;
using Android.Content;
using Android.Database;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CursorAdapter.Widget;

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : this(context, null) { }
		public Toolbar(Context context, IAttributeSet? attrs) : base(context, attrs) =>
			this.Title = ResourceFiles.Text(context, attrs?.GetAttributeValue(null, "title"));

		public string? Title { get; set; }
	}

	public class SwitchCompat : CompoundButton
	{
		public SwitchCompat(Context context) : this(context, null) { }
		public SwitchCompat(Context context, IAttributeSet? attrs) : base(context, attrs, 0) { }
	}

	/// <summary>A query field (search_edit_frame holding search_src_text) followed by one row per suggestion the adapter's cursor holds.</summary>
	public class SearchView : LinearLayout
	{
		readonly EditText queryText;
		readonly LinearLayout suggestions;
		AndroidX.CursorAdapter.Widget.CursorAdapter? suggestionsAdapter;

		public SearchView(Context context) : this(context, null) { }
		public SearchView(Context context, IAttributeSet? attrs) : base(context, attrs)
		{
			this.Orientation = Orientation.Vertical;
			var editFrame = new LinearLayout(context) { Id = ResourceFiles.Identifier(context, "@id/search_edit_frame", "id") };
			this.queryText = new EditText(context) { Id = ResourceFiles.Identifier(context, "@id/search_src_text", "id") };
			this.queryText.TextChanged += (s, e) => this.QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, this.queryText.Text));
			editFrame.AddView(this.queryText, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			this.AddView(editFrame, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			this.suggestions = new LinearLayout(context) { Orientation = Orientation.Vertical };
			this.AddView(this.suggestions, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
		}

		public event EventHandler<QueryTextChangeEventArgs>? QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs>? QueryTextSubmit;
		public event EventHandler<SuggestionClickEventArgs>? SuggestionClick;
		public event EventHandler<SuggestionSelectEventArgs>? SuggestionSelect;

		public string Query => this.queryText.Text;
		public int MaxWidth { get; set; }
		public SearchableInfo? SearchableInfo { get; private set; }

		public void SetSearchableInfo(SearchableInfo? searchable) => this.SearchableInfo = searchable;

		/// <summary>Sets the query text; with submit, submits it as the keyboard's search key does.</summary>
		public void SetQuery(string? query, bool submit)
		{
			this.queryText.Text = query ?? string.Empty;
			if (submit && this.Query.Length > 0)
			{
				this.QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, this.Query));
			}
		}

		/// <summary>Expanded in the toolbar, the query field takes the focus as the keyboard opens.</summary>
		internal void OnActionViewExpanded() => this.queryText.RequestFocus();

		public override void ClearFocus()
		{
			this.queryText.ClearFocus();
			base.ClearFocus();
		}

		public AndroidX.CursorAdapter.Widget.CursorAdapter? SuggestionsAdapter
		{
			get => this.suggestionsAdapter;
			set
			{
				if (this.suggestionsAdapter != null)
				{
					this.suggestionsAdapter.DataSetChanged -= this.ShowSuggestions;
				}

				this.suggestionsAdapter = value;
				if (value != null)
				{
					value.DataSetChanged += this.ShowSuggestions;
				}

				this.ShowSuggestions();
			}
		}

		void ShowSuggestions()
		{
			this.suggestions.RemoveAllViews();
			// Rows are stacked under the query field here, whereas AppCompat's SearchView shows
			// suggestions in a drop-down list; SuggestionSelect is never raised in this stub, and
			// MaxWidth is stored but never limits the width.
			for (var position = 0; position < (this.suggestionsAdapter?.Count ?? 0); position++)
			{
				var row = this.suggestionsAdapter!.GetView(position, null, this.suggestions);
				var index = position;
				row.Click += (s, e) => this.SuggestionClick?.Invoke(this, new SuggestionClickEventArgs(false, index));
				this.suggestions.AddView(row);
			}
		}

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText) => (this.Handled, this.NewText) = (handled, newText);
			public bool Handled { get; set; }
			public string NewText { get; }
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query) => (this.Handled, this.Query) = (handled, query);
			public bool Handled { get; set; }
			public string Query { get; }
		}

		public class SuggestionClickEventArgs : EventArgs
		{
			public SuggestionClickEventArgs(bool handled, int position) => (this.Handled, this.Position) = (handled, position);
			public bool Handled { get; set; }
			public int Position { get; }
		}

		public class SuggestionSelectEventArgs : EventArgs
		{
			public SuggestionSelectEventArgs(bool handled, int position) => (this.Handled, this.Position) = (handled, position);
			public bool Handled { get; set; }
			public int Position { get; }
		}
	}
}

namespace AndroidX.CursorAdapter.Widget
{
	public abstract class CursorAdapter : Java.Lang.Object
	{
		protected CursorAdapter(Context context, ICursor? c, int flags) => (this.Context, this.Cursor) = (context, c);

		internal event Action? DataSetChanged;

		protected Context Context { get; }
		public ICursor? Cursor { get; private set; }
		public int Count => this.Cursor?.Count ?? 0;

		public Java.Lang.Object? GetItem(int position) => this.Cursor != null && this.Cursor.MoveToPosition(position) ? this.Cursor as Java.Lang.Object : null;

		public virtual void ChangeCursor(ICursor? cursor) => this.SwapCursor(cursor)?.Close();

		/// <summary>
		/// The old cursor is returned and DataSetChanged raised even when newCursor is the current
		/// cursor, unlike AndroidX, which then returns null, so ChangeCursor here closes a cursor
		/// passed in again; the flags are ignored, so no content observer is registered.
		/// </summary>
		public virtual ICursor? SwapCursor(ICursor? newCursor)
		{
			var old = this.Cursor;
			this.Cursor = newCursor;
			this.DataSetChanged?.Invoke();
			return old;
		}

		public View GetView(int position, View? convertView, ViewGroup parent)
		{
			this.Cursor!.MoveToPosition(position);
			var view = convertView ?? this.NewView(this.Context, this.Cursor, parent);
			this.BindView(view, this.Context, this.Cursor);
			return view;
		}

		public abstract View NewView(Context context, ICursor cursor, ViewGroup parent);
		public abstract void BindView(View view, Context context, ICursor cursor);
	}

	public abstract class ResourceCursorAdapter : CursorAdapter
	{
		readonly int layout;

		protected ResourceCursorAdapter(Context context, int layout, ICursor? c, int flags) : base(context, c, flags) => this.layout = layout;

		public override View NewView(Context context, ICursor cursor, ViewGroup parent) => LayoutInflater.From(context).Inflate(this.layout, parent, false)!;
	}

	/// <summary>Binds each "from" column to its "to" view: through the view binder, else as a TextView's text or an ImageView's image resource.</summary>
	public class SimpleCursorAdapter : ResourceCursorAdapter
	{
		readonly string[] from;
		readonly int[] to;

		public SimpleCursorAdapter(Context context, int layout, ICursor? c, string[] from, int[] to, int flags) : base(context, layout, c, flags) =>
			(this.from, this.to) = (from, to);

		public IViewBinder? ViewBinder { get; set; }

		public override void BindView(View view, Context context, ICursor cursor)
		{
			for (var i = 0; i < this.to.Length; i++)
			{
				var v = view.FindViewById(this.to[i]);
				var column = cursor.GetColumnIndex(this.from[i]);
				if (v == null || this.ViewBinder?.SetViewValue(v, cursor, column) == true)
				{
					continue;
				}

				var text = cursor.GetString(column) ?? string.Empty;
				if (v is TextView textView)
				{
					textView.Text = text;
				}
				else if (v is ImageView imageView)
				{
					// A value that is not an integer shows resource 0 here, whereas AndroidX's
					// SimpleCursorAdapter then sets it as an image URI; a view of any other type
					// is skipped here, where AndroidX throws.
					imageView.SetImageResource(int.TryParse(text, out var resource) ? resource : 0);
				}
			}
		}

		public interface IViewBinder : Java.Lang.IJavaObject
		{
			bool SetViewValue(View view, ICursor? cursor, int columnIndex);
		}
	}
}
