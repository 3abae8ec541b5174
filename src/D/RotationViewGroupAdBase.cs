/*
 * Rotation base for view ads that owns one FrameLayout. After each rotation decision, it makes
 * that frame hold only the selected provider's AdView, replacing the old child when the selection
 * changes.
 */
using Android.Content;
using Android.Widget;

namespace Music.D;

public abstract class RotationViewGroupAdBase : RotationAdBase
{
    public RotationViewGroupAdBase(Context context)
    {
        View = new FrameLayout(context);
        Context = context;
    }

    public FrameLayout View { get; }

    protected Context Context { get; }

    protected override void EvaluateRotation(ProviderFactory completedProvider)
    {
        base.EvaluateRotation(completedProvider);
        var viewGroupAdProviderBase = (ViewGroupAdProviderBase)SelectedProvider;
        
        if (View.ChildCount == 0)
        {
            View.AddView(viewGroupAdProviderBase.AdView);
        }
        else if (View.GetChildAt(0) != viewGroupAdProviderBase.AdView)
        {
            View.RemoveAllViews();
            View.AddView(viewGroupAdProviderBase.AdView);
        }
    }
}
