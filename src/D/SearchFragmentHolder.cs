/*
 * Hosts one of several search fragments in a single container and swaps to the next one when the
 * shown fragment raises its toggle event. Subclasses supply the ordered FragmentItem list plus the
 * container and layout ids, and currentIndex picks the entry that is shown. OnCreateView either
 * creates the current fragment or adopts the one the FragmentManager still holds. OnDestroyView
 * detaches every entry and removes the hosted fragment. Query and Reload act only on the attached
 * fragment, and the toggle handler carries the old query over to the new fragment.
 */
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;

namespace Music.D
{
    public abstract class SearchFragmentHolder :
        AndroidX.Fragment.App.Fragment,
        ISearchFragment
    {
        #region Holder fragment

        protected abstract FragmentItem[] Fragments { get; }

        protected abstract int FragmentHolderResourceId { get; }

        protected abstract int FragmentHolderLayoutId { get; }

        /// <summary>
        /// Index into Fragments of the shown entry; it starts at 0, so the first entry is shown
        /// first.
        /// </summary>
        int currentIndex;
        #endregion

        #region Fragment, properties

        public string Query => AttachedFragmentOrNull?.Query ?? string.Empty;

        /// <summary>
        /// Returns null while the current entry is marked detached, so Query then yields the empty
        /// string and Reload does nothing.
        /// </summary>
        private ISearchFragment AttachedFragmentOrNull
        {
            get
            {
                var item = Fragments[currentIndex];
                return !item.IsFragmentAttached ? null : (ISearchFragment)item.Fragment;
            }
        }

        #endregion

        #region Fragment life cycle

        public async Task Reload(string query)
        {
            // Yields so that the caller resumes before the reload starts; the task returned by the
            // inner Reload is not awaited here.
            await Task.Yield();
            AttachedFragmentOrNull?.Reload(query);
        }

        public override View OnCreateView(
            LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(FragmentHolderLayoutId, container, false);

            FragmentItem item;
            // A fragment already in the container was kept by the FragmentManager from an earlier
            // view, so it is adopted rather than replaced.
            var fragment = FragmentManager.FindFragmentById(FragmentHolderResourceId);
            if (fragment == null)
            {
                item = Fragments[currentIndex];
                var created = item.GetOrCreateIfNeeded();
                FragmentManager
                    .BeginTransaction()
                    .Replace(FragmentHolderResourceId, created)
                    .CommitAllowingStateLoss();
            }
            else
            {
                var type = fragment.GetType();
                // Matches the kept fragment by its exact type, so that currentIndex and the
                // entry's Fragment point at what is shown; a type that is not in the list gives
                // -1, and indexing with -1 throws.
                currentIndex = Array.FindIndex(Fragments, k => k.Type == type);
                item = Fragments[currentIndex];
                item.Fragment = fragment;
            }

            // Marks the entry attached and subscribes to its toggle event, which
            // AttachedFragmentOrNull and the toggle handler depend on.
            AttachOrDetachFragment(item, true);
            return view;
        }

        public override void OnDestroyView()
        {
            // Detaches every entry, not only the shown one, so no toggle subscription remains and
            // Query returns empty until the view is created again.
            foreach (var item in Fragments)
            {
                AttachOrDetachFragment(item, false);
            }
            var fragment = FragmentManager.FindFragmentById(FragmentHolderResourceId);
            if (fragment != null)
            {
                FragmentManager
                    .BeginTransaction()
                    .Remove(fragment)
                    .CommitAllowingStateLoss();
            }
            base.OnDestroyView();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Moves to the next entry and wraps around: with two entries, 0 goes to 1 and 1 goes back
        /// to 0. The old entry is detached before the new one is attached, so only the shown
        /// fragment can fire the toggle. The old query is passed on only when it differs from the
        /// new fragment's query, ignoring case, so an unchanged query starts no new search.
        /// </summary>
        private async void SearchFragment_FragmentToggleClicked(object sender, EventArgs args)
        {
            var currentItem = Fragments[currentIndex];
            var currentFragment = (ISearchFragment)currentItem.Fragment;
            AttachOrDetachFragment(currentItem, false);

            currentIndex = (currentIndex + 1) % Fragments.Length;
            var newItem = Fragments[currentIndex];
            // Reuses the instance cached in the entry, so switching back shows the same fragment
            // object as before.
            var fragment = (ISearchFragment)newItem.GetOrCreateIfNeeded();
            AttachOrDetachFragment(newItem, true);
            FragmentManager
                .BeginTransaction()
                .Replace(FragmentHolderResourceId, (Fragment)fragment)
                .CommitAllowingStateLoss();

            var query = currentFragment.Query;
            if (!string.Equals(query, fragment.Query, StringComparison.CurrentCultureIgnoreCase))
            {
                await fragment.Reload(query);
            }
        }

        /// <summary>
        /// Sets the attached flag and, when the fragment implements IFragmentToggleable, adds or
        /// removes the toggle handler; an entry without a fragment only has its flag changed.
        /// </summary>
        FragmentItem AttachOrDetachFragment(FragmentItem item, bool toAttach)
        {
            item.IsFragmentAttached = toAttach;
            if (item.Fragment is IFragmentToggleable fragment)
            {
                if (toAttach)
                {
                    fragment.FragmentToggleClicked += SearchFragment_FragmentToggleClicked;
                }
                else
                {
                    fragment.FragmentToggleClicked -= SearchFragment_FragmentToggleClicked;
                }
            }
            return item;
        }

        #endregion
    }

    /// <summary>
    /// YouTube search holder that toggles between song and playlist results, with songs shown
    /// first.
    /// </summary>
    public class SearchYouTubeFragmentHolder : SearchFragmentHolder
    {
        #region Init

        public static SearchYouTubeFragmentHolder NewInstance() => new SearchYouTubeFragmentHolder();

        #endregion

        #region Property
        protected override FragmentItem[] Fragments { get; } = new[]
        {
            new FragmentItem(typeof(SearchYouTubeSongFragment)),
            new FragmentItem(typeof(SearchYouTubePlaylistFragment))
        };

        protected override int FragmentHolderResourceId => Resource.Id.fragmentHolderYouTube;

        protected override int FragmentHolderLayoutId => Resource.Layout.fragment_search_fragment_holder_youtube;

        #endregion
    }

    /// <summary>
    /// Online music search holder with the same toggle, with songs first and playlists second.
    /// </summary>
    public class SearchOnlineMusicFragmentHolder : SearchFragmentHolder
    {
        #region Init

        public static SearchOnlineMusicFragmentHolder NewInstance() => new SearchOnlineMusicFragmentHolder();

        #endregion

        #region Property
        protected override FragmentItem[] Fragments { get; } = new[]
        {
            new FragmentItem(typeof(SearchOnlineMusicSongFragment)),
            new FragmentItem(typeof(SearchOnlineMusicPlaylistFragment))
        };

        protected override int FragmentHolderResourceId => Resource.Id.fragmentHolderOnlineMusic;

        protected override int FragmentHolderLayoutId => Resource.Layout.fragment_search_fragment_holder_online_music;

        #endregion
    }

    /// <summary>
    /// Pairs a fragment type with its lazily created instance and with the holder's attached flag
    /// for that entry.
    /// </summary>
    public class FragmentItem
    {
        #region Init

        public FragmentItem(Type type)
        {
            Type = type;
        }

        #endregion

        #region Properties

        public Type Type { get; }

        public bool IsFragmentAttached { get; set; }

        public Fragment Fragment { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// On the first call this creates the fragment with its parameterless constructor and
        /// caches it in Fragment; later calls return the cached instance.
        /// </summary>
        public Fragment GetOrCreateIfNeeded() => Fragment ?? (Fragment = (Fragment)Activator.CreateInstance(Type));

        #endregion
    }
}
