/*
 * Provider base for ads shown as views, available once EverLoaded is true.
 */
using Android.Views;

namespace Music.D;

public abstract class ViewGroupAdProviderBase : AdProvider
{
    public ViewGroupAdProviderBase(string instanceSender) : base(instanceSender)
    {
    }

    public override bool IsAvailable => EverLoaded;

    public abstract ViewGroup AdView { get; }
}
