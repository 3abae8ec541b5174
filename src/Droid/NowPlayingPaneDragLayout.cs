/*
 * Hosts a sliding now-playing panel that is dragged vertically between a closed offset of 0 and an
 * open offset at the top bound, using ViewDragHelper. The nested callback clamps drags to that
 * range, mirrors each position into draggingBorder and SlideOffset, and derives IsOpened from the
 * resting positions. On release it settles the panel open or closed by fling speed or by position.
 * OnFinishInflate must run before any touch or layout, because it looks up the views and creates
 * the drag helper. OnLayout re-applies draggingBorder so the panel keeps its offset through later
 * layout passes.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Views.Accessibility;
using Android.Util;
using Android.Runtime;
using Android.App;
using Android.Support.V4.View;
using ViewManualDraggingEventHandler = System.EventHandler;
using OpenStateChangedEventHandler = System.EventHandler<System.Nullable<bool>>;
using SlideChangedEventHandler = System.EventHandler<float>;

namespace Music.Droid
{
    [Android.App.Activity(Name = "a.NowPlayingPaneDragLayout")]
    public class NowPlayingPaneDragLayout : FrameLayout
    {
        /// <summary>
        /// Translates ViewDragHelper callbacks into the layout's state: the offset, the slide
        /// fraction, the open state and the manual-drag flag.
        /// </summary>
        public class DragHelperCallback : ViewDragHelper.Callback
        {
            public DragHelperCallback(NowPlayingPaneDragLayout dragLayout)
            {
                this.dragLayout = dragLayout;
            }

            public override bool TryCaptureView(View child, int pointerId)
            {
                // Only the sliding-up panel can be captured; touches on any other child never
                // start a drag.
                return (child.Id == Resource.Id.playBackControllerSlidingUpView);
            }

            public override int GetViewVerticalDragRange(View child)
            {
                // The top bound may be negative, so its magnitude is returned to give
                // ViewDragHelper a positive drag range.
                return Math.Abs(dragLayout.GetTopBound());
            }

            public override int ClampViewPositionVertical(View child, int top, int dy)
            {
                int topBound = dragLayout.GetTopBound();
                int bottomBound = 0;
                int ret;

                // Keeps top between the top bound and 0. With a top bound of -200, a proposed top
                // of -250 becomes -200 and +30 becomes 0.
                ret = Math.Min(Math.Max(top, topBound), bottomBound);

                return ret;
            }

            public override void OnViewPositionChanged(View changedView, int left, int top, int dx, int dy)
            {
                dragLayout.draggingBorder = top;
                // Gives the fraction opened. With a top bound of -200, a top of -100 yields 0.5, 0
                // yields 0 and -200 yields 1.
                float newSlideOffset = (float)top / dragLayout.GetTopBound();
                dragLayout.SlideOffset = newSlideOffset;

                dragLayout.SlideChanged?.Invoke(this, newSlideOffset);

                EvaluateRestingStateAndSetOpenState();
            }

            public override void OnViewCaptured(View capturedChild, int activePointerId)
            {
                base.OnViewCaptured(capturedChild, activePointerId);
                dragLayout.ViewManualDragging = true;
            }

            public override void OnViewReleased(View releasedChild, float xvel, float yvel)
            {
                base.OnViewReleased(releasedChild, xvel, yvel);

                dragLayout.ViewManualDragging = false;

                // If the panel was released exactly at a resting position there is nothing to
                // settle.
                if (EvaluateRestingStateAndSetOpenState())
                {
                    return;
                }

                int target;
                bool doOpen;
                int topBound;

                topBound = dragLayout.GetTopBound();

                doOpen = false;
                // A downward fling faster than 800 closes the panel and an upward one opens it.
                // Slower releases decide by position: with a top bound of -200 the midpoint is
                // -100, so a border of -50 closes and -150 opens. Exactly -100 matches neither
                // branch, so doOpen stays false and the panel closes.
                if (yvel > AutoOpenSpeedLimit)
                {
                    doOpen = false;
                }
                else if (yvel < -AutoOpenSpeedLimit)
                {
                    doOpen = true;
                }
                else if (dragLayout.draggingBorder > topBound / 2)
                {
                    doOpen = false;
                }
                else if (dragLayout.draggingBorder < topBound / 2)
                {
                    doOpen = true;
                }

                target = (doOpen) ? topBound : 0;

                // When settling needs more frames, invalidation is posted so ComputeScroll keeps
                // driving the animation.
                if (dragLayout.dragHelper.SettleCapturedViewAt(0, target))
                {
                    Android.Support.V4.View.ViewCompat.PostInvalidateOnAnimation(dragLayout);
                }
            }

            /// <summary>
            /// Sets IsOpened to false at 0, true at the top bound and null in between. It returns
            /// true only for the two resting positions.
            /// </summary>
            private bool EvaluateRestingStateAndSetOpenState()
            {
                bool ret;

                if (dragLayout.draggingBorder == 0)
                {
                    dragLayout.IsOpened = false;
                    ret = true;
                }
                else if (dragLayout.draggingBorder == dragLayout.GetTopBound())
                {
                    dragLayout.IsOpened = true;
                    ret = true;
                }
                else
                {
                    dragLayout.IsOpened = null;
                    ret = false;
                }

                return ret;
            }

            private NowPlayingPaneDragLayout dragLayout;
            /// <summary>
            /// Fling speed threshold compared against the release velocity yvel.
            /// </summary>
            private const double AutoOpenSpeedLimit = 800.0;
        }

        public NowPlayingPaneDragLayout(Context context)
            : this(context, null)
        {
        }

        public NowPlayingPaneDragLayout(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public NowPlayingPaneDragLayout(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        public event OpenStateChangedEventHandler OpenStateChanged;
        public event EventHandler OpeningStarted;
        public event EventHandler ClosingStarted;
        public event SlideChangedEventHandler SlideChanged;
        public event EventHandler TouchedWhileLockActivated;

        public bool LockActivated { get; set; } = false;
        public CustomBottomSheetBehavior CustomBottomSheetBehavior { get; set; }
        public float SlideOffset { get; private set; } = 0;
        public bool ViewManualDragging { get; private set; } = false;

        /// <summary>
        /// Three-state open flag: true means open, false means closed and null means somewhere in
        /// between.
        /// </summary>
        public bool? IsOpened
        {
            get
            {
                return isOpened;
            }
            private set
            {
                if (value != isOpened)
                {
                    // Leaving true fires ClosingStarted and leaving false fires OpeningStarted.
                    // For example, false to null fires OpeningStarted and then
                    // OpenStateChanged(null), while null to true fires only OpenStateChanged.
                    if (isOpened == true && value != true)
                    {
                        ClosingStarted?.Invoke(this, EventArgs.Empty);
                    }

                    if (isOpened == false && value != false)
                    {
                        OpeningStarted?.Invoke(this, EventArgs.Empty);
                    }

                    isOpened = value;
                    OpenStateChanged?.Invoke(this, value);
                }
            }
        }

        public void Open()
        {
            if (IsOpened != true)
            {
                // A true return means the slide is unfinished; the posted invalidation leads to
                // ComputeScroll, which continues it frame by frame.
                if (dragHelper.SmoothSlideViewTo(draggableView, 0, GetTopBound()))
                {
                    ViewCompat.PostInvalidateOnAnimation(this);
                }
            }
        }

        public void Close()
        {
            if (IsOpened != false)
            {
                if (dragHelper.SmoothSlideViewTo(draggableView, 0, 0))
                {
                    ViewCompat.PostInvalidateOnAnimation(this);
                }
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // While locked, touches are never intercepted, so child views still receive them.
            if (LockActivated)
            {
                return false;
            }

            // CustomBottomSheetBehavior must be assigned before the first intercepted touch. When
            // it disallows dragging, the parent is asked not to steal the gesture.
            Parent.RequestDisallowInterceptTouchEvent(!CustomBottomSheetBehavior.AllowDragging);

            return dragHelper.ShouldInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent motionEvent)
        {
            // A locked layout reports the touch through TouchedWhileLockActivated and leaves it
            // unconsumed.
            if (LockActivated)
            {
                TouchedWhileLockActivated?.Invoke(this, EventArgs.Empty);
                return false;
            }

            try
            {
                dragHelper.ProcessTouchEvent(motionEvent);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return false;
            }
        }

        public override void ComputeScroll()
        {
            base.ComputeScroll();

            // Continues a settle started by Open, Close or a release until ContinueSettling
            // reports that it is finished.
            if (dragHelper.ContinueSettling(true))
            {
                ViewCompat.PostInvalidateOnAnimation(this);
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            var border = draggingBorder;
            // Re-offsets the panel by draggingBorder after the normal layout, so a relayout does
            // not snap it back to its closed position.
            draggableView.Layout(left, top + border, right, bottom + border);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            controllerRootLayout = FindViewById<ViewGroup>(Resource.Id.playBackControllerRootLayout);
            draggableView = FindViewById<ViewGroup>(Resource.Id.playBackControllerSlidingUpView);
            dragHelper = Android.Support.V4.Widget.ViewDragHelper.Create(this, 1.0f,
                new DragHelperCallback(this));
        }

        private int GetTopBound()
        {
            // The open offset: the controller root's height minus this layout's height. For
            // example, 1800 minus 2000 gives -200.
            return controllerRootLayout.Height - Height;
        }

        private ViewDragHelper dragHelper;
        private ViewGroup controllerRootLayout;
        private ViewGroup draggableView;
        /// <summary>
        /// Starts as closed, which is consistent with the initial draggingBorder of 0.
        /// </summary>
        private bool? isOpened = false;
        private int draggingBorder;
    }
}
