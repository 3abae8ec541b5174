/*
 * Coordinator behavior that registers the now-playing bottom sheet and any snackbar as
 * dependencies and lifts its child so it stays clear of both.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.Snackbar;

namespace Music.D;

[Activity(Name = "custom.FabLayoutBehavior")]
public class FabLayoutBehavior : CoordinatorLayout.Behavior
{
    private View bottomSheet;
    private View snackbar;
    
    public FabLayoutBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        return dependency.Id == Resource.Id.bottomSheetNowPlaying || (dependency is Snackbar.SnackbarLayout);
    }

    public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
    {
        if (dependency.Id == Resource.Id.bottomSheetNowPlaying)
        {
            bottomSheet = dependency;
        }
        else if (dependency is Snackbar.SnackbarLayout)
        {
            snackbar = dependency;
        }

        // Moves the child only after both views have been seen. Example: a sheet with Y 1800 and
        // height 2000 gives -200, and a snackbar of height 300 gives -300, so the child rises 100
        // px. A snackbar of height 150 gives 50, which is clamped to 0.
        if (bottomSheet != null && snackbar != null)
        {
            var bottomSheetOffset = System.Math.Min(0, bottomSheet.GetY() - bottomSheet.Height);
            var snackOffset = System.Math.Min(0, snackbar.TranslationY - snackbar.Height);
            var offset = System.Math.Min(0, snackOffset - bottomSheetOffset);

            ((View)child).TranslationY = offset;
        }

        return true;
    }
}
