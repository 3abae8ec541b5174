/*
 * A base dialog fragment that shows items in a RecyclerView, either as a linear list or as a
 * three-column grid. A footer status line shows a loading or no-results message while the list is
 * empty. Subclasses supply the items, the item action and the adapter. OnResume subscribes to the
 * items' collection changes and OnPause unsubscribes. The footer is refreshed on resume, on each
 * change, and whenever Loading changes. In grid mode, items whose view type is int.MinValue or
 * int.MaxValue take the full row width and get no spacing.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using System.Diagnostics.CodeAnalysis;

namespace Music.D
{
    public abstract class ItemListFragmentBase<T> : AppCompatDialogFragment
    {
        /// <summary>
        /// The number of grid columns, which is also the span a full-width row takes.
        /// </summary>
        private const int GridSpanCount = 3;

        private RecyclerView recyclerView;
        private TextView textViewStatus;
        private bool loading = false;

        /// <summary>
        /// Must also implement INotifyCollectionChanged, because OnResume and OnPause cast to it
        /// and the cast throws otherwise.
        /// </summary>
        public abstract IList<T> Items { get; }

        public abstract ItemActionBase<T> ItemAction { get; }

        public virtual bool EnableDragdrop => false;

        public virtual Func<ViewGroup, Android.Views.View> GetHeaderViewFunc => null;

        /// <summary>
        /// Creates the status footer and keeps it in textViewStatus so later evaluations can update
        /// it. Its visibility is set right away.
        /// </summary>
        public Func<ViewGroup, Android.Views.View> GetFooterViewFunc => (viewGroup) =>
        {
            textViewStatus = (TextView)LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.StatusListItem, viewGroup, false);
            this.EvaluateStatusTextVisibility(this, null);
            return textViewStatus;
        };

        protected virtual bool EnableGridLayout => false;

        protected virtual string NoItemsStatusText => AppResource.String.hint_message_search_no_results;

        protected virtual string LoadingText => AppResource.String.hint_message_loading;

        protected bool Loading
        {
            get
            {
                return loading;
            }

            set
            {
                // Only a real change refreshes the status text.
                if (value != loading)
                {
                    loading = value;
                    this.EvaluateStatusTextVisibility(this, null);
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Refreshes first so the footer reflects changes made while paused, then listens for
            // further changes.
            this.EvaluateStatusTextVisibility(this, null);
            ((INotifyCollectionChanged)Items).CollectionChanged += this.EvaluateStatusTextVisibility;
        }

        public override void OnPause()
        {
            base.OnPause();
            ((INotifyCollectionChanged)Items).CollectionChanged -= this.EvaluateStatusTextVisibility;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            recyclerView = (RecyclerView)inflater.Inflate(Resource.Layout.ActivityList, container, false);
            // The adapter must be a RecyclerViewAdapter<T>, or this cast throws. SpanSizeLookup
            // needs that type to read view types.
            var adapter = (RecyclerViewAdapter<T>)this.GetAdapter(recyclerView);
            recyclerView.SetAdapter(adapter);
            RecyclerView.LayoutManager layoutManager;
            if (this.EnableGridLayout)
            {
                recyclerView.AddItemDecoration(new GridItemDecoration());
                var gridLayoutManager = new GridLayoutManager(recyclerView.Context, GridSpanCount);
                gridLayoutManager.SetSpanSizeLookup(new SpanSizeLookup(adapter));
                layoutManager = gridLayoutManager;
            }
            else
            {
                layoutManager = new LinearLayoutManager(recyclerView.Context);
            }

            recyclerView.SetLayoutManager(layoutManager);
            return recyclerView;
        }

        public override void OnDestroyView()
        {
            // Detaches the adapter before the view is destroyed.
            recyclerView.SetAdapter(null);
            base.OnDestroyView();
        }

        protected abstract RecyclerView.Adapter GetAdapter(RecyclerView recyclerView);

        /// <summary>
        /// Does nothing until the footer view exists. With items, the footer is hidden. With none,
        /// it shows LoadingText while Loading is true and NoItemsStatusText otherwise.
        /// </summary>
        private void EvaluateStatusTextVisibility(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (textViewStatus != null)
            {
                bool hasItems = this.Items.Count > 0;
                textViewStatus.Visibility = hasItems ? ViewStates.Gone : ViewStates.Visible;
                if (!hasItems)
                {
                    textViewStatus.Text = this.Loading ? this.LoadingText : this.NoItemsStatusText;
                }
            }
        }

        private class SpanSizeLookup : GridLayoutManager.SpanSizeLookup
        {
            private readonly RecyclerViewAdapter<T> adapter;

            public SpanSizeLookup(RecyclerViewAdapter<T> adapter)
            {
                this.adapter = adapter;
            }

            public override int GetSpanSize(int position)
            {
                // Full-width types span all three columns; every other item takes one.
                int type = this.adapter.GetItemViewType(position);
                return type == int.MinValue || type == int.MaxValue ? GridSpanCount : 1;
            }
        }

        private class GridItemDecoration : RecyclerView.ItemDecoration
        {
            public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
            {
                int position = parent.GetChildAdapterPosition(view);
                int type = parent.GetAdapter().GetItemViewType(position);
                if (type == int.MinValue || type == int.MaxValue)
                {
                    return;
                }

                int spacing = parent.Resources.GetDimensionPixelSize(Resource.Dimension.spacing_standard);
                // Shifts the position down by one so grid columns count from zero after the first
                // adapter row. For example, adapter position 4 becomes 3, which is column 0.
                position--;

                int column = position % GridSpanCount;
                // Outer edges get the full spacing and each inner gap adds up to one spacing. With
                // spacing 12, column 0 gets 12 and 4, column 1 gets 8 and 8, and column 2 gets 4
                // and 12.
                outRect.Left = spacing - (column * spacing / GridSpanCount);
                outRect.Right = (column + 1) * spacing / GridSpanCount;

                // In right-to-left layouts, left and right are swapped so the outer edges still
                // get the full spacing.
                if (PlatformUtilities.IsRtl())
                {
                    int tmp = outRect.Left;
                    outRect.Left = outRect.Right;
                    outRect.Right = tmp;
                }

                // Only the first grid row gets top spacing, while every row gets bottom spacing,
                // so the gap between rows is one spacing.
                if (position < GridSpanCount)
                {
                    outRect.Top = spacing;
                }

                outRect.Bottom = spacing;
            }
        }
    }
}
