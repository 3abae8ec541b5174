// Stand-in for Android.Views touch input: MotionEvent and GestureDetector (long press after the system timeout on the main looper).
using Android.Content;
using Android.OS;

namespace Android.Views
{
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		Mask = 255,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		float x;
		float y;

		MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y, float rawX, float rawY)
		{
			(this.DownTime, this.EventTime, this.Action, this.x, this.y, this.RawX, this.RawY) = (downTime, eventTime, action, x, y, rawX, rawY);
		}

		/// <summary>x and y are in the coordinates of the view it is dispatched to, and also the raw screen ones.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
			new(downTime, eventTime, action, x, y, x, y);

		internal static MotionEvent Obtain(MotionEvent e, MotionEventActions action) => Obtain(e, action, e.x, e.y);
		internal static MotionEvent Obtain(MotionEvent e, MotionEventActions action, float x, float y) => new(e.DownTime, e.EventTime, action, x, y, e.RawX, e.RawY);

		public MotionEventActions Action { get; }
		public MotionEventActions ActionMasked => this.Action & MotionEventActions.Mask;
		public long DownTime { get; }
		public long EventTime { get; }
		public float RawX { get; }
		public float RawY { get; }
		public float GetX() => this.x;
		public float GetY() => this.y;
		/// <summary>
		/// Empty here; Android's Recycle returns the event to a shared pool, after which it must
		/// not be used.
		/// </summary>
		public void Recycle() { }
	}

	public class GestureDetector : Java.Lang.Object
	{
		/// <summary>
		/// Fixed values here; Android's GestureDetector takes its long-press timeout and touch slop
		/// from ViewConfiguration, the slop scaled to the display.
		/// </summary>
		const int LongPressTimeout = 500;
		const int TouchSlop = 24;
		readonly IOnGestureListener listener;
		readonly Handler handler = new(Looper.MainLooper);
		Action? longPress;
		MotionEvent? down;

		public GestureDetector(Context? context, IOnGestureListener listener) => this.listener = listener;

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					this.Cancel();
					this.down = e;
					var pending = this.longPress = () =>
					{
						this.longPress = null;
						this.listener.OnLongPress(e);
					};
					this.handler.PostDelayed(pending, LongPressTimeout);
					// Android delays OnShowPress by the tap timeout and calls OnDown first; here
					// it runs at once, before OnDown.
					this.listener.OnShowPress(e);
					return this.listener.OnDown(e);
				// Android passes OnScroll the distance since the previous scroll; this stub passes
				// the distance from the down point, and nothing here calls OnFling.
				case MotionEventActions.Move when this.down != null && (Math.Abs(this.down.GetX() - e.GetX()) > TouchSlop || Math.Abs(this.down.GetY() - e.GetY()) > TouchSlop):
					this.Cancel();
					return this.listener.OnScroll(this.down, e, this.down.GetX() - e.GetX(), this.down.GetY() - e.GetY());
				case MotionEventActions.Up:
					var tapped = this.longPress != null;
					this.Cancel();
					this.down = null;
					return tapped && this.listener.OnSingleTapUp(e);
				case MotionEventActions.Cancel:
					this.Cancel();
					this.down = null;
					break;
			}

			return false;
		}

		void Cancel()
		{
			if (this.longPress != null)
			{
				this.handler.RemoveCallbacks(this.longPress);
				this.longPress = null;
			}
		}

		public interface IOnGestureListener : Java.Lang.IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent? e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent? e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent? e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent? e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}
}
