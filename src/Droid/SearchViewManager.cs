/*
 * Connects an action-bar SearchView to autocomplete providers and turns its events into
 * SearchSubmitted, CollectionSongItemClicked, ExpandStateChanged and FocusStateChanged. Text
 * changes are trimmed, compared with the last requested query and sent to providers that are
 * created on first use. A provider result is kept only if it answers the current query;
 * UpdateCursor then rebuilds one MatrixCursor merging collection songs, history and online
 * suggestions. Submitting or picking a suggestion calls EndSession, which clears that state and
 * the adapter's cursor. searchSubmitting silences the text-change path while text is set from
 * code.
 */
using Android.App;
using Android.Database;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Threading.Tasks;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Generic;
using SearchView = Android.Support.V7.Widget.SearchView;
using SimpleCursorAdapter = Android.Support.V4.Widget.SimpleCursorAdapter;
using SuggestionsReadyEventHandler = System.EventHandler<System.ValueTuple<string, System.Collections.Generic.ICollection<string>>>;
using SuggestionsReadyEventHandlerCI = System.EventHandler<System.ValueTuple<string, System.Collections.Generic.ICollection<Music.DiscoveredSongItem>>>;
using SearchSubmittedEventHandler = System.EventHandler<Music.Query>;
using CollectionSongItemClickedEventHandler = System.EventHandler<Music.CollectionSongItem>;
using ExpandStateChangedEventHandler = System.EventHandler<bool>;
using FocusStateChangedEventHandler = System.EventHandler<bool>;

namespace Music.Droid
{
    public class SearchViewManager
    {
        public SearchViewManager(IMenuItem searchMenu)
        {
            // The listener reports expand and collapse through ExpandStateChanged.
            searchMenu.SetOnActionExpandListener(new SearchMenuExpandListener(this));
            searchView = (SearchView)searchMenu.ActionView;

            {
                SearchManager searchManager;
                SearchableInfo searchableInfo;

                searchManager = App.Instance.GetService<SearchManager>(Android.Content.Context.SearchService);
                // Uses the searchable configuration registered for the current activity's
                // component.
                searchableInfo = searchManager.GetSearchableInfo(App.Instance.CurrentActivity.ComponentName);
                searchView.SetSearchableInfo(searchableInfo);
            }
            {
                LinearLayout linearLayout;

                linearLayout = searchView.FindViewById<LinearLayout>(Resource.Id.search_edit_frame);
                AndroidHelper.Set_left_margin(linearLayout, 0);
            }
            {
                // Lifts the SearchView's width cap so it can take the whole available width.
                searchView.MaxWidth = int.MaxValue;
            }

            searchView.FindViewById(Resource.Id.search_src_text).FocusChange += (s, e) =>
            {
                // Gaining focus re-runs the text-change path with the current text. Because
                // EndSession nulls the stored query, refocusing on unchanged text still fires a
                // fresh request.
                if (e.HasFocus)
                {
                    OnQueryTextChange(searchView.Query);
                }

                FocusStateChanged?.Invoke(this, e.HasFocus);
            };
            searchView.QueryTextChange += (s, e) =>
            {
                e.Handled = true;
                OnQueryTextChange(e.NewText);
            };
            searchView.QueryTextSubmit += (s, e) =>
            {
                e.Handled = true;
                OnQueryTextSubmit(e.Query);
            };
            // Both selecting and clicking a suggestion take the same path.
            searchView.SuggestionSelect += (s, e) =>
            {
                e.Handled = true;
                OnSuggestionClick(e.Position);
            };
            searchView.SuggestionClick += (s, e) =>
            {
                e.Handled = true;
                OnSuggestionClick(e.Position);
            };
            {
                SimpleCursorAdapter simpleCursorAdapter;

                // The adapter starts with no cursor. Its four source columns map, in order, to the
                // title, icon, cover and artist views of each row.
                simpleCursorAdapter = new SimpleCursorAdapter(
                    App.Instance.CurrentActivity,
                    Resource.Layout.song_item_search,
                    null,
                    new string[]
                    {
                    TitleColumnName,
                    StateIconColumnName,
                    CovertUriColumnName,
                    ArtistAlbumColumnName,
                    },
                    new int[]
                    {
                    Resource.Id.springItemTitle,
                    Resource.Id.springItemIcon,
                    Resource.Id.springItemCover,
                    Resource.Id.springItemArtist,
                    },
                    0);
                simpleCursorAdapter.ViewBinder = ViewBinder.Instance;
                searchView.SuggestionsAdapter = simpleCursorAdapter;
            }
        }

        public event SearchSubmittedEventHandler SearchSubmitted;
        public event CollectionSongItemClickedEventHandler CollectionSongItemClicked;
        public event ExpandStateChangedEventHandler ExpandStateChanged;
        public event FocusStateChangedEventHandler FocusStateChanged;

        /// <summary>
        /// Updates the displayed text before raising SearchSubmitted, so handlers see the view
        /// already showing the query.
        /// </summary>
        public async void SubmitSearch_Notify(Query query)
        {
            await UpdateSearchViewTextIfNeeded(query.Value);
            SearchSubmitted?.Invoke(this, query);
        }

        public async Task UpdateSearchViewTextIfNeeded(string query)
        {
            // Only rewrites the text when it differs, which avoids a needless SetQuery and a focus
            // change.
            if (searchView.Query != query)
            {
                // The flag stays set across the yield, so text-change or focus callbacks caused by
                // SetQuery or ClearFocus in the meantime are ignored by OnQueryTextChange.
                searchSubmitting = true;
                searchView.SetQuery(query, false);
                await Task.Yield();
                searchView.ClearFocus();
                searchSubmitting = false;
            }
        }

        /// <summary>
        /// Builds the providers once, on the first text change. History is always at index 0, which
        /// OnQueryTextChange relies on; the online provider is added only when its factory returns
        /// one, giving two or three providers.
        /// </summary>
        private void SetupAutoCompleteProvidersIfNeeded()
        {
            if (providers != null)
            {
                return;
            }
            {
                List<IFireRequest> list;

                list = new List<IFireRequest>(3);
                {
                    HistoryAutoCompleteProvider historyAutoCompleteProvider;

                    historyAutoCompleteProvider = new HistoryAutoCompleteProvider();
                    list.Add(historyAutoCompleteProvider);
                    historyAutoCompleteProvider.SuggestionsReady += (s, pair) =>
                    {
                        // Drops results for an older query. If "ab" is typed and then "abc", a
                        // late reply for "ab" is ignored. The comparison ignores case.
                        if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                        {
                            historySuggestions = pair.Item2;
                            UpdateCursor();
                        }
                    };
                }
                {
                    CollectionAutoCompleteProvider collectionAutoCompleteProvider;

                    collectionAutoCompleteProvider = new CollectionAutoCompleteProvider();
                    list.Add(collectionAutoCompleteProvider);
                    collectionAutoCompleteProvider.SuggestionsReady += (s, pair) =>
                    {
                        if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                        {
                            collectionSongItemSuggestions = pair.Item2;
                            UpdateCursor();
                        }
                    };
                }
                {
                    OnlineAutoCompleteProvider onlineAutoCompleteProvider;

                    onlineAutoCompleteProvider = OnlineAutoCompleteProvider.CreateOnlineAutoCompleteProvider_Nullable();
                    if (onlineAutoCompleteProvider != null)
                    {
                        list.Add(onlineAutoCompleteProvider);
                        onlineAutoCompleteProvider.SuggestionsReady += (s, pair) =>
                        {
                            if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                            {
                                searchSuggestions = pair.Item2;
                                UpdateCursor();
                            }
                        };
                    }
                }
                providers = list.ToArray();
            }
        }

        private void OnQueryTextChange(string userInput)
        {
            if (searchSubmitting)
            {
                return;
            }
            {
                string trimmedUserInput;

                trimmedUserInput = CommonUtilities.TrimUserInput(userInput, false);
                // Repeats of the current query, such as a case-only change, send no new request.
                if (!CommonUtilities.EqualsIgnoreCase(trimmedUserInput, currentRequestedQueryNullable))
                {
                    SetupAutoCompleteProvidersIfNeeded();
                    currentRequestedQueryNullable = trimmedUserInput;
                    // Non-empty text goes to every provider through the delayed request. Empty
                    // text clears song and online suggestions immediately and asks only the
                    // history provider, so an empty box can still list history.
                    if (!string.IsNullOrEmpty(trimmedUserInput))
                    {
                        AutoCompleteProvider<object>.DelayFireRequest(trimmedUserInput, providers);
                    }
                    else
                    {
                        collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
                        searchSuggestions = Array.Empty<string>();
                        HistoryAutoCompleteProvider historyAutoCompleteProvider = (HistoryAutoCompleteProvider)providers[0];
                        historyAutoCompleteProvider.FireRequest(trimmedUserInput);
                    }
                }
            }
        }

        private void OnQueryTextSubmit(string userInput)
        {
            // The session is ended before anything else, so an empty submit only clears
            // suggestions and raises no event.
            EndSession();
            {
                string trimmedUserInput;

                trimmedUserInput = CommonUtilities.TrimUserInput(userInput, false);
                if (!string.IsNullOrEmpty(trimmedUserInput))
                {
                    SubmitSearch_Notify(new Query(trimmedUserInput, true));
                }
            }
        }

        private async void OnSuggestionClick(int position)
        {
            // The unique id and title are read before EndSession, because EndSession closes and
            // detaches this cursor.
            ICursor cursor = (ICursor)searchView.SuggestionsAdapter.GetItem(position);
            {
                string songUniqueIdColumnValue;

                songUniqueIdColumnValue = cursor.GetString(cursor.GetColumnIndex(SongUniqueIdColumnName));
                string text = cursor.GetString(cursor.GetColumnIndex(TitleColumnName));
                EndSession();

                // Song rows open the collection song. Text rows carry an empty id, and songs no
                // longer in the collection fall back to a text search on the row's title.
                if (!string.IsNullOrEmpty(songUniqueIdColumnValue))
                {
                    CollectionSongItem collectionSongItem = await CollectionData.Store.Instance.GetSongByUniqueId(songUniqueIdColumnValue);
                    if (collectionSongItem != null)
                    {
                        CollectionSongItemClicked?.Invoke(this, collectionSongItem);
                        return;
                    }
                }
                {
                    SubmitSearch_Notify(new Query(text, true));
                }
            }
        }

        /// <summary>
        /// Rows are built in a fixed order: up to three collection songs, then the first history
        /// entry, then online suggestions, then the rest of history. Each row's _id is the current
        /// row count, so ids run 0, 1, 2, and so on. Song rows store icon 0, which makes the binder
        /// hide the icon.
        /// </summary>
        private void UpdateCursor()
        {
            MatrixCursor cursor = new MatrixCursor(AutoCompleteColumnNames);
            foreach (DiscoveredSongItem discoveredSongItem in collectionSongItemSuggestions.Take(3))
            {
                cursor.AddRow(new Java.Lang.Object[]
                {
                        cursor.Count,
                        discoveredSongItem.Name,
                        0,
                        discoveredSongItem.CoverArtUri,
                        discoveredSongItem.ArtistAlbum,
                        discoveredSongItem.UniqueId,
                });
            }
            {
                // Tracks text already added, so a value present in both history and online
                // suggestions appears once, at its first position. Song titles are not entered
                // here.
                OrdinalIgnoreCaseStringSet found;

                found = new OrdinalIgnoreCaseStringSet();
                AddTextRows(historySuggestions.Take(1), cursor, found, Resource.Drawable.icon_history_24);
                AddTextRows(searchSuggestions, cursor, found, Resource.Drawable.icon_search_24);
                AddTextRows(historySuggestions.Skip(1), cursor, found, Resource.Drawable.icon_history_24);
            }
            // Swapping in the new cursor lets the adapter drop the previous one.
            searchView.SuggestionsAdapter.ChangeCursor(cursor);
        }

        /// <summary>
        /// Text rows leave cover, artist and unique id empty, so the binder hides the cover and
        /// artist views and a click becomes a text search.
        /// </summary>
        private void AddTextRows(IEnumerable<string> values, MatrixCursor cursor, OrdinalIgnoreCaseStringSet found,
            int stateIconResourceId)
        {
            foreach (string value in values)
            {
                // Add returns false for a value already seen, which skips the row. For example,
                // history ["a","b"] and online ["b","c"] produce a, b and c, with b carrying the
                // search icon.
                if (found.Add(value))
                {
                    cursor.AddRow(new Java.Lang.Object[]
                            {
                                cursor.Count,
                                value,
                                stateIconResourceId,
                                string.Empty,
                                string.Empty,
                                string.Empty,
                            });
                }
            }
        }

        private void EndSession()
        {
            // A null query makes the next text change count as new even when the text is
            // identical.
            currentRequestedQueryNullable = null;
            collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
            historySuggestions = Array.Empty<string>();
            searchSuggestions = Array.Empty<string>();
            searchView.ClearFocus();
            searchView.SuggestionsAdapter.Cursor?.Close();
            searchView.SuggestionsAdapter.ChangeCursor(null);
        }

        private readonly SearchView searchView;
        private string currentRequestedQueryNullable;
        private bool searchSubmitting = false;
        /// <summary>
        /// Stays null until the first text change triggers SetupAutoCompleteProvidersIfNeeded.
        /// </summary>
        private IFireRequest[] providers = null;
        private ICollection<DiscoveredSongItem> collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
        private ICollection<string> historySuggestions = Array.Empty<string>();
        private ICollection<string> searchSuggestions = Array.Empty<string>();

        /// <summary>
        /// Column order must match the value arrays passed to AddRow. The "_id" column is required
        /// by Android's cursor adapters.
        /// </summary>
        private static readonly string[] AutoCompleteColumnNames = new string[]
        {
            "_id",
            TitleColumnName,
            StateIconColumnName,
            CovertUriColumnName,
            ArtistAlbumColumnName,
            SongUniqueIdColumnName,
        };

        private const string TitleColumnName = "TitleColumnName";
        private const string StateIconColumnName = "StateIconColumnName";
        private const string CovertUriColumnName = "CovertUriColumnName";
        private const string ArtistAlbumColumnName = "ArtistAlbumColumnName";
        private const string SongUniqueIdColumnName = "SongUniqueIdColumnName";

        private class SearchMenuExpandListener : Java.Lang.Object, IMenuItemOnActionExpandListener
        {
            public SearchMenuExpandListener(SearchViewManager searchViewManager)
            {
                this.searchViewManager = searchViewManager;
            }

            public bool OnMenuItemActionExpand(IMenuItem item)
            {
                searchViewManager.ExpandStateChanged?.Invoke(this, true);
                // Returning true lets the menu item go ahead with expanding or collapsing.
                return true;
            }

            public bool OnMenuItemActionCollapse(IMenuItem item)
            {
                searchViewManager.ExpandStateChanged?.Invoke(this, false);
                return true;
            }

            private readonly SearchViewManager searchViewManager;
        }

        /// <summary>
        /// Adjusts view visibility per row. Returning true means this binder has filled the view
        /// itself; returning false lets the adapter apply its default binding for that column.
        /// </summary>
        private class ViewBinder : Java.Lang.Object, SimpleCursorAdapter.IViewBinder
        {
            /// <summary>
            /// Holds no state, so a single instance serves every adapter.
            /// </summary>
            public static readonly ViewBinder Instance = new ViewBinder();

            public bool SetViewValue(View view, ICursor cursor, int columnIndex)
            {
                if (view.Id == Resource.Id.springItemIcon)
                {
                    int stateIconResourceId = cursor.GetInt(cursor.GetColumnIndex(StateIconColumnName));
                    ((ImageView)view).Visibility = stateIconResourceId == 0 ? ViewStates.Gone : ViewStates.Visible;
                }

                if (view.Id == Resource.Id.springItemCover)
                {
                    ImageView imageView = (ImageView)view;
                    imageView.Visibility = ViewStates.Gone;
                    // The cover is shown and loaded only for rows that carry a song unique id;
                    // otherwise it stays hidden.
                    if (!string.IsNullOrEmpty(cursor.GetString(cursor.GetColumnIndex(SongUniqueIdColumnName))))
                    {
                        imageView.Visibility = ViewStates.Visible;
                        string coverUri = cursor.GetString(cursor.GetColumnIndex(CovertUriColumnName));
                        ImageHelper.LoadAvartarSongSearch(imageView, coverUri, App.Instance.CurrentActivity);
                        return true;
                    }
                }

                if (view.Id == Resource.Id.springItemArtist)
                {
                    TextView textView = (TextView)view;
                    textView.Visibility = ViewStates.Gone;
                    string artistAlbum = cursor.GetString(cursor.GetColumnIndex(ArtistAlbumColumnName));
                    // The artist line is shown only when the row has artist and album text, which
                    // in practice means song rows.
                    if (!string.IsNullOrEmpty(artistAlbum))
                    {
                        textView.Visibility = ViewStates.Visible;
                        textView.Text = artistAlbum;
                        return true;
                    }
                }


                return false;
            }
        }
    }
}
