// Stand-in for the Android.Widget views: text, buttons, images and layouts keep what the app sets and raise their change events.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class TextView : View
	{
		string text = string.Empty;

		public TextView(Context context) : this(context, null) { }
		public TextView(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public TextView(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			this.text = ResourceFiles.Text(context, attrs?.GetAttributeValue(null, "text")) ?? string.Empty;
			this.MaxLines = int.TryParse(attrs?.GetAttributeValue(null, "maxLines") ?? attrs?.GetAttributeValue(null, "lines"), out var lines) ? lines : int.MaxValue;
		}

		public event EventHandler<TextChangedEventArgs>? TextChanged;
		public event EventHandler<AfterTextChangedEventArgs>? AfterTextChanged;

		public string Text
		{
			get => this.text;
			set
			{
				var old = this.text;
				this.text = value ?? string.Empty;
				// Events fire only when the text differs; Android's setText notifies text watchers
				// even when the new text equals the old.
				if (old != this.text)
				{
					this.TextChanged?.Invoke(this, new TextChangedEventArgs(this.text, 0, old.Length, this.text.Length));
					this.AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(this.text)));
				}
			}
		}

		public int MaxLines { get; set; }
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public Layout Layout => new(this.text, this.MaxLines);

		public void SetTextColor(Color color) => this.CurrentTextColor = color;

		internal override int WrapSize(bool vertical, int available) =>
			vertical ? this.Dp(20) * this.Layout.LineCount : this.Dp(8) * this.text.Split('\n').Max(l => l.Length);

		sealed class Editable : Java.Lang.Object, IEditable
		{
			public Editable(string text) => this.boxed = text;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : this(context, null) { }
		public EditText(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public EditText(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			this.Focusable = true;
			this.FocusableInTouchMode = true;
		}

		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public void SelectAll() => (this.SelectionStart, this.SelectionEnd) = (0, this.Text.Length);

		/// <summary>A tap on a text field focuses it.</summary>
		public override bool PerformClick()
		{
			this.RequestFocus();
			return base.PerformClick();
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : this(context, null) { }
		public Button(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public Button(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => this.Clickable = true;
	}

	public abstract class CompoundButton : Button
	{
		bool isChecked;

		protected CompoundButton(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) =>
			this.isChecked = attrs?.GetAttributeValue(null, "checked") == "true";

		public event EventHandler<CheckedChangeEventArgs>? CheckedChange;

		public bool Checked
		{
			get => this.isChecked;
			set
			{
				if (value != this.isChecked)
				{
					this.isChecked = value;
					this.CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				}
			}
		}

		public void Toggle() => this.Checked = !this.Checked;

		/// <summary>A tap toggles, then clicks.</summary>
		public override bool PerformClick()
		{
			this.Toggle();
			base.PerformClick();
			// Always returns true; Android's CompoundButton returns whether a click listener
			// handled the click.
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) => this.IsChecked = isChecked;
			public bool IsChecked { get; }
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : this(context, null) { }
		public ToggleButton(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public ToggleButton(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : this(context, null) { }
		public ImageView(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public ImageView(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) =>
			this.Drawable = Drawable.FromResource(context, ResourceFiles.Identifier(context, attrs?.GetAttributeValue(null, "src"), "drawable"));
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable? Drawable { get; private set; }
		public Color? ColorFilter { get; private set; }

		public void SetImageResource(int resId) => this.Drawable = Drawable.FromResource(this.Context, resId);
		public void SetColorFilter(Color color) => this.ColorFilter = color;
		public void ClearColorFilter() => this.ColorFilter = null;

		/// <summary>
		/// A fixed 24dp whatever the image; Android sizes an ImageView by its drawable's intrinsic
		/// size.
		/// </summary>
		internal override int WrapSize(bool vertical, int available) => this.Dp(24);
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : this(context, null) { }
		public FrameLayout(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public FrameLayout(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet? attrs) => new LayoutParams(this.Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(Context c, IAttributeSet? attrs) : base(c, attrs) { }
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : this(context, null) { }
		public LinearLayout(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public LinearLayout(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) =>
			this.Orientation = attrs?.GetAttributeValue(null, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;

		public Orientation Orientation { get; set; }

		internal override bool? StackVertically => this.Orientation == Orientation.Vertical;

		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet? attrs) => new LayoutParams(this.Context, attrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public LayoutParams(MarginLayoutParams source) : base(source) { }
			public LayoutParams(LayoutParams source) : base(source) { }
			public LayoutParams(Context c, IAttributeSet? attrs) : base(c, attrs) { }
		}
	}

	/// <summary>Stars side by side, 48dp each; a touch lifted at x rates x / width of the stars, rounded to a step (numStars, stepSize).</summary>
	public class RatingBar : View
	{
		float rating;
		readonly float stepSize;

		public RatingBar(Context context) : this(context, null) { }
		public RatingBar(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
		public RatingBar(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			this.NumStars = int.TryParse(attrs?.GetAttributeValue(null, "numStars"), out var stars) ? stars : 5;
			this.stepSize = float.TryParse(attrs?.GetAttributeValue(null, "stepSize"), System.Globalization.CultureInfo.InvariantCulture, out var step) ? step : 0.5f;
		}

		public int NumStars { get; }

		public event EventHandler<RatingBarChangeEventArgs>? RatingBarChange;

		public float Rating
		{
			get => this.rating;
			set
			{
				if (value != this.rating)
				{
					// Stores the value as given; Android rounds a set rating to the step size and
					// keeps it within 0 to numStars.
					this.rating = value;
					this.RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, false));
				}
			}
		}

		internal override int WrapSize(bool vertical, int available) => this.Dp(48) * (vertical ? 1 : this.NumStars);

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Rates only when the touch lifts; Android's RatingBar follows the finger from the
			// first touch on.
			if (this.Enabled && e.ActionMasked == MotionEventActions.Up && this.Width > 0)
			{
				var steps = this.NumStars / this.stepSize;
				var value = Math.Clamp(MathF.Floor(e.GetX() / this.Width * steps + 0.5f), 0, steps) * this.stepSize;
				if (value != this.rating)
				{
					this.rating = value;
					this.RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, true));
				}
			}
			return this.Enabled;
		}

		public class RatingBarChangeEventArgs : EventArgs
		{
			public RatingBarChangeEventArgs(RatingBar? ratingBar, float rating, bool fromUser) => (this.RatingBar, this.Rating, this.FromUser) = (ratingBar, rating, fromUser);
			public RatingBar? RatingBar { get; }
			public float Rating { get; }
			public bool FromUser { get; }
		}
	}
}
