/*
 * Adds a collapsible search box and two toolbar actions, "now playing" and an info action, to any
 * activity that derives from it. OnCreateOptionsMenu wires up the menu items and the search
 * events. EvaluateMenu recomputes the visibility of both items whenever the play queue, the info
 * action or the search expansion changes. While search is expanded both items are hidden. A
 * submitted query opens the search activity on the tab the subclass names.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Music.D;

public abstract class SearchableActivityBase : ActivityBase
{
    private SearchViewManager searchViewManager;
    private IMenuItem nowPlayingMenu;
    private IMenuItem infoMenu;
    /// <summary>
    /// Null means the info item stays hidden; setting it through InfoMenuAction refreshes the menu
    /// visibility.
    /// </summary>
    private Action infoMenuAction;

    protected abstract Type GetSearchLandingTab();

    protected Action InfoMenuAction
    {
        get => this.infoMenuAction;
        set
        {
            this.infoMenuAction = value;
            EvaluateMenu();
        }
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        this.MenuInflater.Inflate(Resource.Menu.menu_activity, menu);

        this.nowPlayingMenu = menu.FindItem(Resource.Id.action_now_playing);
        this.nowPlayingMenu.SetOnMenuItemClickListener(new GenericListener(OnNowPlayingPeekClick));
        this.nowPlayingMenu.SetVisible(false);

        this.infoMenu = menu.FindItem(Resource.Id.action_info);
        // The lambda reads the property at click time, so replacing the action later takes effect
        // without rebinding the listener.
        this.infoMenu.SetOnMenuItemClickListener(new GenericListener(() => InfoMenuAction?.Invoke()));
        this.infoMenu.SetVisible(false);

        // Runs before the search manager exists, so at this point search counts as collapsed.
        EvaluateMenu();

        this.searchViewManager = new SearchViewManager(menu.FindItem(Resource.Id.action_search), false);

        // Search is collapsed before the search activity starts, so the toolbar state is reset
        // when the user comes back.
        this.searchViewManager.SearchSubmitted += async (s, query) =>
        {
            this.searchViewManager.IsExpanded = false;
            _ = await ActivitySearch.Start(query, GetSearchLandingTab());
        };

        this.searchViewManager.CollectionSongItemClicked += async (s, songItem) =>
        {
            this.searchViewManager.IsExpanded = false;
            await ItemActionHelper.NowPlaying_InsertAndPlay_Save(songItem);
        };

        // Expanding tints the toolbar; collapsing clears the tint and ends the search session.
        // Either way, the action items are then shown or hidden again to match.
        this.searchViewManager.ExpandStateChanged += (s, isExpanded) =>
        {
            if (isExpanded)
            {
                AndroidHelper.SetBackgroundColor(Toolbar, Resource.Color.holo_grey_2op, this);
            }
            else
            {
                Toolbar.SetBackgroundColor(Color.Transparent);
                this.searchViewManager.EndSession();
            }

            EvaluateMenu();
        };

        this.searchViewManager.FocusLost += (s, e) => this.searchViewManager.IsExpanded = false;

        return base.OnCreateOptionsMenu(menu);
    }

    protected override void OnExitRunning()
    {
        base.OnExitRunning();

        // The manager is created only once the options menu has been built, so it can still be
        // null here.
        if (this.searchViewManager != null)
        {
            this.searchViewManager.IsExpanded = false;
        }
    }

    protected override void NowPlayingData_PlayQueueChanged(object sender, bool fullScreenRequested)
    {
        base.NowPlayingData_PlayQueueChanged(sender, fullScreenRequested);

        EvaluateMenu();
    }

    /// <summary>
    /// async void, so callers do not wait, and visibility is applied only after the store instance
    /// has loaded. Does nothing until the menu has been inflated.
    /// </summary>
    private async void EvaluateMenu()
    {
        if (this.nowPlayingMenu != null)
        {
            NowPlayingData data = await NowPlayingData.Store.GetInstanceAsync();

            bool isSearching = this.searchViewManager?.IsExpanded ?? false;
            this.nowPlayingMenu.SetVisible(!isSearching && (data.PlayQueue.Count > 0));
            this.infoMenu.SetVisible(!isSearching && (this.InfoMenuAction != null));
        }
    }
}
