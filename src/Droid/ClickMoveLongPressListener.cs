/*
 * A touch listener that reduces each gesture on a view to at most one of three callbacks: click,
 * move or long press. The fired flag is reset on Down and set by whichever callback runs first,
 * which suppresses the others until the next Down. Long presses come from a GestureDetectorCompat,
 * created only when a long-press callback is supplied, which is fed every event after the switch.
 * OnTouch always returns true so the view keeps receiving the rest of the gesture.
 */
using System;
using Android.Support.V4.View;
using Android.Views;
using Vellavan.Extensions.HandlingException;

namespace Music.Droid
{
    public class ClickMoveLongPressListener : GestureDetector.SimpleOnGestureListener, View.IOnTouchListener
    {
        readonly GestureDetectorCompat gestureDetector;
        readonly Action onClick;
        readonly Action onMove;
        readonly Action<MotionEvent> onLongPress;

        float startX;
        float startY;

        /// <summary>
        /// True once this gesture has produced its one callback; cleared on each Down.
        /// </summary>
        bool fired;

        public ClickMoveLongPressListener(Action onClick, Action onMove, Action<MotionEvent> onLongPress)
        {
            this.onClick = onClick;
            this.onMove = onMove;

            if (onLongPress != null)
            {
                this.onLongPress = onLongPress;
                // The detector needs a context and uses the current activity; without a long-press
                // callback it stays null and is skipped in OnTouch.
                gestureDetector = new GestureDetectorCompat(App.Instance.CurrentActivity, this);
            }
        }

        /// <summary>
        /// Invoked by the detector; ignored if a move or click has already ended this gesture.
        /// </summary>
        public override void OnLongPress(MotionEvent e)
        {
            if (!fired && !(onLongPress is null))
            {
                fired = true;
                onLongPress(e);
            }
        }

        public bool OnTouch(View v, MotionEvent motionEvent)
        {
            switch (motionEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    // Pressed is set here and cleared on Up and Cancel, giving pressed feedback
                    // while the listener consumes the touches.
                    v.Pressed = true;
                    fired = false;
                    startX = motionEvent.GetX();
                    startY = motionEvent.GetY();
                    break;
                case MotionEventActions.Move:
                    // onMove runs once, on the first Move that leaves the 10-unit box around the
                    // Down point. Later moves see fired set and do nothing.
                    if (!fired && !AndroidHelper.InClickThreshold(startX, startY, motionEvent.GetX(), motionEvent.GetY()))
                    {
                        onMove?.Invoke();
                        fired = true;
                    }
                    break;
                case MotionEventActions.Up:
                    v.Pressed = false;
                    // A click needs the Up to land within the threshold and nothing to have fired.
                    // For example, a Down at (50,50) and an Up at (55,58) fire onClick, while an
                    // Up at (70,50) fires nothing.
                    if (!fired && AndroidHelper.InClickThreshold(startX, startY, motionEvent.GetX(), motionEvent.GetY()))
                    {
                        onClick?.Invoke();
                        fired = true;
                    }
                    break;
                // Cancel only clears the pressed state; no callback runs.
                case MotionEventActions.Cancel:
                    v.Pressed = false;
                    break;
            }

            // The detector receives each event after the switch, so the Down that resets fired
            // reaches it before any long press can fire.
            gestureDetector?.OnTouchEvent(motionEvent);
            // Returning true consumes Down, which is what makes the later Move and Up events
            // arrive here.
            return true;
        }
    }
}
