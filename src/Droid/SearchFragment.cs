/*
 * Provides a search result list that reloads for a query and, when configured, lets the user
 * switch to another result fragment. SearchFragmentFactory describes the replacement: how to build
 * it, which container holds it, and whether it lists songs or playlists. SearchFragmentBase keeps
 * the latest query and clears and refills a sorted collection from PerformSearch. It shows the
 * query, or a default text, as the header title.
 */
namespace Music.Droid
{
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Widget;
    using AppResources;
    using CollectionData;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class SearchFragmentFactory
    {
        public SearchFragmentFactory(Func<Fragment> factory, int resourceId, FragmentType type)
        {
            this.FragmentFactory = factory;
            this.FragmentHolderResourceId = resourceId;
            this.Type = type;
        }

        public Func<Fragment> FragmentFactory { get; }

        public int FragmentHolderResourceId { get; }

        public FragmentType Type { get; }

        public enum FragmentType
        {
            Songs,

            Playlists,
        }
    }

    public abstract class SearchFragmentBase<T> : ItemListFragmentBase<T>, ISearchFragment 
        where T : IComparable<T>
    {
        public Query Query { get; private set; }

        public override Func<ViewGroup, View> GetHeaderViewFunc =>
            viewGroup =>
            {
                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.searchheader, viewGroup, false);
                // The toggle row appears only when a replacement is configured. The songs button
                // is checked when the replacement's type is Songs, and the artists button
                // otherwise.
                if (this.FragmentToReplace != null)
                {
                    var radioGroup = view.FindViewById<ViewGroup>(Resource.Id.radioGroup1);
                    radioGroup.Visibility = ViewStates.Visible;
                    var radioButtonArtists = radioGroup.FindViewById<ToggleButton>(Resource.Id.radio_artists);
                    var radioButtonSongs = radioGroup.FindViewById<ToggleButton>(Resource.Id.radio_songs);
                    var isSongs = this.FragmentToReplace.Type == SearchFragmentFactory.FragmentType.Songs;
                    radioButtonArtists.Checked = !isSongs;
                    radioButtonSongs.Checked = isSongs;

                    // Both buttons share one handler: a click builds the replacement, swaps it
                    // into the holder container, and reloads it with this fragment's current
                    // query.
                    EventHandler eventHandler = async (s, e) =>
                    {
                        var fragmentToReplaceWith = this.FragmentToReplace.FragmentFactory();
                        this.FragmentManager.BeginTransaction().Replace(this.FragmentToReplace.FragmentHolderResourceId, fragmentToReplaceWith).CommitAllowingStateLoss();
                        // The factory's fragment must implement ISearchFragment, or this cast
                        // throws.
                        await ((ISearchFragment)fragmentToReplaceWith).Reload(this.Query);
                    };
                    radioButtonArtists.Click += eventHandler;
                    radioButtonSongs.Click += eventHandler;
                }

                this.textViewTitle = view.FindViewById<TextView>(Resource.Id.textViewTitle);
                // Tapping the header runs the search again with the stored query.
                view.Click += async (s, e) => await this.Reload();
                this.UpdateTitle();
                return view;
            };

        public async Task Reload(Query query)
        {
            this.Query = query;
            await this.Reload();
        }

        public abstract SearchFragmentFactory FragmentToReplace { get; }

        /// <summary>
        /// Results are kept sorted through T's IComparable, and Reload adds them in order.
        /// </summary>
        public override IList<T> Items { get; } = new SortedSetObservableCollection<T>();

        protected override string NoItemsStatusText { get; } = AppResource.String.PageHintMessageSearchNoResults;

        protected override string LoadingText { get; } = AppResource.String.ToastSearching;

        private TextView textViewTitle;

        protected abstract string DefaultTextViewTitle { get; }

        private async Task Reload()
        {
            var query = this.Query;
            // An empty query returns early, leaving the previous results and title in place.
            if (string.IsNullOrEmpty(query.Value))
            {
                return;
            }

            this.UpdateTitle();
            this.Loading = true;
            // Old results are cleared before the search is awaited, so the list is empty while
            // Loading is true.
            this.Items.Clear();
            var result = await this.PerformSearch(this.Query);
            ((SortedSetObservableCollection<T>)this.Items).AddRangeInOrder(result);

            this.Loading = false;
        }

        private void UpdateTitle()
        {
            if (this.textViewTitle != null)
            {
                // The title shows the trimmed query, or DefaultTextViewTitle when the query is
                // empty; nothing happens before the header is inflated.
                this.textViewTitle.Text = !string.IsNullOrEmpty(this.Query.Value) ? CommonUtilities.TrimUserInput(this.Query.Value) : this.DefaultTextViewTitle;
            }
        }

        protected abstract Task<ICollection<T>> PerformSearch(Query query);
    }
}
