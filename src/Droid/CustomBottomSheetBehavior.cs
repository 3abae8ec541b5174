/*
 * A bottom-sheet behavior that adds a lock flag, gates dragging on the nested drag layout, and
 * raises its peek height while a snackbar is showing. It also re-exposes the sheet's slide and
 * state callbacks as C# events. From installs the callback and looks up the drag layout. Instances
 * must come through From before touch handling, because AllowDragging reads that layout when the
 * sheet is not collapsed. Nested scrolling is refused, so the sheet moves only on direct drags.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Vellavan.Extensions.HandlingException;

namespace Music.Droid
{
    /// <summary>
    /// Gives the generated Java class the fixed name a.CustomBottomSheetBehavior.
    /// </summary>
    [Activity(Name = "a." + nameof(CustomBottomSheetBehavior))]
    public class CustomBottomSheetBehavior : BottomSheetBehavior
    {
        readonly int defaultPeekHeight;
        NowPlayingPaneDragLayout nowPlayingPaneDragLayout;

        /// <summary>
        /// Captures the peek height configured from the XML attributes as the baseline that
        /// snackbar offsets are added to.
        /// </summary>
        public CustomBottomSheetBehavior(Context context, IAttributeSet attrs) : base(context, attrs) => defaultPeekHeight = PeekHeight;

        public event EventHandler<int> StateChanged;
        public event EventHandler<float> SlideChanged;
        public event EventHandler TouchedWhileLockActivated;

        public bool LockActivated { get; set; }
        /// <summary>
        /// Dragging is allowed when the sheet is collapsed, or when the drag layout reports it is
        /// not opened.
        /// </summary>
        public bool AllowDragging => State == StateCollapsed || nowPlayingPaneDragLayout.IsOpened is false;
        public float SlideOffset { get; private set; }

        public static new CustomBottomSheetBehavior From(ViewGroup view)
        {
            // The cast throws if the view's layout params carry a behavior of a different type.
            var behavior = (CustomBottomSheetBehavior)BottomSheetBehavior.From(view);
            behavior.SetBottomSheetCallback(new NowPlayingBottomSheetCallback(behavior));
            behavior.nowPlayingPaneDragLayout = view.FindViewById<NowPlayingPaneDragLayout>(Resource.Id.playback_pane_drag_layout);
            return behavior;
        }

        public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency) => dependency is Android.Support.Design.Widget.Snackbar.SnackbarLayout;

        public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            // snackbarY is the negative visible height of the snackbar. For example, with height
            // 144 and TranslationY 0, snackbarY is -144 and the peek grows by 144. Once
            // TranslationY reaches 144 or more, snackbarY is 0 and the default peek returns.
            var snackbarY = Math.Min(0, dependency.TranslationY - dependency.Height);
            PeekHeight = (int)(defaultPeekHeight - snackbarY);

            return true;
        }

        public override bool OnInterceptTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
        {
            // Returning false leaves the touch to the sheet's children, both while locked and
            // while the drag layout is open.
            if (LockActivated) return false;
            if (!AllowDragging) return false;

            return base.OnInterceptTouchEvent(parent, child, ev);
        }

        public override bool OnTouchEvent(CoordinatorLayout parent, Java.Lang.Object child, MotionEvent ev)
        {
            // While locked, touches are reported through TouchedWhileLockActivated and not
            // consumed, so the sheet does not move.
            if (LockActivated)
            {
                TouchedWhileLockActivated?.Invoke(this, EventArgs.Empty);
                return false;
            }

            // Any exception from the base handling, such as an out-of-range pointer index, is
            // logged, and the touch is reported as unhandled.
            try { return base.OnTouchEvent(parent, child, ev); }
            catch (Exception e) { Logger.LogException(e); return false; } // https://stackoverflow.com/questions/29155371/acra-exception-pointerindex-out-of-range-at-android-view-motionevent-getx-in-and
        }

        /// <summary>
        /// Refusing every nested scroll keeps scrolling children from dragging the sheet.
        /// </summary>
        public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, [Android.Runtime.GeneratedEnum] int axes, [Android.Runtime.GeneratedEnum] int type) => false;

        class NowPlayingBottomSheetCallback : BottomSheetCallback
        {
            readonly CustomBottomSheetBehavior behavior;

            public NowPlayingBottomSheetCallback(CustomBottomSheetBehavior behavior) => this.behavior = behavior;

            public override void OnSlide(View bottomSheet, float slideOffset)
            {
                // The offset is stored before the event is raised, so handlers reading SlideOffset
                // see the current value.
                behavior.SlideOffset = slideOffset;
                behavior.SlideChanged?.Invoke(bottomSheet, slideOffset);
            }


            public override void OnStateChanged(View bottomSheet, int newState) => behavior.StateChanged?.Invoke(bottomSheet, newState);
        }
    }
}
