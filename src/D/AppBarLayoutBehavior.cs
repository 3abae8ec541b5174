/*
 * App bar behavior that refuses nested scrolls whose direct child is the now-playing bottom sheet,
 * so scrolling inside that sheet leaves the app bar alone; every other nested scroll goes to the
 * standard behavior.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.AppBar;

namespace Music.D;

[Activity(Name = "custom.AppBarLayoutBehavior")]
public class AppBarLayoutBehavior : AppBarLayout.Behavior
{
    public AppBarLayoutBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public override bool OnStartNestedScroll(CoordinatorLayout parent, Java.Lang.Object child, View directTargetChild, View target, int nestedScrollAxes, int type)
    {
        var directChildId = directTargetChild.Id;
        if (directChildId == Resource.Id.bottomSheetNowPlaying)
        {
            return false;
        }

        return base.OnStartNestedScroll(parent, child, directTargetChild, target, nestedScrollAxes, type);
    }
}
