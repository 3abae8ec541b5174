/*
 * Gives the rest of the app typed access to its Android resources: localized UI text, menu,
 * layout, view and drawable ids, and one fixed cover-art id. Text lives in String as static
 * properties with English defaults. The first touch of String runs a static constructor that uses
 * reflection to match each property name to a designer string constant. It then replaces the
 * default with the localized value from the app context's Resources. The other nested classes read
 * designer constants directly, so they need neither initialization nor a running context.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content.Res;

namespace Music;

/// <summary>
/// Nothing in AppResource itself holds state; only its nested String class does, and every other
/// member reads straight from designer constants.
/// </summary>
public static class AppResource
{
    /// <summary>
    /// Each property name must equal a field name in the designer's String constants for the
    /// localized lookup to find it; the match is by exact, case-sensitive name, so renaming only a
    /// property or only a resource leaves the English default in place.
    /// </summary>
    public static class String
    {
        /// <summary>
        /// Defaults to an empty string, so if the constructor finds no app_name resource this is
        /// the only property left with no readable fallback text.
        /// </summary>
        public static string app_name { get; set; } = string.Empty;
        /// <summary>
        /// Initializers like this one run before the static constructor body, so each default is
        /// written first and then overwritten when a resource of the same name exists; callers see
        /// the defaults only when that lookup fails.
        /// </summary>
        public static string refresh { get; set; } = "Refresh";
        public static string sleep_timer { get; set; } = "Sleep timer";
        public static string inapp_subscription_toast { get; set; } = "Want ad-free music listening?";
        /// <summary>
        /// Contains one {0} placeholder, so callers format it with one argument; the embedded \n\n
        /// sequences become a blank line in the shown text.
        /// </summary>
        public static string inapp_subscription_message { get; set; } = "Get Music Premium to listen ad-free! Enjoy unlimited music without ad interruptions.\n\nChoose your plan and get a free trial now. Cancel anytime in Google Play. You won't be charged if you cancel before {0}.";
        /// <summary>
        /// The {0} takes the minute count: string.Format(rewarded_video_ad_message, 15) with the
        /// default gives "...get 15 minutes of uninterrupted listening?".
        /// </summary>
        public static string rewarded_video_ad_message { get; set; } = "Would you like to watch a short video to get {0} minutes of uninterrupted listening?";
        public static string inapp_subscription_watch_video { get; set; } = "Watch video";
        public static string inapp_subscription_turn_off_ads { get; set; } = "Turn off ads";
        public static string privacy_policy { get; set; } = "Privacy";
        public static string lyrics { get; set; } = "Lyrics";
        public static string open_youtube_app { get; set; } = "Open YouTube app?";
        public static string hot_music_dropdown_top_lists { get; set; } = "Top Lists";
        public static string notification_title_playback { get; set; } = "Playback";
        /// <summary>
        /// Wraps its argument in typographic double quotes: string.Format(symbol_double_quote,
        /// "Hello") yields “Hello” with the default.
        /// </summary>
        public static string symbol_double_quote { get; set; } = "“{0}”";
        public static string message_tell_friends { get; set; } = "Check out this app: {0}";
        public static string title_hot_music { get; set; } = "Hot music";
        public static string title_my_music { get; set; } = "My music";
        public static string title_top_podcasts { get; set; } = "Top podcasts";
        public static string title_my_podcasts { get; set; } = "My podcasts";
        public static string title_songs { get; set; } = "Songs";
        public static string title_artists { get; set; } = "Artists";
        public static string title_albums { get; set; } = "Albums";
        public static string title_playlists { get; set; } = "Playlists";
        public static string title_settings { get; set; } = "Settings";
        public static string title_top_charts { get; set; } = "Top charts";
        public static string title_my_library { get; set; } = "My library";
        public static string button_shuffle_play { get; set; } = "Shuffle play";
        public static string title_artist { get; set; } = "Artist";
        public static string title_album { get; set; } = "Album";
        public static string title_unknown_artist { get; set; } = "Unknown artist";
        public static string title_unknown_album { get; set; } = "Unknown album";
        public static string title_follow { get; set; } = "Follow";
        public static string title_following { get; set; } = "Following";
        public static string title_favorites { get; set; } = "Favorites";
        public static string title_recently_played { get; set; } = "Recently played";
        public static string title_recently_added { get; set; } = "Recently added";
        public static string title_recently_updated { get; set; } = "Recently updated";
        public static string title_my_playlist { get; set; } = "My playlist";
        public static string title_online_music { get; set; } = "Online music";
        public static string title_offline_music { get; set; } = "Offline music";
        public static string title_downloadable { get; set; } = "Downloadable";
        public static string title_podcasts { get; set; } = "Podcasts";
        public static string title_billboard_charts { get; set; } = "Billboard charts";
        public static string title_itunes_charts { get; set; } = "iTunes charts";
        public static string title_downloadable_music { get; set; } = "Downloadable music";
        public static string title_all { get; set; } = "All";
        public static string title_available_offline { get; set; } = "Available offline";
        public static string title_onedrive { get; set; } = "OneDrive";
        public static string title_google_drive { get; set; } = "Google Drive";
        public static string title_dropbox { get; set; } = "Dropbox";
        public static string title_soundcloud { get; set; } = "SoundCloud";
        public static string title_jamendo { get; set; } = "Jamendo";
        public static string title_youtube { get; set; } = "YouTube";
        public static string title_on_device { get; set; } = "On device";
        public static string message_storage_permission { get; set; } = "Want to play music files on your device?\n\nEnable Storage permission.";
        public static string message_display_over_other_apps_permission { get; set; } = "Want to keep music playing while using apps?\n\nAllow display over other apps.";
        public static string button_enable { get; set; } = "Enable";
        public static string button_show_music_device { get; set; } = "Show music on your device";
        public static string button_sign_in_onedrive { get; set; } = "Sign in with Microsoft";
        public static string button_sign_in_google_drive { get; set; } = "Sign in with Google";
        public static string button_sign_in_dropbox { get; set; } = "Sign in with Dropbox";
        public static string button_sign_out { get; set; } = "Sign out";
        public static string message_sign_out { get; set; } = "Do you want to sign out?";
        public static string menu_search { get; set; } = "Search";
        public static string menu_download { get; set; } = "Download";
        public static string menu_go_to_artist { get; set; } = "Go to artist";
        public static string menu_go_to_album { get; set; } = "Go to album";
        public static string menu_go_to_podcasts { get; set; } = "Go to podcast";
        public static string menu_rename { get; set; } = "Rename";
        public static string menu_share { get; set; } = "Share";
        public static string menu_info { get; set; } = "Info";
        public static string menu_delete { get; set; } = "Delete";
        public static string menu_remove { get; set; } = "Remove";
        public static string menu_remove_download { get; set; } = "Remove download";
        public static string menu_delete_from_library { get; set; } = "Delete from library";
        /// <summary>
        /// Formatting with "Rock" yields "Rock removed" with the default.
        /// </summary>
        public static string snackbar_title_removed { get; set; } = "{0} removed";
        public static string snackbar_button_undo { get; set; } = "Undo";
        public static string title_add_songs { get; set; } = "Add songs";
        public static string title_add_to { get; set; } = "Add to";
        public static string button_add_to_queue_to_play_next { get; set; } = "Play next";
        public static string button_add_to_queue_to_play_later { get; set; } = "Play last";
        public static string title_queue { get; set; } = "Queue";
        public static string menu_save_queue { get; set; } = "Save queue";
        public static string menu_clear_queue { get; set; } = "Clear queue";
        public static string toast_added_to_queue { get; set; } = "Added to queue";
        public static string toast_added_to_library { get; set; } = "Added to library";
        public static string toast_syncing { get; set; } = "Syncing...";
        public static string toast_searching { get; set; } = "Searching...";
        public static string toast_downloading { get; set; } = "Downloading...";
        public static string toast_checking_updates { get; set; } = "Checking for updates...";
        public static string toast_working { get; set; } = "Working...";
        public static string hint_message_search_no_results { get; set; } = "No results";
        public static string hint_message_loading { get; set; } = "Loading...";
        public static string message_downloading { get; set; } = "Downloading...";
        public static string button_new_playlist { get; set; } = "New playlist";
        public static string title_playlist_name { get; set; } = "Playlist name";
        public static string message_invalid_playlist_name { get; set; } = "You already have a playlist with this name. Please enter a new name.";
        public static string button_ok { get; set; } = "Ok";
        public static string button_cancel { get; set; } = "Cancel";
        public static string button_later { get; set; } = "Later";
        public static string button_more { get; set; } = "More";
        public static string button_sync_your_library { get; set; } = "Sync your library";
        public static string button_sync_youtube_playlists { get; set; } = "Sync your YouTube playlists";
        /// <summary>
        /// With the defaults, string.Format(text_played, text_today) gives "Played today".
        /// </summary>
        public static string text_played { get; set; } = "Played {0}";
        public static string text_today { get; set; } = "today";
        public static string text_yesterday { get; set; } = "yesterday";
        public static string text_played_on { get; set; } = "Played on {0}";
        /// <summary>
        /// The duration strings from here to text_hr_min are format patterns taking one argument,
        /// except text_hr_min, which takes two: string.Format(text_hr_min, 1, 5) gives "1 hr 5 min"
        /// with the defaults.
        /// </summary>
        public static string text_left { get; set; } = "{0} left";
        public static string text_sec { get; set; } = "{0} sec";
        public static string text_min { get; set; } = "{0} min";
        public static string text_hr { get; set; } = "{0} hr";
        public static string text_hr_min { get; set; } = "{0} hr {1} min";
        public static string song_info_plays { get; set; } = "{0} plays";
        public static string song_info_views { get; set; } = "{0} views";
        /// <summary>
        /// Takes two arguments, both shown before "MB": formatting with 3 and 10 gives "3 of 10
        /// MB".
        /// </summary>
        public static string text_downloading { get; set; } = "{0} of {1} MB";
        public static string playlist_info_num_songs { get; set; } = "{0} songs";
        public static string podcast_info_num_episodes { get; set; } = "{0} episodes";
        public static string switch_download_only_wifi { get; set; } = "Download only on Wi-Fi";
        public static string add_to_playlist_duplicates_message { get; set; } = "Some songs are already in this playlist. Do you want to add duplicate songs?";
        public static string add_to_playlist_duplicates_button_add_all { get; set; } = "Add all";
        public static string add_to_playlist_duplicates_button_skip { get; set; } = "Skip duplicates";
        public static string unsubscribe_podcast_message { get; set; } = "Unsubscribing this podcast will also delete all the downloaded episodes.\n\nAre you sure?";
        public static string unsubscribe_podcast_button { get; set; } = "Unsubscribe and delete downloads";
        /// <summary>
        /// Formatting with title_dropbox gives "You don't have any music in your Dropbox." with the
        /// defaults.
        /// </summary>
        public static string no_music_cloud_drive_message { get; set; } = "You don't have any music in your {0}.";
        public static string button_open { get; set; } = "Open";
        public static string snackbar_button_unlock { get; set; } = "Unlock";
        public static string screen_unlock_message { get; set; } = "Unlock the screen?";
        public static string screen_lock_title { get; set; } = "Your screen is locked";
        public static string screen_lock_message { get; set; } = "Your screen is currently locked.\n\nStill want to proceed with this action?";
        public static string screen_lock_proceed_button { get; set; } = "Proceed";
        public static string screen_lock_button { get; set; } = "Lock your screen";
        public static string review_message { get; set; } = "Please rate us in the app store!\n\nWe'd love to get some positive reviews and ratings in the app store.";
        public static string rating_message { get; set; } = "Enjoy the app? Give us a 5-star rating!";
        public static string rating_text_hint { get; set; } = "Suggestions and feedback";
        public static string message_generic_error { get; set; } = "Oops! Something went wrong. Try again later.";
        public static string message_no_connectivity { get; set; } = "We can't connect to the service right now.\n\nCheck your cellular data or Wi-Fi connection.";
        public static string message_item_no_longer_available { get; set; } = "This item is no longer available.";
        public static string hint_message_no_longer_available { get; set; } = "No longer available";
        public static string message_youtube_screen_off { get; set; } = "YouTube does not allow playing music when the screen is off.\n\nTo avoid accidental screen touches while playing YouTube music, tap Lock button to lock your screen.\n\nTo play music in the background, choose songs from online music, Google Drive, OneDrive, Dropbox or those from your device.";
        public static string message_only_downloadable_offline { get; set; } = "Only downloadable music and your music from Google Drive, OneDrive and Dropbox can be offline.";
        public static string message_listen_music_offline { get; set; } = "To listen to music offline, upload songs from PC or phone to your Google Drive, OneDrive or Dropbox. Then, sign in to your account here in Settings page.";
        public static string message_sign_in { get; set; } = "Please sign in to your account to sync your music from the cloud. Then, you can stream or download your favorites to listen offline.\n\nYou can do this later in Settings.";
        public static string message_new_version { get; set; } = "There is a new version available. Would you like to update the app now?";
        public static string message_no_browser { get; set; } = "Please install Google Chrome on your device to sign in.";

        /// <summary>
        /// Runs once, after all property initializers and before the first read or write of any
        /// String member, and swaps each default for the localized string whose designer constant
        /// has the same name. Because even a setter call triggers it first, a value a caller
        /// assigns is never overwritten afterwards. It needs Music.D.App.Instance.AppContext to be
        /// ready at that moment. An exception thrown here becomes a TypeInitializationException,
        /// and String stays unusable for the rest of the process.
        /// </summary>
        static String()
        {
            // GetString on these Resources returns text for the configuration current when String
            // is first used; nothing in this class re-reads the values later.
            Resources resources = Music.D.App.Instance.AppContext.Resources;
            // Designer type holding one int constant per string resource; its fields are looked up
            // by property name below.
            Type stringsResourceType = typeof(_Microsoft.Android.Resource.Designer.ResourceConstant.String);
            // GetProperties with no arguments returns the public properties, which here are all
            // the static string properties above; each is set with a null target because it is
            // static.
            PropertyInfo[] propertyInfos = typeof(AppResource.String).GetProperties();
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                string name = propertyInfo.Name;
                // GetField with no binding flags finds only public fields, matched by exact,
                // case-sensitive name, and returns null when no resource of that name exists.
                FieldInfo field = stringsResourceType.GetField(name);
                if (field != null)
                {
                    // The constant's value is the resource id; it is read with a null target since
                    // the field is static, then unboxed to int.
                    int resourceId = (int)field.GetValue(null);
                    // The resolved text replaces the default, and the continue below skips the log
                    // line so only unmatched names are reported.
                    propertyInfo.SetValue(null, resources.GetString(resourceId));
                    continue;
                }

                // Reached only when no designer constant matches: the property keeps its
                // initializer value, e.g. "Refresh" for refresh, and the loop moves on, so one
                // missing resource does not stop the others.
                Logger.LogDebugUnexpectedError("AppResource", "ResourceNotFound: " + name);
            }
        }
    }

    /// <summary>
    /// Menu resources that the item actions inflate as context menus.
    /// </summary>
    public static class MenuResourceIds
    {
        /// <summary>
        /// Each getter forwards to the designer constant of the same name. Because the constant is
        /// referenced directly, a removed or renamed resource fails at compile time instead of
        /// falling back silently as String does. The same holds for the Layout, Id and Drawable
        /// classes below.
        /// </summary>
        public static int song_item_actions => _Microsoft.Android.Resource.Designer.ResourceConstant.Menu.song_item_actions;
        public static int chart_song_item_actions => _Microsoft.Android.Resource.Designer.ResourceConstant.Menu.chart_song_item_actions;
    }

    /// <summary>
    /// Layouts of the list headers.
    /// </summary>
    public static class Layout
    {
        /// <summary>
        /// Plain forwarders with no caching; each read returns the compile-time constant, so the
        /// value cannot change at run time.
        /// </summary>
        public static int fragment_addtoplaylist_header => _Microsoft.Android.Resource.Designer.ResourceConstant.Layout.fragment_addtoplaylist_header;
        public static int main_chart_header => _Microsoft.Android.Resource.Designer.ResourceConstant.Layout.main_chart_header;
        public static int main_cloudplaylist_header => _Microsoft.Android.Resource.Designer.ResourceConstant.Layout.main_cloudplaylist_header;
    }

    /// <summary>
    /// Views of those headers.
    /// </summary>
    public static class Id
    {
        /// <summary>
        /// Read-only, unlike the String properties, so no caller can replace these ids.
        /// </summary>
        public static int main_header_addtoplaylist_playnext => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_header_addtoplaylist_playnext;
        public static int main_header_addtoplaylist_addqueue => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_header_addtoplaylist_addqueue;
        public static int main_header_addtoplaylist_newplaylist => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_header_addtoplaylist_newplaylist;
        public static int main_chart_refine_text => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_chart_refine_text;
        public static int main_cloudplaylist_chart_offlinemusic => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_chart_offlinemusic;
        public static int main_cloudplaylist_chart_billboard => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_chart_billboard;
        public static int main_cloudplaylist_chart_itunes => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_chart_itunes;
        public static int main_cloudplaylist_chart_refine => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_chart_refine;
        public static int main_cloudplaylist_chart_refine_text => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_chart_refine_text;
        public static int main_cloudplaylist_recommendedplaylist => _Microsoft.Android.Resource.Designer.ResourceConstant.Id.main_cloudplaylist_recommendedplaylist;
    }

    /// <summary>
    /// Icons of the playback notification.
    /// </summary>
    public static class Drawable
    {
        /// <summary>
        /// Each getter yields only an int id; nothing here loads or caches the drawable.
        /// </summary>
        public static int icon_notification_playing_white => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_playing_white;
        public static int icon_notification_skip_previous => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_skip_previous;
        public static int icon_notification_replay_10 => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_replay_10;
        public static int exo_icon_play => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.exo_icon_play;
        public static int exo_icon_pause => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.exo_icon_pause;
        public static int icon_notification_skip_next => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_skip_next;
        public static int icon_notification_forward_30 => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_forward_30;
        public static int music_favorite_on => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.music_favorite_on;
        public static int music_favorite_off => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.music_favorite_off;
        public static int label_filled => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.label_filled;
        public static int label_border_white => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.label_border_white;
        public static int icon_notification_close => _Microsoft.Android.Resource.Designer.ResourceConstant.Drawable.icon_notification_close;
    }

    /// <summary>
    /// Returns a fixed integer literal rather than a designer constant; it is the only member here
    /// whose id is not taken from the generated resource constants.
    /// </summary>
    public static int GetDefaultCoverArt() => 2131165400;
}
