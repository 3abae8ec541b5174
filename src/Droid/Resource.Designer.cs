#pragma warning disable 1591

namespace Music.Droid {
	
	
	/// <summary>
	///  Auto-generated resource definitions
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Id {
			
			public const int ALT = 2131623993;
			
			public const int CTRL = 2131623994;
			
			public const int FUNCTION = 2131623995;
			
			public const int META = 2131623996;
			
			public const int SHIFT = 2131623997;
			
			public const int SYM = 2131623998;
			
			public const int action0 = 2131624232;
			
			public const int action_bar = 2131624090;
			
			public const int action_bar_activity_content = 2131623937;
			
			public const int action_bar_container = 2131624089;
			
			public const int action_bar_root = 2131624085;
			
			public const int action_bar_spinner = 2131623938;
			
			public const int action_bar_subtitle = 2131624055;
			
			public const int action_bar_title = 2131624054;
			
			public const int action_container = 2131624229;
			
			public const int action_context_bar = 2131624091;
			
			public const int action_divider = 2131624236;
			
			public const int action_image = 2131624230;
			
			public const int action_menu_divider = 2131623939;
			
			public const int action_menu_presenter = 2131623940;
			
			public const int action_mode_bar = 2131624087;
			
			public const int action_mode_bar_stub = 2131624086;
			
			public const int action_mode_close_button = 2131624056;
			
			public const int action_text = 2131624231;
			
			public const int actions = 2131624245;
			
			public const int activity_chooser_view_content = 2131624057;
			
			public const int adView = 2131624133;
			
			public const int adViewNowPlaying = 2131624259;
			
			public const int add = 2131623982;
			
			public const int alertTitle = 2131624076;
			
			public const int all = 2131624036;
			
			public const int always = 2131623999;
			
			public const int app_logo = 2131624371;
			
			public const int appbar = 2131624128;
			
			public const int async = 2131624050;
			
			public const int auto = 2131624013;
			
			public const int auto_complete_artist_album = 2131624114;
			
			public const int auto_complete_cover_art = 2131624111;
			
			public const int auto_complete_state_icon = 2131624112;
			
			public const int auto_complete_title = 2131624113;
			
			public const int backdrop = 2131624179;
			
			public const int backdrop1 = 2131624129;
			
			public const int backdrop2 = 2131624130;
			
			public const int backdrop3 = 2131624131;
			
			public const int backdropblur = 2131624313;
			
			public const int barrier = 2131624045;
			
			public const int beginning = 2131623990;
			
			public const int billboard_button = 2131624125;
			
			public const int blocking = 2131624051;
			
			public const int bottom = 2131624004;
			
			public const int bottom_sheet_layout = 2131624134;
			
			public const int browser_actions_header_text = 2131624116;
			
			public const int browser_actions_menu_item_icon = 2131624118;
			
			public const int browser_actions_menu_item_text = 2131624119;
			
			public const int browser_actions_menu_items = 2131624117;
			
			public const int browser_actions_menu_view = 2131624115;
			
			public const int btn_later = 2131624356;
			
			public const int btn_ok = 2131624327;
			
			public const int btn_submit = 2131624345;
			
			public const int buttonPanel = 2131624063;
			
			public const int button_add_to_collection = 2131624363;
			
			public const int button_add_to_collection_youtube = 2131624279;
			
			public const int button_add_to_favorites = 2131624263;
			
			public const int button_add_to_favorites_youtube = 2131624274;
			
			public const int button_add_to_library = 2131624270;
			
			public const int button_addto = 2131624361;
			
			public const int button_addto_music = 2131624269;
			
			public const int button_addto_youtube = 2131624277;
			
			public const int button_clear_cache = 2131624354;
			
			public const int button_close = 2131624372;
			
			public const int button_download = 2131624268;
			
			public const int button_drag_handle = 2131624357;
			
			public const int button_hide_now_playing_pane = 2131624256;
			
			public const int button_image_youtube = 2131624276;
			
			public const int button_import_youtube = 2131624347;
			
			public const int button_info = 2131624267;
			
			public const int button_info_youtube = 2131624278;
			
			public const int button_load_music_from_device = 2131624346;
			
			public const int button_lock = 2131624257;
			
			public const int button_main = 2131624323;
			
			public const int button_more = 2131624316;
			
			public const int button_more_controller = 2131624285;
			
			public const int button_next_controller = 2131624294;
			
			public const int button_play = 2131624304;
			
			public const int button_play_controller = 2131624292;
			
			public const int button_playlists = 2131624169;
			
			public const int button_previous_controller = 2131624291;
			
			public const int button_repeat_controller = 2131624297;
			
			public const int button_show_now_playing_songs = 2131624306;
			
			public const int button_show_now_playing_songs_controller = 2131624299;
			
			public const int button_shuffle_controller = 2131624295;
			
			public const int button_songs = 2131624168;
			
			public const int button_sync = 2131624349;
			
			public const int button_sync_with_dropbox = 2131624175;
			
			public const int button_sync_with_google_drive = 2131624171;
			
			public const int button_sync_with_one_drive = 2131624173;
			
			public const int button_sync_youtube = 2131624340;
			
			public const int button_toggle_subscribe = 2131624265;
			
			public const int button_up_down_show_songs = 2131624289;
			
			public const int cancel_action = 2131624233;
			
			public const int center = 2131624012;
			
			public const int center_horizontal = 2131624017;
			
			public const int center_vertical = 2131624018;
			
			public const int chains = 2131624046;
			
			public const int checkbox = 2131624083;
			
			public const int chronometer = 2131624241;
			
			public const int clip_horizontal = 2131624033;
			
			public const int clip_vertical = 2131624034;
			
			public const int collapseActionView = 2131624000;
			
			public const int container = 2131624155;
			
			public const int content = 2131624079;
			
			public const int contentPanel = 2131624066;
			
			public const int controls_root = 2131624137;
			
			public const int coordinator = 2131624156;
			
			public const int custom = 2131624073;
			
			public const int customPanel = 2131624072;
			
			public const int custom_action_left_button = 2131624151;
			
			public const int custom_action_right_button = 2131624152;
			
			public const int decor_content_parent = 2131624088;
			
			public const int default_activity_button = 2131624060;
			
			public const int design_bottom_sheet = 2131624158;
			
			public const int design_menu_item_action_area = 2131624163;
			
			public const int design_menu_item_action_area_stub = 2131624162;
			
			public const int design_menu_item_text = 2131624161;
			
			public const int design_navigation_view = 2131624160;
			
			public const int dimensions = 2131624047;
			
			public const int direct = 2131624048;
			
			public const int disableHome = 2131623975;
			
			public const int drawer_layout = 2131624178;
			
			public const int drop_shadow_bottom = 2131624139;
			
			public const int drop_shadow_top = 2131624138;
			
			public const int edit_query = 2131624092;
			
			public const int edit_text_layout = 2131624326;
			
			public const int end = 2131623991;
			
			public const int end_padder = 2131624247;
			
			public const int enterAlways = 2131624006;
			
			public const int enterAlwaysCollapsed = 2131624007;
			
			public const int exitUntilCollapsed = 2131624008;
			
			public const int expand_activities_button = 2131624058;
			
			public const int expanded_menu = 2131624082;
			
			public const int extra_views_container = 2131624141;
			
			public const int fab = 2131624135;
			
			public const int feedback_layout = 2131624344;
			
			public const int fill = 2131624030;
			
			public const int fill_horizontal = 2131624035;
			
			public const int fill_vertical = 2131624019;
			
			public const int filled = 2131624031;
			
			public const int @fixed = 2131624028;
			
			public const int forever = 2131624052;
			
			public const int fragment_container = 2131624107;
			
			public const int fragment_holder_online_music = 2131624165;
			
			public const int fragment_holder_youtube = 2131624166;
			
			public const int full_layer = 2131624370;
			
			public const int fullscreen_button = 2131624150;
			
			public const int get_your_offline_music = 2131624228;
			
			public const int ghost_view = 2131623946;
			
			public const int gone = 2131624037;
			
			public const int group_divider = 2131624078;
			
			public const int home = 2131623941;
			
			public const int homeAsUp = 2131623976;
			
			public const int icon = 2131624062;
			
			public const int icon_group = 2131624246;
			
			public const int ifRoom = 2131624001;
			
			public const int image = 2131624059;
			
			public const int image_add_to_collection = 2131624366;
			
			public const int image_add_to_favorites = 2131624264;
			
			public const int image_add_to_favorites_youtube = 2131624275;
			
			public const int image_addto = 2131624360;
			
			public const int image_blur_background = 2131624253;
			
			public const int image_button_main = 2131624324;
			
			public const int image_cover_art = 2131624261;
			
			public const int image_cover_art_youtube = 2131624273;
			
			public const int image_cover_art_youtube_peek = 2131624302;
			
			public const int image_download = 2131624364;
			
			public const int image_info = 2131624362;
			
			public const int image_lock = 2131624258;
			
			public const int image_more = 2131624334;
			
			public const int image_play = 2131624305;
			
			public const int image_play_controller = 2131624293;
			
			public const int image_play_youtube = 2131624303;
			
			public const int image_playlist_type = 2131624331;
			
			public const int image_playpause = 2131624373;
			
			public const int image_repeat_controller = 2131624298;
			
			public const int image_show_now_playing_songs_controller = 2131624300;
			
			public const int image_shuffle_controller = 2131624296;
			
			public const int image_soundcloud = 2131624262;
			
			public const int image_stream = 2131624308;
			
			public const int image_stream_controller = 2131624283;
			
			public const int image_toggle_subscribe = 2131624266;
			
			public const int image_up_down_show_songs = 2131624290;
			
			public const int info = 2131624242;
			
			public const int invisible = 2131624038;
			
			public const int italic = 2131624053;
			
			public const int item_touch_helper_previous_elevation = 2131623936;
			
			public const int itunes_button = 2131624124;
			
			public const int labeled = 2131624014;
			
			public const int largeLabel = 2131624154;
			
			public const int layout_add_to_play_queue = 2131624109;
			
			public const int layout_blur_foreground = 2131624254;
			
			public const int layout_create_new_playlist = 2131624110;
			
			public const int layout_long_desc = 2131624317;
			
			public const int layout_main_right = 2131624320;
			
			public const int layout_more = 2131624365;
			
			public const int layout_music_and_youtube_holder = 2131624255;
			
			public const int layout_music_coverart_holder = 2131624260;
			
			public const int layout_play_next = 2131624108;
			
			public const int layout_title = 2131624328;
			
			public const int layout_toggle_container = 2131624167;
			
			public const int layout_two_lines_description = 2131624330;
			
			public const int layout_youtube = 2131624271;
			
			public const int layout_youtube_view_holder = 2131624272;
			
			public const int layout_youtube_view_holder_peek = 2131624301;
			
			public const int left = 2131624020;
			
			public const int line1 = 2131623964;
			
			public const int line3 = 2131623965;
			
			public const int listMode = 2131623972;
			
			public const int list_item = 2131624061;
			
			public const int live_video_indicator = 2131624148;
			
			public const int load_music_from_device_button = 2131624367;
			
			public const int main_item_layout = 2131624120;
			
			public const int main_layout = 2131624369;
			
			public const int masked = 2131624375;
			
			public const int media_actions = 2131624235;
			
			public const int menu_add_to = 2131624395;
			
			public const int menu_button = 2131624142;
			
			public const int menu_delete = 2131624391;
			
			public const int menu_delete_download = 2131624400;
			
			public const int menu_download = 2131624394;
			
			public const int menu_go_to_album = 2131624397;
			
			public const int menu_go_to_artist = 2131624396;
			
			public const int menu_go_to_podcast = 2131624398;
			
			public const int menu_group_music_library = 2131624383;
			
			public const int menu_group_my_music = 2131624381;
			
			public const int menu_group_podcast = 2131624385;
			
			public const int menu_group_settings = 2131624388;
			
			public const int menu_group_top_charts = 2131624379;
			
			public const int menu_info = 2131624376;
			
			public const int menu_now_playing = 2131624377;
			
			public const int menu_remove = 2131624399;
			
			public const int menu_rename = 2131624392;
			
			public const int menu_root = 2131624311;
			
			public const int menu_search = 2131624378;
			
			public const int menu_share = 2131624393;
			
			public const int message = 2131624105;
			
			public const int middle = 2131623992;
			
			public const int mini = 2131624025;
			
			public const int mr_art = 2131624208;
			
			public const int mr_cast_checkbox = 2131624193;
			
			public const int mr_cast_close_button = 2131624186;
			
			public const int mr_cast_group_icon = 2131624181;
			
			public const int mr_cast_group_name = 2131624182;
			
			public const int mr_cast_list = 2131624180;
			
			public const int mr_cast_meta = 2131624185;
			
			public const int mr_cast_meta_art = 2131624187;
			
			public const int mr_cast_meta_subtitle = 2131624189;
			
			public const int mr_cast_meta_title = 2131624188;
			
			public const int mr_cast_route_icon = 2131624191;
			
			public const int mr_cast_route_name = 2131624192;
			
			public const int mr_cast_stop_button = 2131624190;
			
			public const int mr_cast_volume_layout = 2131624194;
			
			public const int mr_cast_volume_slider = 2131624195;
			
			public const int mr_chooser_list = 2131624197;
			
			public const int mr_chooser_route_desc = 2131624200;
			
			public const int mr_chooser_route_icon = 2131624198;
			
			public const int mr_chooser_route_name = 2131624199;
			
			public const int mr_chooser_title = 2131624196;
			
			public const int mr_close = 2131624205;
			
			public const int mr_control_divider = 2131624211;
			
			public const int mr_control_playback_ctrl = 2131624222;
			
			public const int mr_control_subtitle = 2131624225;
			
			public const int mr_control_title = 2131624224;
			
			public const int mr_control_title_container = 2131624223;
			
			public const int mr_custom_control = 2131624206;
			
			public const int mr_default_control = 2131624207;
			
			public const int mr_dialog_area = 2131624202;
			
			public const int mr_dialog_header_name = 2131624217;
			
			public const int mr_expandable_area = 2131624201;
			
			public const int mr_group_expand_collapse = 2131624226;
			
			public const int mr_group_volume_route_name = 2131624183;
			
			public const int mr_group_volume_slider = 2131624184;
			
			public const int mr_media_main_control = 2131624209;
			
			public const int mr_name = 2131624204;
			
			public const int mr_picker_close_button = 2131624218;
			
			public const int mr_picker_list = 2131624219;
			
			public const int mr_picker_route_icon = 2131624220;
			
			public const int mr_picker_route_name = 2131624221;
			
			public const int mr_playback_control = 2131624210;
			
			public const int mr_title_bar = 2131624203;
			
			public const int mr_volume_control = 2131624212;
			
			public const int mr_volume_group_list = 2131624213;
			
			public const int mr_volume_item_icon = 2131624215;
			
			public const int mr_volume_slider = 2131624216;
			
			public const int mtrl_child_content_container = 2131623956;
			
			public const int mtrl_internal_children_alpha_tag = 2131623957;
			
			public const int multiply = 2131623983;
			
			public const int music_library_button = 2131624337;
			
			public const int music_library_text = 2131624338;
			
			public const int nav_hot_music = 2131624380;
			
			public const int nav_music_library = 2131624384;
			
			public const int nav_my_music = 2131624382;
			
			public const int nav_podcast_charts = 2131624386;
			
			public const int nav_podcasts = 2131624387;
			
			public const int nav_settings = 2131624389;
			
			public const int nav_tell_friends = 2131624390;
			
			public const int nav_view = 2131624227;
			
			public const int navigation_header_container = 2131624159;
			
			public const int never = 2131624002;
			
			public const int none = 2131623977;
			
			public const int normal = 2131623973;
			
			public const int notification_background = 2131624244;
			
			public const int notification_main_column = 2131624238;
			
			public const int notification_main_column_container = 2131624237;
			
			public const int now_playing_controller_root_layout = 2131624280;
			
			public const int now_playing_list_container = 2131624250;
			
			public const int now_playing_list_container_parent = 2131624248;
			
			public const int now_playing_pane_drag_layout = 2131624251;
			
			public const int now_playing_peek_root_layout = 2131624281;
			
			public const int now_playing_title = 2131624249;
			
			public const int offline_music_button = 2131624339;
			
			public const int offline_music_charts_button = 2131624123;
			
			public const int outline = 2131624032;
			
			public const int packed = 2131624043;
			
			public const int panel = 2131624136;
			
			public const int parallax = 2131624023;
			
			public const int parent = 2131624039;
			
			public const int parentPanel = 2131624065;
			
			public const int parent_matrix = 2131623947;
			
			public const int percent = 2131624040;
			
			public const int pin = 2131624024;
			
			public const int play_music_library_button = 2131624335;
			
			public const int play_offline_music_button = 2131624336;
			
			public const int play_pause_button = 2131624143;
			
			public const int playlist_item_view = 2131624342;
			
			public const int progress = 2131624144;
			
			public const int progress_bar = 2131624310;
			
			public const int progress_bar_controller = 2131624287;
			
			public const int progress_circular = 2131623942;
			
			public const int progress_horizontal = 2131623943;
			
			public const int radio = 2131624084;
			
			public const int ratingBar = 2131624343;
			
			public const int recycler_view = 2131624312;
			
			public const int refine_button = 2131624126;
			
			public const int right = 2131624021;
			
			public const int right_icon = 2131624243;
			
			public const int right_side = 2131624239;
			
			public const int save_image_matrix = 2131623948;
			
			public const int save_non_transition_alpha = 2131623949;
			
			public const int save_scale_type = 2131623950;
			
			public const int screen = 2131623984;
			
			public const int scrim_background = 2131624368;
			
			public const int scroll = 2131624009;
			
			public const int scrollIndicatorDown = 2131624071;
			
			public const int scrollIndicatorUp = 2131624067;
			
			public const int scrollView = 2131624068;
			
			public const int scrollable = 2131624029;
			
			public const int search_badge = 2131624094;
			
			public const int search_bar = 2131624093;
			
			public const int search_button = 2131624095;
			
			public const int search_close_btn = 2131624100;
			
			public const int search_edit_frame = 2131624096;
			
			public const int search_go_btn = 2131624102;
			
			public const int search_mag_icon = 2131624097;
			
			public const int search_plate = 2131624098;
			
			public const int search_src_text = 2131624099;
			
			public const int search_voice_btn = 2131624103;
			
			public const int seek_bar = 2131624146;
			
			public const int select_dialog_listview = 2131624104;
			
			public const int selected = 2131624015;
			
			public const int shortcut = 2131624080;
			
			public const int showCustom = 2131623978;
			
			public const int showHome = 2131623979;
			
			public const int showTitle = 2131623980;
			
			public const int smallLabel = 2131624153;
			
			public const int snackbar_action = 2131623958;
			
			public const int snackbar_text = 2131623959;
			
			public const int snap = 2131624010;
			
			public const int snapMargins = 2131624011;
			
			public const int spacer = 2131624064;
			
			public const int split_action_bar = 2131623944;
			
			public const int spread = 2131624041;
			
			public const int spread_inside = 2131624044;
			
			public const int src_atop = 2131623985;
			
			public const int src_in = 2131623986;
			
			public const int src_over = 2131623987;
			
			public const int standard = 2131624049;
			
			public const int start = 2131624022;
			
			public const int status_bar_latest_event_content = 2131624234;
			
			public const int stretch = 2131624027;
			
			public const int submenuarrow = 2131624081;
			
			public const int submit_area = 2131624101;
			
			public const int switch_auto_sync = 2131624351;
			
			public const int switch_cache_music = 2131624353;
			
			public const int switch_download_only_wifi = 2131624352;
			
			public const int switch_main_right = 2131624322;
			
			public const int tabMode = 2131623974;
			
			public const int tab_layout = 2131624132;
			
			public const int tag_transition_group = 2131623966;
			
			public const int tag_unhandled_key_event_manager = 2131623967;
			
			public const int tag_unhandled_key_listeners = 2131623968;
			
			public const int text = 2131623969;
			
			public const int text2 = 2131623970;
			
			public const int textSpacerNoButtons = 2131624070;
			
			public const int textSpacerNoTitle = 2131624069;
			
			public const int textStart = 2131624026;
			
			public const int text_artist = 2131624122;
			
			public const int text_artist_album = 2131624309;
			
			public const int text_artist_album_controller = 2131624284;
			
			public const int text_button = 2131624170;
			
			public const int text_button_main = 2131624325;
			
			public const int text_button_main_right = 2131624321;
			
			public const int text_description = 2131624314;
			
			public const int text_dropbox = 2131624176;
			
			public const int text_googledrive = 2131624172;
			
			public const int text_import_youtube = 2131624348;
			
			public const int text_input_password_toggle = 2131624164;
			
			public const int text_long_description = 2131624318;
			
			public const int text_onedrive = 2131624174;
			
			public const int text_playlist_name = 2131624332;
			
			public const int text_pubdate = 2131624329;
			
			public const int text_read_more = 2131624319;
			
			public const int text_refine_button = 2131624127;
			
			public const int text_song_name = 2131624307;
			
			public const int text_song_name_controller = 2131624282;
			
			public const int text_songs_example = 2131624333;
			
			public const int text_subtitle2 = 2131624359;
			
			public const int text_sync = 2131624350;
			
			public const int text_time_end = 2131624288;
			
			public const int text_time_start = 2131624286;
			
			public const int text_title = 2131624121;
			
			public const int text_trackcount_genre = 2131624315;
			
			public const int text_version = 2131624355;
			
			public const int text_view_status = 2131624177;
			
			public const int textinput_counter = 2131623960;
			
			public const int textinput_error = 2131623961;
			
			public const int textinput_helper_text = 2131623962;
			
			public const int time = 2131624240;
			
			public const int title = 2131623971;
			
			public const int titleDividerNoCustom = 2131624077;
			
			public const int title_layout = 2131624341;
			
			public const int title_template = 2131624075;
			
			public const int toolbar = 2131624106;
			
			public const int top = 2131624005;
			
			public const int topPanel = 2131624074;
			
			public const int touch_outside = 2131624157;
			
			public const int transition_current_scene = 2131623951;
			
			public const int transition_layout_save = 2131623952;
			
			public const int transition_position = 2131623953;
			
			public const int transition_scene_layoutid_cache = 2131623954;
			
			public const int transition_transform = 2131623955;
			
			public const int uniform = 2131623988;
			
			public const int unlabeled = 2131624016;
			
			public const int up = 2131623945;
			
			public const int useLogo = 2131623981;
			
			public const int video_current_time = 2131624145;
			
			public const int video_duration = 2131624147;
			
			public const int video_title = 2131624140;
			
			public const int view_draggable = 2131624252;
			
			public const int view_offset_helper = 2131623963;
			
			public const int view_top_padding = 2131624358;
			
			public const int visible = 2131624374;
			
			public const int volume_item_container = 2131624214;
			
			public const int withText = 2131624003;
			
			public const int wrap = 2131624042;
			
			public const int wrap_content = 2131623989;
			
			public const int youtube_button = 2131624149;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			public const int abc_config_activityDefaultDur = 2131361797;
			
			public const int abc_config_activityShortDur = 2131361798;
			
			public const int cancel_button_image_alpha = 2131361799;
			
			public const int config_tooltipAnimTime = 2131361800;
			
			public const int design_snackbar_text_max_lines = 2131361801;
			
			public const int app_bar_elevation_anim_duration = 2131361802;
			
			public const int bottom_sheet_slide_duration = 2131361803;
			
			public const int design_tab_indicator_anim_duration_ms = 2131361804;
			
			public const int hide_password_duration = 2131361805;
			
			public const int google_play_services_version = 2131361792;
			
			public const int mr_controller_volume_group_list_animation_duration_ms = 2131361793;
			
			public const int mr_controller_volume_group_list_fade_in_duration_ms = 2131361794;
			
			public const int mr_controller_volume_group_list_fade_out_duration_ms = 2131361795;
			
			public const int mr_update_routes_delay_ms = 2131361796;
			
			public const int mtrl_btn_anim_delay_ms = 2131361806;
			
			public const int mtrl_btn_anim_duration_ms = 2131361807;
			
			public const int mtrl_chip_anim_duration = 2131361808;
			
			public const int mtrl_tab_indicator_anim_duration_ms = 2131361809;
			
			public const int show_password_duration = 2131361810;
			
			public const int status_bar_notification_info_maxnum = 2131361811;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Interpolator {
			
			public const int mr_fast_out_slow_in = 2131165184;
			
			public const int mr_linear_out_slow_in = 2131165185;
			
			public const int mtrl_fast_out_linear_in = 2131165186;
			
			public const int mtrl_fast_out_slow_in = 2131165187;
			
			public const int mtrl_linear = 2131165188;
			
			public const int mtrl_linear_out_slow_in = 2131165189;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public partial class Layout {
			
			public const int abc_action_bar_title_item = 2130968576;
			
			public const int abc_action_bar_up_container = 2130968577;
			
			public const int abc_action_menu_item_layout = 2130968578;
			
			public const int abc_action_menu_layout = 2130968579;
			
			public const int abc_action_mode_bar = 2130968580;
			
			public const int abc_action_mode_close_item_material = 2130968581;
			
			public const int abc_activity_chooser_view = 2130968582;
			
			public const int abc_activity_chooser_view_list_item = 2130968583;
			
			public const int abc_alert_dialog_button_bar_material = 2130968584;
			
			public const int abc_alert_dialog_material = 2130968585;
			
			public const int abc_alert_dialog_title_material = 2130968586;
			
			public const int abc_cascading_menu_item_layout = 2130968587;
			
			public const int abc_dialog_title_material = 2130968588;
			
			public const int abc_expanded_menu_layout = 2130968589;
			
			public const int abc_list_menu_item_checkbox = 2130968590;
			
			public const int abc_list_menu_item_icon = 2130968591;
			
			public const int abc_list_menu_item_layout = 2130968592;
			
			public const int abc_list_menu_item_radio = 2130968593;
			
			public const int abc_popup_menu_header_item_layout = 2130968594;
			
			public const int abc_popup_menu_item_layout = 2130968595;
			
			public const int abc_screen_content_include = 2130968596;
			
			public const int abc_screen_simple = 2130968597;
			
			public const int abc_screen_simple_overlay_action_mode = 2130968598;
			
			public const int abc_screen_toolbar = 2130968599;
			
			public const int abc_search_dropdown_item_icons_2line = 2130968600;
			
			public const int abc_search_view = 2130968601;
			
			public const int abc_select_dialog_material = 2130968602;
			
			public const int abc_tooltip = 2130968603;
			
			public const int add_songs_activity = 2130968604;
			
			public const int add_to_playlist_header = 2130968605;
			
			public const int auto_complete_item = 2130968606;
			
			public const int browser_actions_context_menu_page = 2130968607;
			
			public const int browser_actions_context_menu_row = 2130968608;
			
			public const int chart_song_item = 2130968609;
			
			public const int charts_header = 2130968610;
			
			public const int cloudplaylist_detail_activity = 2130968611;
			
			public const int default_player_ui = 2130968612;
			
			public const int design_bottom_navigation_item = 2130968613;
			
			public const int design_bottom_sheet_dialog = 2130968614;
			
			public const int design_layout_snackbar = 2130968615;
			
			public const int design_layout_snackbar_include = 2130968616;
			
			public const int design_layout_tab_icon = 2130968617;
			
			public const int design_layout_tab_text = 2130968618;
			
			public const int design_menu_item_action_area = 2130968619;
			
			public const int design_navigation_item = 2130968620;
			
			public const int design_navigation_item_header = 2130968621;
			
			public const int design_navigation_item_separator = 2130968622;
			
			public const int design_navigation_item_subheader = 2130968623;
			
			public const int design_navigation_menu = 2130968624;
			
			public const int design_navigation_menu_item = 2130968625;
			
			public const int design_text_input_password_icon = 2130968626;
			
			public const int fragment_holder_online_music = 2130968627;
			
			public const int fragment_holder_youtube = 2130968628;
			
			public const int header_search = 2130968629;
			
			public const int include_signin = 2130968630;
			
			public const int item_list_fragment = 2130968631;
			
			public const int list_button_header = 2130968632;
			
			public const int list_title_header = 2130968633;
			
			public const int loading_footer = 2130968634;
			
			public const int main_activity = 2130968635;
			
			public const int menu_item = 2130968636;
			
			public const int mr_cast_dialog = 2130968637;
			
			public const int mr_cast_group_item = 2130968638;
			
			public const int mr_cast_group_volume_item = 2130968639;
			
			public const int mr_cast_media_metadata = 2130968640;
			
			public const int mr_cast_route_item = 2130968641;
			
			public const int mr_chooser_dialog = 2130968642;
			
			public const int mr_chooser_list_item = 2130968643;
			
			public const int mr_controller_material_dialog_b = 2130968644;
			
			public const int mr_controller_volume_item = 2130968645;
			
			public const int mr_dialog_header_item = 2130968646;
			
			public const int mr_picker_dialog = 2130968647;
			
			public const int mr_picker_route_item = 2130968648;
			
			public const int mr_playback_control = 2130968649;
			
			public const int mr_volume_control = 2130968650;
			
			public const int mtrl_layout_snackbar = 2130968651;
			
			public const int mtrl_layout_snackbar_include = 2130968652;
			
			public const int nav_header = 2130968653;
			
			public const int nav_view = 2130968654;
			
			public const int notification_action = 2130968655;
			
			public const int notification_action_tombstone = 2130968656;
			
			public const int notification_media_action = 2130968657;
			
			public const int notification_media_cancel_action = 2130968658;
			
			public const int notification_template_big_media = 2130968659;
			
			public const int notification_template_big_media_custom = 2130968660;
			
			public const int notification_template_big_media_narrow = 2130968661;
			
			public const int notification_template_big_media_narrow_custom = 2130968662;
			
			public const int notification_template_custom_big = 2130968663;
			
			public const int notification_template_icon_group = 2130968664;
			
			public const int notification_template_lines_media = 2130968665;
			
			public const int notification_template_media = 2130968666;
			
			public const int notification_template_media_custom = 2130968667;
			
			public const int notification_template_part_chronometer = 2130968668;
			
			public const int notification_template_part_time = 2130968669;
			
			public const int now_playing_bottom_sheet = 2130968670;
			
			public const int now_playing_controller = 2130968671;
			
			public const int now_playing_peek = 2130968672;
			
			public const int player_menu = 2130968673;
			
			public const int playlist_detail_activity = 2130968674;
			
			public const int playlist_detail_title_header = 2130968675;
			
			public const int playlist_editor_fragment = 2130968676;
			
			public const int playlist_item = 2130968677;
			
			public const int playlists_header = 2130968678;
			
			public const int podcasts_header = 2130968679;
			
			public const int rating_fragment = 2130968680;
			
			public const int select_dialog_item_material = 2130968681;
			
			public const int select_dialog_multichoice_material = 2130968682;
			
			public const int select_dialog_singlechoice_material = 2130968683;
			
			public const int settings_activity = 2130968684;
			
			public const int signin_fragment = 2130968685;
			
			public const int song_item = 2130968686;
			
			public const int songs_header = 2130968687;
			
			public const int support_simple_spinner_dropdown_item = 2130968688;
			
			public const int tabs_activity = 2130968689;
			
			public const int youtube_view = 2130968690;
			
			public const int youtube_view_controller = 2130968691;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			public const int chart_song_item_menu = 2131820544;
			
			public const int main_action_menu = 2131820545;
			
			public const int nav_menu = 2131820546;
			
			public const int playlist_item_menu = 2131820547;
			
			public const int podcast_item_menu = 2131820548;
			
			public const int search_action_menu = 2131820549;
			
			public const int song_item_menu = 2131820550;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class Mipmap {
			
			public const int icon_foreground_108dp = 2130903040;
			
			public const int icon_notification_24dp = 2130903041;
			
			public const int icon_round_48dp = 2130903042;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			public const int youtube_player = 2131296256;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
	}
}
#pragma warning restore 1591
