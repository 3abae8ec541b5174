/*
 * Bottom sheet behavior for the now-playing sheet that raises its own slide and state events,
 * raises its peek height above a snackbar and never takes nested scrolls. It takes touches only
 * when not locked, not in landscape, and either the sheet is collapsed or the inner drag layout is
 * closed. Obtain it through From, which adds the callback and finds the NowPlayingDragLayout that
 * AllowDragging reads.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;

namespace Music.D;

[Activity(Name = "custom.NowPlayingSheetBehavior")]
public class NowPlayingSheetBehavior : BottomSheetBehavior
{
    private readonly Context context;
    private readonly int defaultPeekHeight;
    private NowPlayingDragLayout nowPlayingPaneDragLayout;

    public NowPlayingSheetBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        this.context = context;
        // The peek height read at construction is the base that OnDependentViewChanged adds the
        // snackbar offset to.
        defaultPeekHeight = PeekHeight;
    }

    public event EventHandler<int> StateChanged;
    public event EventHandler<float> SlideChanged;
    public event EventHandler TouchedWhileLockActivated;

    public bool LockActivated { get; set; }

    /// <summary>
    /// Also read by NowPlayingDragLayout to decide whether its parent may intercept. Unless the
    /// sheet is collapsed, it needs the drag layout that From sets.
    /// </summary>
    public bool AllowDragging => State == BottomSheetBehavior.StateCollapsed || nowPlayingPaneDragLayout.IsOpened == false;

    public float SlideOffset { get; private set; }

    /// <summary>
    /// The cast requires the view's attached behavior to be this type. Each call adds another
    /// callback.
    /// </summary>
    new public static NowPlayingSheetBehavior From(ViewGroup view)
    {
        var nowPlayingSheetBehavior = (NowPlayingSheetBehavior)BottomSheetBehavior.From(view);
        nowPlayingSheetBehavior.AddBottomSheetCallback(new NowPlayingBottomSheetCallback(nowPlayingSheetBehavior));
        nowPlayingSheetBehavior.nowPlayingPaneDragLayout = view.FindViewById<NowPlayingDragLayout>(Resource.Id.nowPlayingDragLayout);

        return nowPlayingSheetBehavior;
    }

    public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        return dependency is Snackbar.SnackbarLayout;
    }

    public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        // With default peek 200 and a 150 px snackbar at TranslationY 0, the offset is -150 and
        // the peek becomes 350. Once the snackbar has slid fully down, the offset is 0 and the
        // peek returns to 200.
        var bottomViewOffset = System.Math.Min(0, dependency.TranslationY - dependency.Height);
        PeekHeight = (int)(defaultPeekHeight - bottomViewOffset);
        return true;
    }

    public override bool OnInterceptTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
    {
        if (LockActivated || IsLandscape)
        {
            return false;
        }

        if (!AllowDragging)
        {
            return false;
        }

        return base.OnInterceptTouchEvent(parent, child, ev);
    }

    public override bool OnTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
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
            // Exceptions from the base handling are logged and the touch is reported unhandled.
            return base.OnTouchEvent(parent, child, ev);
        }
        catch (System.Exception e)
        {
            Logger.LogException(e);
            return false;
        }
    }

    public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int axes, int type)
    {
        // Never joins nested scrolling, so content scrolling inside the sheet does not move it.
        return false;
    }

    private class NowPlayingBottomSheetCallback : BottomSheetCallback
    {
        private readonly NowPlayingSheetBehavior behavior;

        public NowPlayingBottomSheetCallback(NowPlayingSheetBehavior behavior)
        {
            this.behavior = behavior;
        }

        public override void OnSlide(View bottomSheet, float slideOffset)
        {
            // SlideOffset is stored before the event so handlers that read it see the new value.
            // The sheet view, not the behavior, is passed as sender.
            behavior.SlideOffset = slideOffset;
            behavior.SlideChanged?.Invoke(bottomSheet, slideOffset);
        }

        public override void OnStateChanged(View bottomSheet, int newState)
        {
            behavior.StateChanged?.Invoke(bottomSheet, newState);
        }
    }

    private bool IsLandscape => context is Activity activity && AndroidHelper.IsLandscape(activity);
}
