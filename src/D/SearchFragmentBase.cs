/*
 * A base class for search result lists. A subclass supplies PerformSearch, and Reload(query)
 * stores the query and fills Items with the results in sorted order. The header shows the query as
 * its title, a reload row and, when FragmentToggleType is set, a pair of toggle buttons. Each
 * button raises FragmentToggleClicked. A version counter makes sure that only the most recent
 * search writes its results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Music.D
{
    public abstract class SearchFragmentBase<T> : ItemListFragmentBase<T>, ISearchFragment, IFragmentToggleable
        where T : System.IComparable<T>
    {
        public event EventHandler FragmentToggleClicked;

        public string Query { get; private set; }

        protected abstract Task<ICollection<T>> PerformSearch(string query);

        public override Func<ViewGroup, View> GetHeaderViewFunc => viewGroup =>
        {
            var view = LayoutInflater.From(viewGroup.Context).Inflate(2131427397, viewGroup, false);
            // The toggle pair is shown only when a subclass overrides FragmentToggleType.
            if (FragmentToggleType.HasValue)
            {
                // Initial state of the check must be set BEFORE click action
                var toggleView = view.FindViewById<ViewGroup>(2131231126);
                toggleView.Visibility = ViewStates.Visible;
                var groups = toggleView.FindViewById<ToggleButton>(2131230913);
                var artistAlbums = toggleView.FindViewById<ToggleButton>(2131230905);
                // For Songs, artistAlbums is checked and groups is not. For any other value it is
                // the other way round. Both buttons raise the same event.
                var checkArtistAlbums = FragmentToggleType.Value == ToggleType.Songs;
                // Neither button checked or right one is checked.
                groups.Checked = !checkArtistAlbums;
                artistAlbums.Checked = checkArtistAlbums;
                groups.Click += ToggleButton_Click;
                artistAlbums.Click += ToggleButton_Click;                
            }
            textViewTitle = view.FindViewById<TextView>(2131231452);
            // The reload row repeats the stored query, and does nothing when no query has been
            // set.
            view.FindViewById<ViewGroup>(2131231124).Click += async (s, e) => await Reload();
            UpdateTitle();
            return view;
        };

        protected override string NoItemsStatusText => ConnectivityHelper.Instance.IsLastKnownOffline_UI()
            ? AppResource.String.message_no_connectivity
            : AppResource.String.hint_message_search_no_results;

        protected override string LoadingText => AppResource.String.toast_searching;

        protected virtual ToggleType? FragmentToggleType => null;

        public Task Reload(string query)
        {
            Query = query;
            return Reload();
        }

        private async Task Reload()
        {
            // An empty or null query leaves the title, the loading flag and the items unchanged.
            if (string.IsNullOrEmpty(Query))
            {
                return;
            }

            UpdateTitle();
            Loading = true;
            // Each call takes a new version and clears the list before awaiting. For example,
            // search "a" gets version 1 and search "b" gets version 2. When "a" returns, 1 no
            // longer equals 2, so its results are dropped and Loading is left for search "b" to
            // reset.
            var version = ++reloadVersion;
            Items.Clear();
            var result = await PerformSearch(Query);
            if (version != reloadVersion)
            {
                return;
            }
            (Items as SortedSetObservableCollection<T>).AddRangeInOrder(result);
            Loading = false;
        }

        private void ToggleButton_Click(object sender, EventArgs e) => FragmentToggleClicked?.Invoke(this, EventArgs.Empty);

        private void UpdateTitle()
        {
            if (textViewTitle != null)
            {
                // The title shows the trimmed query, or the search label when there is no query.
                textViewTitle.Text = !string.IsNullOrEmpty(Query) ? Query.TrimUserInput() : AppResource.String.menu_search;
            }
        }

        public override IList<T> Items { get; } = new SortedSetObservableCollection<T>();

        private TextView textViewTitle;

        private int reloadVersion;

        protected enum ToggleType
        {
            Songs,
            Playlists,
        }
    }
}
