/*
 * Frame layout that lets the user drag the now-playing panel vertically between closed, a top
 * offset of 0, and open, the negative offset from GetTopBound. A ViewDragHelper with the nested
 * DragHelperCallback handles touches and settling. The callback records the offset in
 * draggingBorder, which OnLayout uses to place the panel and from which SlideOffset and the
 * three-state IsOpened are derived. Touch is ignored while locked or in landscape. OnFinishInflate
 * must run before any touch, layout, Open or Close, because it finds the views and creates the
 * helper, and NowPlayingSheetBehavior must be set before touches arrive.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.CustomView.Widget;

namespace Music.D;

[Activity(Name = "custom.NowPlayingDragLayout")]
public class NowPlayingDragLayout : FrameLayout
{
    private ViewDragHelper dragHelper;
    private ViewGroup controllerRootLayout;
    private ViewGroup draggableView;
    /// <summary>
    /// Current top offset of the panel in pixels, ranging from GetTopBound (open) to 0 (closed).
    /// OnLayout reapplies it so a re-layout keeps the dragged position.
    /// </summary>
    private int draggingBorder;

    public NowPlayingDragLayout(Context context) : this(context, null)
    {
    }

    public NowPlayingDragLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0)
    {
    }

    /// <summary>
    /// Null means the panel is between the two ends.
    /// </summary>
    private bool? isOpened = false;
    public NowPlayingDragLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
    }

    public event EventHandler<bool?> OpenStateChanged;
    public event EventHandler OpeningStarted;
    public event EventHandler ClosingStarted;
    public event EventHandler<float> SlideChanged;
    public event EventHandler TouchedWhileLockActivated;

    public bool LockActivated { get; set; }

    public NowPlayingSheetBehavior NowPlayingSheetBehavior { get; set; }

    public float SlideOffset { get; private set; }

    public bool ViewManualDragging { get; private set; }

    /// <summary>
    /// On leaving true the setter raises ClosingStarted, and on leaving false it raises
    /// OpeningStarted, both before storing the value, then it raises OpenStateChanged. For example,
    /// true to null raises ClosingStarted then OpenStateChanged(null), while null to true raises
    /// only OpenStateChanged.
    /// </summary>
    public bool? IsOpened
    {
        get => isOpened;
        private set
        {
            if (value != isOpened)
            {
                if (isOpened == true && value != true)
                {
                    ClosingStarted?.Invoke(this, EventArgs.Empty);
                }
                else if (isOpened == false && value != false)
                {
                    OpeningStarted?.Invoke(this, EventArgs.Empty);
                }

                isOpened = value;
                OpenStateChanged?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// SmoothSlideViewTo only starts the animation. The posted invalidation triggers ComputeScroll,
    /// which keeps stepping it until it settles.
    /// </summary>
    public void Open()
    {
        if (IsOpened != true && dragHelper.SmoothSlideViewTo(draggableView, 0, GetTopBound()))
        {
            ViewCompat.PostInvalidateOnAnimation(this);
        }
    }

    public void Close()
    {
        if (IsOpened != false && dragHelper.SmoothSlideViewTo(draggableView, 0, 0))
        {
            ViewCompat.PostInvalidateOnAnimation(this);
        }
    }

    public class DragHelperCallback : ViewDragHelper.Callback
    {
        private const float AutoOpenSpeedLimit = 800.0f;
        private readonly NowPlayingDragLayout dragLayout;

        public DragHelperCallback(NowPlayingDragLayout dragLayout)
        {
            this.dragLayout = dragLayout;
        }

        public override bool TryCaptureView(View child, int pointerId)
        {
            var captureSuccess = child.Id == Resource.Id.nowPlayingTrackFrameLayout;
            return captureSuccess;
        }

        /// <summary>
        /// Absolute value, because the top bound is negative whenever the controller is shorter
        /// than this layout.
        /// </summary>
        public override int GetViewVerticalDragRange(View child)
        {
            return System.Math.Abs(dragLayout.GetTopBound());
        }

        /// <summary>
        /// Keeps top between the top bound and 0. With a bound of -900, a drag to -1000 is held at
        /// -900 and a drag to 40 is held at 0.
        /// </summary>
        public override int ClampViewPositionVertical(View child, int top, int dy)
        {
            int topBound = dragLayout.GetTopBound();
            int bottomBound = 0;
            return System.Math.Min(System.Math.Max(top, topBound), bottomBound);
        }

        public override void OnViewPositionChanged(View changedView, int left, int top, int dx, int dy)
        {
            dragLayout.draggingBorder = top;
            // Gives 0 when closed and 1 when open; for example, top -450 over bound -900 gives
            // 0.5. With a bound of 0 the top is also 0, so the result is NaN.
            var slideOffset = (float)top / dragLayout.GetTopBound();
            dragLayout.SlideOffset = slideOffset;
            dragLayout.SlideChanged?.Invoke(this, slideOffset);

            EvaluateRestingStateAndSetOpenState();
        }

        public override void OnViewCaptured(View capturedChild, int activePointerId)
        {
            base.OnViewCaptured(capturedChild, activePointerId);
            dragLayout.ViewManualDragging = true;
        }

        /// <summary>
        /// A release at either end needs no settling. Otherwise a fling faster than 800 px/s
        /// decides by direction, where positive yvel means downward. A slow release goes to the
        /// nearer end: with bound -900, a release at -300 is above -450 and settles closed at 0.
        /// Exactly halfway also settles closed.
        /// </summary>
        public override void OnViewReleased(View releasedChild, float xvel, float yvel)
        {
            base.OnViewReleased(releasedChild, xvel, yvel);
            dragLayout.ViewManualDragging = false;

            if (EvaluateRestingStateAndSetOpenState())
            {
                return;
            }

            int topBound = dragLayout.GetTopBound();
            var settleToOpen = false;

            if (yvel > AutoOpenSpeedLimit)
            {
                // Automatically minimize when swiping down.
                settleToOpen = false;
            }
            else if (yvel < -AutoOpenSpeedLimit)
            {
                // Automatically maximize when swiping up.
                settleToOpen = true;
            }
            else if (dragLayout.draggingBorder > topBound / 2)
            {
                // maximize to minimize 
                settleToOpen = false;
            }
            else if (dragLayout.draggingBorder < topBound / 2)
            {
                // minimize to maximize
                settleToOpen = true;
            }

            var settleDestY = settleToOpen ? topBound : 0;

            if (dragLayout.dragHelper.SettleCapturedViewAt(0, settleDestY))
            {
                ViewCompat.PostInvalidateOnAnimation(dragLayout);
            }
        }

        /// <summary>
        /// Returns true only when the panel rests at an end. Any position between sets IsOpened to
        /// null.
        /// </summary>
        private bool EvaluateRestingStateAndSetOpenState()
        {
            if (dragLayout.draggingBorder == 0)
            {
                dragLayout.IsOpened = false;
                return true;
            }

            if (dragLayout.draggingBorder == dragLayout.GetTopBound())
            {
                dragLayout.IsOpened = true;
                return true;
            }

            dragLayout.IsOpened = null;
            return false;
        }
    }

    public override bool OnInterceptTouchEvent(MotionEvent ev)
    {
        if (LockActivated || IsLandscape)
        {
            return false;
        }

        // While the sheet behavior forbids sheet dragging, the parent is told not to intercept, so
        // this layout keeps the gesture.
        Parent.RequestDisallowInterceptTouchEvent(!NowPlayingSheetBehavior.AllowDragging);
        return dragHelper.ShouldInterceptTouchEvent(ev);
    }

    /// <summary>
    /// Returns true so the rest of the gesture keeps arriving here. Exceptions from the helper are
    /// logged, and the event is reported unhandled.
    /// </summary>
    public override bool OnTouchEvent(MotionEvent motionEvent)
    {
        if (LockActivated || IsLandscape)
        {
            if (LockActivated)
            {
                TouchedWhileLockActivated?.Invoke(this, EventArgs.Empty);
            }

            return false;
        }

        try
        {
            dragHelper.ProcessTouchEvent(motionEvent);
            return true;
        }
        catch (System.Exception e)
        {
            Logger.LogException(e);
            return false;
        }
    }

    public override void ComputeScroll()
    {
        base.ComputeScroll();

        if (dragHelper.ContinueSettling(true))
        {
            ViewCompat.PostInvalidateOnAnimation(this);
        }
    }

    protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
    {
        base.OnLayout(changed, left, top, right, bottom);

        var distance = draggingBorder;
        draggableView.Layout(left, top + distance, right, bottom + distance);
    }

    protected override void OnFinishInflate()
    {
        base.OnFinishInflate();
        controllerRootLayout = FindViewById<ViewGroup>(Resource.Id.playerControllerLayout);
        draggableView = FindViewById<ViewGroup>(Resource.Id.nowPlayingTrackFrameLayout);
        dragHelper = ViewDragHelper.Create(this, 1f, new DragHelperCallback(this));
    }

    /// <summary>
    /// For example, a 300 px controller in a 1200 px layout gives -900.
    /// </summary>
    private int GetTopBound()
    {
        return controllerRootLayout.Height - Height;
    }

    private bool IsLandscape => Context is Activity activity && AndroidHelper.IsLandscape(activity);
}
