/*
 * Shows a list of items in a RecyclerView inside a dialog fragment, with a status text that
 * appears only while the list is empty. Subclasses supply the items, the item action and the
 * adapter. The footer function inflates the status TextView and keeps it in a field.
 * EvaluateStatusTextVisibility then updates that view when Loading changes, on resume, and on
 * every collection change while the fragment is resumed. Items must implement
 * INotifyCollectionChanged, and GetAdapter must return a RecyclerViewAdapter<T>, because both are
 * cast without checks.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Music.Droid.BindingBase;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Music.Droid
{
    public abstract class ItemListFragmentBase<T> : AppCompatDialogFragment
    {
        /// <summary>
        /// Null until the footer function runs; EvaluateStatusTextVisibility does nothing while it
        /// is null, so Loading changes made earlier are applied once the footer is built.
        /// </summary>
        private TextView textStatus;
        private RecyclerView recyclerView;

        public abstract IList<T> Items { get; }
        protected virtual string NoItemsStatusText { get; } = AppResource.String.PageHintMessageLonely;
        protected virtual string LoadingText { get; } = AppResource.String.PageHintMessageLoading;
        public abstract ItemActionBase<T> ItemAction { get; }
        protected abstract RecyclerView.Adapter GetAdapter(RecyclerView recyclerView);
        public virtual bool EnableDragdrop { get; } = false;

        private bool loading;
        /// <summary>
        /// The setter re-evaluates the status text only on a real change, so setting the same value
        /// repeatedly costs nothing.
        /// </summary>
        protected bool Loading
        {
            get
            {
                return loading;
            }
            set
            {
                if (value != loading)
                {
                    loading = value;
                    EvaluateStatusTextVisibility(this, null);
                }
            }
        }
        /// <summary>
        /// A null default means no header; detail and list pages override it with their own
        /// inflating function.
        /// </summary>
        public virtual System.Func<ViewGroup, View> GetHeaderViewFunc { get; } = null;

        /// <summary>
        /// Each call of the returned function inflates a new status view and overwrites textStatus,
        /// so only the most recently inflated footer is kept up to date.
        /// </summary>
        public System.Func<ViewGroup, View> GetFooterViewFunc
        {
            get
            {
                return (viewGroup) =>
                {
                    textStatus = (TextView)LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.textview_statusplaceholder, viewGroup, false);

                    EvaluateStatusTextVisibility(this, null);

                    return textStatus;
                };
            }
        }

        protected virtual bool IsAddToPlaylistFragment { get; } = false;

        public override void OnResume()
        {
            base.OnResume();

            // Evaluating before subscribing makes the status text match any changes to Items made
            // while paused; the cast throws InvalidCastException if Items is not observable.
            EvaluateStatusTextVisibility(this, null);
            ((INotifyCollectionChanged)Items).CollectionChanged += EvaluateStatusTextVisibility;
        }

        public override void OnPause()
        {
            // Removing the handler here pairs with OnResume, so a paused fragment no longer reacts
            // to collection changes.
            base.OnPause();

            ((INotifyCollectionChanged)Items).CollectionChanged -= EvaluateStatusTextVisibility;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            recyclerView = (RecyclerView)inflater.Inflate(Resource.Layout.recyclerview_songlist, container, false);
            recyclerView.SetLayoutManager(new LinearLayoutManager(recyclerView.Context));
            
            // This cast throws if a subclass's GetAdapter returns any adapter other than
            // RecyclerViewAdapter<T>.
            var adapter = (RecyclerViewAdapter<T>)GetAdapter(recyclerView);
            recyclerView.SetAdapter(adapter);

            if (IsAddToPlaylistFragment)
            {
                // Removes horizontal padding and makes the bottom padding equal to the top
                // padding.
                recyclerView.SetPadding(0, recyclerView.PaddingTop, 0, recyclerView.PaddingTop);
            }

            return recyclerView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Clearing the adapter when the view is destroyed means the RecyclerView no longer
            // holds a reference to it.
            recyclerView.SetAdapter(null);
        }

        private void EvaluateStatusTextVisibility(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (textStatus != null)
            {
                // For example, with 0 items and Loading true the text is shown with LoadingText;
                // with 3 items it is hidden and its text is left unchanged.
                var showList = Items.Count > 0;
                textStatus.Visibility = showList ? ViewStates.Gone : ViewStates.Visible;

                if (!showList)
                {
                    textStatus.Text = Loading ? LoadingText : NoItemsStatusText;
                }
            }
        }
    }
}
