/*
 * A coordinator behavior that shifts its child upward so it clears a snackbar shown above the
 * bottom sheet. It remembers the latest bottom sheet and snackbar views it has been told about. It
 * computes a translation only once both have been seen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;

namespace Music.Droid
{
    [Activity(Name = "a." + nameof(FloatingButtonLayoutBehavior))]
    public class FloatingButtonLayoutBehavior : CoordinatorLayout.Behavior
    {
        View bottomSheet;
        View snackbar;

        public FloatingButtonLayoutBehavior() { }
        public FloatingButtonLayoutBehavior(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
          => dependency.Id == Resource.Id.bottom_sheet || dependency is Android.Support.Design.Widget.Snackbar.SnackbarLayout;

        /// <summary>
        /// Each change records the dependency that moved. A snackbar seen once stays referenced,
        /// and its translation keeps driving the result.
        /// </summary>
        public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            if (dependency.Id == Resource.Id.bottom_sheet)
                bottomSheet = dependency;
            else if (dependency is Android.Support.Design.Widget.Snackbar.SnackbarLayout)
                snackbar = dependency;

            if (!(bottomSheet is null) && !(snackbar is null))
            {
                // panelY is non-zero only when the sheet's top is above its own height; otherwise
                // it is 0.
                var panelY = Math.Min(0, bottomSheet.GetY() - bottomSheet.Height);
                var snackbarY = Math.Min(0, snackbar.TranslationY - snackbar.Height);

                // For example, a snackbar of height 150 with TranslationY 0 and panelY 0 gives
                // min(0, -150 - 0) = -150, lifting the child 150 px. When the snackbar slides out,
                // TranslationY reaches 150 and the offset returns to 0.
                var paddingBottom = Math.Min(0, snackbarY - panelY);

                ((View)child).TranslationY = paddingBottom;
            }

            // Returning true tells the coordinator the child's position changed.
            return true;
        }
    }
}
