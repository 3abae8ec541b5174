/*
 * Caches FindViewById results per view id under one root view, so each id is searched only on its
 * first request.
 */
using System.Collections.Concurrent;
using Android.Views;

namespace Music.D
{
    public abstract class ViewBindingPropertyBagBase
    {
        private readonly ConcurrentDictionary<int, View> cachedPropertyBag = new ConcurrentDictionary<int, View>();

        public ViewBindingPropertyBagBase(View rootView)
        {
            RootView = rootView;
        }

        protected View RootView { get; }

        protected View GetUIElement(int id)
        {
            if (!cachedPropertyBag.TryGetValue(id, out var value))
            {
                value = RootView.FindViewById(id);
                // A null result is cached too, so a missing id is never searched for again.
                cachedPropertyBag[id] = value;
            }
            return value;
        }
    }
}
