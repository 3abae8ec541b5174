/*
 * Connects an action-bar search menu item to autocomplete suggestions and search submission, and
 * raises events for the hosting screen. Typed text and focus gain go through DoFireRequest, which
 * builds the suggestion providers on first use and sends them the trimmed query. A provider's
 * SuggestionsReady result is kept only if its query still matches the current one, and
 * UpdateCursor then rebuilds the list the SearchView shows. Submitting text or picking a
 * suggestion first calls EndSession to reset that state, then raises SearchSubmitted or
 * CollectionSongItemClicked. The disableFireRequest counter is raised around programmatic query,
 * expansion and focus changes so they start no suggestion request.
 */
using Android.App;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.CursorAdapter.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#nullable enable
namespace Music.D
{
    public class SearchViewManager
    {
        /// <summary>
        /// Column names of the MatrixCursor built in UpdateCursor. The first four are bound to row
        /// views by the adapter, while the unique id column is only read back by OnSuggestionClick
        /// and ViewBinder.
        /// </summary>
        private const string TitleColumnName = "TitleColumnName";
        private const string StateIconColumnName = "StateIconColumnName";
        private const string CovertUriColumnName = "CovertUriColumnName";
        private const string ArtistAlbumColumnName = "ArtistAlbumColumnName";
        private const string SongUniqueIdColumnName = "SongUniqueIdColumnName";

        public event EventHandler<string>? SearchSubmitted;
        public event EventHandler<CollectionSongItem>? CollectionSongItemClicked;
        /// <summary>
        /// Raised by the expand listener, and only when the expansion state actually changes.
        /// </summary>
        public event EventHandler<bool>? ExpandStateChanged;
        public event EventHandler? FocusLost;

        private readonly IMenuItem searchMenu;
        private readonly bool isSearchActivity;
        private readonly SearchMenuExpandListener searchMenuExpandListener;

        private readonly SearchView searchView;
        private readonly LinearLayout searchEditFrame;
        private readonly EditText? searchEditText;
        /// <summary>
        /// Trimmed query most recently sent to the providers; SuggestionsReady results for any
        /// other query are dropped. EndSession resets it to null.
        /// </summary>
        private string? currentRequestedQueryNullable = null;
        /// <summary>
        /// Nesting counter rather than a flag: while above zero, DoFireRequest ignores every event.
        /// Each increment below is paired with a decrement so that nested suppressions unwind
        /// correctly.
        /// </summary>
        private int disableFireRequest = 0;
        /// <summary>
        /// Built on first use by SetupAutoCompleteProvidersIfNeeded. Element 0 is always the
        /// history provider, which DoFireRequest casts to when the query is empty.
        /// </summary>
        private IFireRequest[]? providers = null;
        /// <summary>
        /// Latest accepted results from each provider, merged by UpdateCursor; EndSession resets
        /// all three to empty.
        /// </summary>
        private ICollection<DiscoveredSongItem> collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
        private ICollection<string> historySuggestions = Array.Empty<string>();
        private ICollection<string> searchSuggestions = Array.Empty<string>();

        public SearchViewManager(IMenuItem searchMenu, bool isSearchActivity)
        {
            this.searchMenu = searchMenu;
            this.isSearchActivity = isSearchActivity;
            // The listener is registered before IsExpanded is used below, because that property
            // reads the listener's state.
            searchMenuExpandListener = new SearchMenuExpandListener(this);
            searchMenu.SetOnActionExpandListener(searchMenuExpandListener);

            searchView = (SearchView)searchMenu.ActionView;

            // A dedicated search screen starts with the view expanded; the raised counter
            // suppresses requests that the expansion triggers synchronously.
            if (isSearchActivity)
            {
                disableFireRequest++;
                IsExpanded = true;
                disableFireRequest--;
            }

            // If the searchable info can't be obtained or applied, the exception is logged and
            // construction continues without it.
            try
            {
                SearchableInfo searchInfo =
                    App.Instance.GetService<SearchManager>(Android.Content.Context.SearchService).
                    GetSearchableInfo(App.Instance.CurrentActivity!.ComponentName);

                searchView.SetSearchableInfo(searchInfo);
            }
            catch (Exception e)
            {
                Logger.LogException_Event(e, new ValueTuple<string, string>("SetSearchableInfo", e.ToString()));
            }

            // The edit frame is made focusable so ClearFocus can move focus onto it in the search
            // screen.
            searchEditFrame = searchView.FindViewById<LinearLayout>(Resource.Id.search_edit_frame)!;
            AndroidHelper.SetStartMargin(searchEditFrame, 0);
            searchEditFrame.Focusable = true;
            searchEditFrame.FocusableInTouchMode = true;
            // With no width limit, the search view can take the full width available to it.
            searchView.MaxWidth = int.MaxValue;
            searchEditText = (EditText?)searchView.FindViewById(Resource.Id.search_src_text);

            // Gaining focus asks again for suggestions for the current text. Losing focus only
            // raises FocusLost.
            searchEditText!.FocusChange += (s, e) =>
            {
                if (e.HasFocus)
                {
                    DoFireRequest(searchView.Query);
                }
                else
                {
                    FocusLost?.Invoke(this, EventArgs.Empty);
                }
            };

            searchView.QueryTextChange += (s, e) =>
            {
                // Each event is marked handled so the SearchView skips its own default handling
                // and only these handlers act.
                e.Handled = true;
                DoFireRequest(e.NewText);
            };

            searchView.QueryTextSubmit += (s, e) =>
            {
                e.Handled = true;
                OnQueryTextSubmit(e.Query);
            };

            // Selecting and clicking a suggestion both lead to the same handler.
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

            // The cursor starts as null and is supplied later by UpdateCursor. The two arrays pair
            // columns with views by index; for example, ArtistAlbumColumnName fills
            // text_artist_album.
            var simpleCursorAdapter = new SimpleCursorAdapter(App.Instance.CurrentActivity!, Resource.Layout.item_search_suggestion, null,
                new[] { TitleColumnName, StateIconColumnName, CovertUriColumnName, ArtistAlbumColumnName },
                new[] { Resource.Id.text_title, Resource.Id.image_icon_state, Resource.Id.image_avatar, Resource.Id.text_artist_album }, 0);

            simpleCursorAdapter!.ViewBinder = ViewBinder.Instance;

            searchView.SuggestionsAdapter = simpleCursorAdapter;
        }

        /// <summary>
        /// Reads the state tracked by the listener. Setting it expands or collapses the menu item,
        /// and the listener callbacks then update that state.
        /// </summary>
        public bool IsExpanded
        {
            get => searchMenuExpandListener.IsExpanded;

            set
            {
                if (value)
                {
                    searchMenu.ExpandActionView();
                }
                else
                {
                    searchMenu.CollapseActionView();
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers can't await it. For user input, a debug command
        /// check can consume the query; otherwise the box text is synced before SearchSubmitted is
        /// raised.
        /// </summary>
        public async void SubmitSearch_Notify(string query, bool fromUserInput = false)
        {
            if (fromUserInput && await AndroidHelper.TestCommandIfDebugEnabled(query))
            {
                return;
            }

            await UpdateSearchViewTextIfNeeded(query);
            SearchSubmitted?.Invoke(this, query);
        }

        /// <summary>
        /// Acts only when the text differs. The counter stays raised across the yield, so text and
        /// focus events from SetQuery and ClearFocus are ignored, including any that arrive before
        /// execution resumes.
        /// </summary>
        public async Task UpdateSearchViewTextIfNeeded(string query)
        {
            if (searchView.Query != query)
            {
                disableFireRequest++;
                searchView.SetQuery(query, false);
                await Task.Yield();
                ClearFocus();
                disableFireRequest--;
            }
        }

        /// <summary>
        /// Drops all suggestion state and detaches the cursor. The cursor is closed before the
        /// adapter lets go of it, and focus is cleared with the counter raised so that no new
        /// request starts.
        /// </summary>
        public void EndSession()
        {
            currentRequestedQueryNullable = null;
            collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
            historySuggestions = Array.Empty<string>();
            searchSuggestions = Array.Empty<string>();
            disableFireRequest++;
            searchView.SuggestionsAdapter!.Cursor?.Close();
            searchView.SuggestionsAdapter!.ChangeCursor(null);
            ClearFocus();
            disableFireRequest--;
        }

        /// <summary>
        /// In the search screen, focus is handed to the edit frame made focusable in the
        /// constructor.
        /// </summary>
        private void ClearFocus()
        {
            searchView.ClearFocus();

            if (isSearchActivity)
            {
                searchEditFrame.RequestFocus();
            }
        }

        /// <summary>
        /// Runs once; the online provider can be missing, so the array holds two or three
        /// providers. Each handler keeps results only when their query equals the current one
        /// ignoring case, which drops replies to superseded text.
        /// </summary>
        private void SetupAutoCompleteProvidersIfNeeded()
        {
            if (providers != null)
            {
                return;
            }

            var providerCollection = new List<IFireRequest>(3);

            var historyAutoCompleteProvider = new HistoryAutoCompleteProvider();
            providerCollection.Add(historyAutoCompleteProvider);
            historyAutoCompleteProvider.SuggestionsReady += (s, pair) =>
            {
                if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                {
                    historySuggestions = pair.Item2;
                    UpdateCursor();
                }
            };

            var simpleSearchAutoCompleteProvider = new CollectionAutoCompleteProvider();
            providerCollection.Add(simpleSearchAutoCompleteProvider);
            simpleSearchAutoCompleteProvider.SuggestionsReady += (s, pair) =>
            {
                if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                {
                    collectionSongItemSuggestions = pair.Item2;
                    UpdateCursor();
                }
            };

            var onlineSearchAutoCompleteProvider = OnlineAutoCompleteProvider.CreateOnlineAutoCompleteProvider_Nullable();
            if (onlineSearchAutoCompleteProvider != null)
            {
                providerCollection.Add(onlineSearchAutoCompleteProvider);
                onlineSearchAutoCompleteProvider.SuggestionsReady += (s, pair) =>
                {
                    if (CommonUtilities.EqualsIgnoreCase(pair.Item1, currentRequestedQueryNullable))
                    {
                        searchSuggestions = pair.Item2;
                        UpdateCursor();
                    }
                };
            }

            providers = providerCollection.ToArray();
        }

        /// <summary>
        /// Does nothing while suppressed, when the text box lacks focus, or while the view is
        /// collapsed. A query that differs from the current one, ignoring case, becomes current.
        /// </summary>
        private void DoFireRequest(string? userInput)
        {
            if (disableFireRequest > 0 || !searchEditText!.HasFocus || !searchMenuExpandListener.IsExpanded)
            {
                return;
            }

            var query = CommonUtilities.TrimUserInput(userInput);
            if (!CommonUtilities.EqualsIgnoreCase(query, currentRequestedQueryNullable))
            {
                SetupAutoCompleteProvidersIfNeeded();
                currentRequestedQueryNullable = query;
                // Non-empty text goes to every provider through DelayFireRequest.
                if (!string.IsNullOrEmpty(query))
                {
                    IFireRequest.DelayFireRequest(query, providers!);
                }
                else
                {
                    // Empty text clears collection and online suggestions and asks only the
                    // history provider, with no delay.
                    collectionSongItemSuggestions = Array.Empty<DiscoveredSongItem>();
                    searchSuggestions = Array.Empty<string>();
                    ((HistoryAutoCompleteProvider)providers![0]).FireRequest(query);
                }
            }
        }

        /// <summary>
        /// Ends the session even for blank input; only non-blank trimmed text is then submitted.
        /// </summary>
        private void OnQueryTextSubmit(string? userInput)
        {
            EndSession();
            var query = CommonUtilities.TrimUserInput(userInput);
            if (!string.IsNullOrEmpty(query))
            {
                SubmitSearch_Notify(query, true);
            }
        }

        private async void OnSuggestionClick(int position)
        {
            // The row is read before EndSession, because EndSession closes the adapter cursor.
            var cursor = (ICursor)searchView.SuggestionsAdapter!.GetItem(position)!;

            // Text rows store an empty unique id, so they fall through to a plain search for the
            // row's title. Song rows search for their title only when the song lookup returns
            // null.
            var uniqueId = cursor.GetString(cursor.GetColumnIndex(SongUniqueIdColumnName));
            var value = cursor.GetString(cursor.GetColumnIndex(TitleColumnName));

            EndSession();

            if (!string.IsNullOrEmpty(uniqueId))
            {
                var item = await CollectionData.GetSongByUniqueId(uniqueId);
                if (item != null)
                {
                    CollectionSongItemClicked?.Invoke(this, item);
                    return;
                }
            }

            SubmitSearch_Notify(value, false);
        }

        /// <summary>
        /// Rebuilds the whole list whenever any provider reports. The list holds the first merged
        /// text suggestion, then up to three collection songs, then the remaining text suggestions.
        /// </summary>
        private void UpdateCursor()
        {
            static string[] AutoCompleteColumnNames()
            {
                return new[]
                {
                    "_id", TitleColumnName, StateIconColumnName, CovertUriColumnName, ArtistAlbumColumnName, SongUniqueIdColumnName
                };
            }

            var cursor = new MatrixCursor(AutoCompleteColumnNames());

            // Merge order is the first history entry, then online suggestions, then the rest of
            // history, de-duplicated ignoring case. For example, history [a, b] and online [B, c]
            // give a, B, c.
            IEnumerable<string> GetSimpleTextSuggestions()
            {
                return historySuggestions.Take(1)
                    .Union(searchSuggestions, StringComparer.CurrentCultureIgnoreCase)
                    .Union(historySuggestions.Skip(1), StringComparer.CurrentCultureIgnoreCase)
                    .Distinct(StringComparer.CurrentCultureIgnoreCase);
            }

            void AddTextRows(IEnumerable<string> values)
            {
                foreach (var textSuggestion in values)
                {
                    // _id is the row count at insertion, so ids run 0, 1, 2 in row order. Text
                    // rows pass a drawable id so ViewBinder shows the state icon, and they leave
                    // the song columns empty.
                    cursor.AddRow(new Java.Lang.Object[] { cursor.Count, textSuggestion, Resource.Drawable.design_ic_visibility, string.Empty, string.Empty, string.Empty });
                }
            }

            // The merged sequence is lazy and is enumerated twice, once here and once for the rest
            // below.
            AddTextRows(GetSimpleTextSuggestions().Take(1));

            foreach (var item in collectionSongItemSuggestions.Take(3))
            {
                // Song rows pass 0 so the state icon is hidden. They carry the unique id that
                // OnSuggestionClick uses to look the song up.
                cursor.AddRow(new Java.Lang.Object[] { cursor.Count, item.Name, 0, item.CoverArtUri!, item.ArtistAlbum!, item.UniqueId });
            }

            AddTextRows(GetSimpleTextSuggestions().Skip(1));

            // ChangeCursor closes the cursor it replaces.
            searchView.SuggestionsAdapter!.ChangeCursor(cursor);
        }

        /// <summary>
        /// Returning true from both callbacks lets the expand or collapse go ahead; the listener
        /// records the new state before returning.
        /// </summary>
        private class SearchMenuExpandListener : Java.Lang.Object, IMenuItemOnActionExpandListener
        {
            private readonly SearchViewManager searchViewManager;
            private bool isExpanded;

            public SearchMenuExpandListener(SearchViewManager searchViewManager)
            {
                this.searchViewManager = searchViewManager;
            }

            public bool IsExpanded
            {
                get => isExpanded;
                private set
                {
                    if (value != isExpanded)
                    {
                        isExpanded = value;
                        searchViewManager.ExpandStateChanged?.Invoke(this, value);
                    }
                }
            }

            public bool OnMenuItemActionExpand(IMenuItem? item)
            {
                IsExpanded = true;
                return true;
            }

            public bool OnMenuItemActionCollapse(IMenuItem? item)
            {
                IsExpanded = false;
                return true;
            }
        }

        private class ViewBinder : Java.Lang.Object, SimpleCursorAdapter.IViewBinder
        {
            public static readonly ViewBinder Instance = new();

            /// <summary>
            /// Returning false leaves binding of that column to the adapter's default. The icon
            /// view only has its visibility set and then still gets the default binding. The avatar
            /// and artist/album views return true only when they have content; otherwise they stay
            /// Gone and fall back to the default.
            /// </summary>
            public bool SetViewValue(View view, ICursor? cursor, int columnIndex)
            {
                if (view.Id == Resource.Id.image_icon_state)
                {
                    var value = cursor!.GetInt(cursor!.GetColumnIndex(StateIconColumnName));
                    view.Visibility = value == 0 ? ViewStates.Gone : ViewStates.Visible;
                }

                if (view.Id == Resource.Id.image_avatar)
                {
                    var imgView = (ImageView)view;
                    imgView.Visibility = ViewStates.Gone;

                    if (!string.IsNullOrEmpty(cursor!.GetString(cursor!.GetColumnIndex(SongUniqueIdColumnName))))
                    {
                        imgView.Visibility = ViewStates.Visible;
                        var value = cursor!.GetString(cursor!.GetColumnIndex(CovertUriColumnName));
                        ImageHelper.LoadAvartarSongSearch(imgView, value, App.Instance.CurrentActivity!);
                        return true;
                    }
                }

                if (view.Id == Resource.Id.text_artist_album)
                {
                    var txtView = (TextView)view;
                    txtView.Visibility = ViewStates.Gone;

                    var value = cursor!.GetString(cursor!.GetColumnIndex(ArtistAlbumColumnName));
                    if (!string.IsNullOrEmpty(value))
                    {
                        txtView.Visibility = ViewStates.Visible;
                        txtView!.Text = value;
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
