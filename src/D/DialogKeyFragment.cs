/*
 * Prompts the user to add a personal YouTube API key, guides them through a help dialog, and
 * checks each entered key with a remote call. ShowDialogIfNeeded runs only when AllowDialog holds
 * and the search count is a multiple of 11. It first rechecks any key already stored, and only
 * then offers ShowDialog. ShowDialog reopens ShowDialogInternal until a key passes or the user
 * leaves without saving. Every check goes through SaveKeyIfValidLengthThenEnsureKeyValid, which
 * writes the key and its validity into the shared AppSettingsData store and saves it. Only checks
 * made after pressing Save count toward the attempt limit.
 */
using System;
using System.Threading.Tasks;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.TextField;

namespace Music.D
{
    public static class DialogKeyFragment
    {
        public const string SettingsText = "Increase YouTube streaming limit";

        /// <summary>
        /// The prompt appears only when SearchCount modulo this is zero, for example at counts 0,
        /// 11 and 22.
        /// </summary>
        private const int ShowEverySearchCount = 11;
        /// <summary>
        /// IsValidLength requires exactly this length, so a key of any other length is rejected
        /// before any network call is made.
        /// </summary>
        private const int ValidKeyLength = 39;
        private const string InvalidKey = "Invalid key! Please follow the steps again to get the key.";
        /// <summary>
        /// When UserYouTubeKeyAttemptCount reaches 3, AllowDialog becomes false and the automatic
        /// prompt stops.
        /// </summary>
        private const int MaxAttemptCountAllowed = 3;

        public static bool AllowDialog
        {
            get
            {
                AppSettingsData data = AppSettingsData.Store.Instance;
                // True only when all five conditions hold: the UI is English, SyncData has no key,
                // the settings allow asking, the stored key is not marked valid, and fewer than
                // three failed saves have been counted.
                return
                    AppSettingsData.IsEnglishUI
                    && string.IsNullOrEmpty(SyncData.GetUserYouTubeKey())
                    && data.AllowSolicitYouTubeKey()
                    && !data.IsUserYouTubeKeyValid
                    && data.UserYouTubeKeyAttemptCount < DialogKeyFragment.MaxAttemptCountAllowed;
            }
        }

        public static async void ShowDialogIfNeeded()
        {
            AppSettingsData data = AppSettingsData.Store.Instance;
            if (AllowDialog && ((data.SearchCount % DialogKeyFragment.ShowEverySearchCount) == 0))
            {
                // A stored key of the right length is rechecked first, and the user is not
                // prompted if it now passes. A failure here does not raise the attempt count,
                // because storeAttemptCount defaults to false.
                if (await SaveKeyIfValidLengthThenEnsureKeyValid(data.UserYouTubeKey))
                {
                    return;
                }

                bool? dialogResult = await UIManager.ShowRetailMessageBox(
                    "YouTube only allows limited streaming per week. But you can go unlimited by enabling the API key on YouTube.\r\n\r\nWould you like to do this now? This will take 2 minutes or less.\r\n\r\nYou can do this later in Settings page.",
                    string.Empty,
                    AppResource.String.button_ok,
                    string.Empty,
                    AppResource.String.button_later,
                    false,
                    null);

                // The result is nullable. Only an explicit true opens the key dialog; false or
                // null ends here.
                if (dialogResult == true)
                {
                    DialogKeyFragment.ShowDialog();
                }
            }
        }

        public static async void ShowDialog()
        {
            // Validation needs a remote call, so when the device is offline the user gets only a
            // message and no dialog.
            if (!(await ConnectivityHelper.Instance.GetConnectivityState(true) == ConnectivityState.Online))
            {
                await UIManager.ShowRetailMessageBox(AppResource.String.message_no_connectivity, string.Empty, false);
                return;
            }

            // The loop ends only on success or when the user leaves without Save. Each failed Save
            // raises the attempt count, but that count does not limit this loop.
            while (true)
            {
                bool saveIntent = await ShowDialogInternal();
                // Checks whatever key is currently stored, which the text handler in the dialog
                // may already have set. saveIntent decides whether a failure counts as an attempt.
                if (await SaveKeyIfValidLengthThenEnsureKeyValid(AppSettingsData.Store.Instance.UserYouTubeKey, saveIntent))
                {
                    await UIManager.ShowRetailMessageBox("Success! Enjoy unlimited streaming.", string.Empty, false);
                    return;
                }

                // Reaching the next line means Save was pressed with a key that failed, so the
                // error is shown and the dialog opens again.
                if (!saveIntent)
                {
                    break;
                }

                await UIManager.ShowRetailMessageBox(DialogKeyFragment.InvalidKey, string.Empty, false);
            }

            await UIManager.ShowRetailMessageBox("You can do this later in Settings page.", string.Empty, false);
        }

        private static async Task<bool> ShowDialogInternal()
        {
            // Returns false without showing anything when no current, running activity is
            // available. ShowDialog treats that as a cancel.
            if (!ActivityBase.TryGetIfCurrentAndRunning("DialogKeyFragment", out ActivityBase activity))
            {
                return false;
            }

            DialogHelper dialogHelper = new DialogHelper(activity);
            View view = View.Inflate(activity, Resource.Layout.DialogKey, null);
            // The help buttons open external pages and the step images load into the layout. None
            // of these affect the result.
            view.FindViewById<Button>(Resource.Id.button_faq).Click += (s, e) => PlatformUtilities.LaunchUrl("https://assets.example/public/yapi.html", false);
            ImageHelper.LoadBackdropNoPlaceHolder(view.FindViewById<ImageView>(Resource.Id.image_help_list_item1), "https://assets.example/public/image1.jpg", activity);
            view.FindViewById<Button>(Resource.Id.button_key_credential).Click += (s, e) => PlatformUtilities.LaunchUrl("https://assets.example/public/ycred.html", false);
            ImageHelper.LoadBackdropNoPlaceHolder(view.FindViewById<ImageView>(Resource.Id.image_help_list_item2a), "https://assets.example/public/image2a.jpg", activity);
            ImageHelper.LoadBackdropNoPlaceHolder(view.FindViewById<ImageView>(Resource.Id.image_help_list_item2b), "https://assets.example/public/image2b.jpg", activity);
            var editTextLayout = view.FindViewById<TextInputLayout>(Resource.Id.edittext_key);
            // Validates as the user types. At the right length the field is disabled so the same
            // key is not resent on every edit. If the remote check passes, the dialog closes
            // itself; if not, the field is enabled again so the key can be corrected.
            editTextLayout.EditText.AfterTextChanged += async (s, e) =>
            {
                string text = editTextLayout.EditText.Text;
                if (IsValidLength(text))
                {
                    editTextLayout.ErrorEnabled = false;
                    editTextLayout.Enabled = false;
                 
                    if (await SaveKeyIfValidLengthThenEnsureKeyValid(text))
                    {
                        // The key has already been saved as valid, so the recheck in ShowDialog
                        // succeeds after this close.
                        dialogHelper.DismissAction();
                    }
                    else
                    {
                        editTextLayout.Enabled = true;
                        editTextLayout.Error = DialogKeyFragment.InvalidKey;
                    }
                }
                else
                {
                    // A key of the wrong length, or one containing a space, shows the error but
                    // leaves the field enabled for more typing.
                    editTextLayout.Error = DialogKeyFragment.InvalidKey;
                }
            };
            view.FindViewById<Button>(Resource.Id.button_key_enable_api).Click += (s, e) => PlatformUtilities.LaunchUrl("https://assets.example/public/yapi.html", false);
            ImageHelper.LoadBackdropNoPlaceHolder(view.FindViewById<ImageView>(Resource.Id.image_help_list_item3a), "https://assets.example/public/image3a.jpg", activity);
            ImageHelper.LoadBackdropNoPlaceHolder(view.FindViewById<ImageView>(Resource.Id.image_help_list_item3b), "https://assets.example/public/image3b.jpg", activity);

            // Comparing to true maps both null and false to false, so only the Save button counts
            // as an intent to save.
            return (await dialogHelper.Show(view, string.Empty, "Save", string.Empty, AppResource.String.button_cancel, null)) == true;
        }

        /// <summary>
        /// Keys of the wrong length return false without touching settings. For any other key, the
        /// method stores it, sets IsUserYouTubeKeyValid from the remote result code, and saves. For
        /// example, a 39-character key that gets a non-success code, with storeAttemptCount true,
        /// moves the attempt count from 0 to 1 and returns false.
        /// </summary>
        private static async Task<bool> SaveKeyIfValidLengthThenEnsureKeyValid(string key, bool storeAttemptCount = false)
        {
            if (IsValidLength(key))
            {
                AppSettingsData data = AppSettingsData.Store.Instance;
                // The key is stored even when it fails, which lets ShowDialogIfNeeded recheck it
                // on a later search.
                data.UserYouTubeKey = key;
                data.IsUserYouTubeKeyValid = (await AzureHelper.HttpGetAzureFunction("keyupload", string.Empty, key)).Code == ResultCode.Success;
                if (storeAttemptCount && !data.IsUserYouTubeKeyValid)
                {
                    data.UserYouTubeKeyAttemptCount++;
                }

                await AppSettingsData.Store.SaveAsync();
                return data.IsUserYouTubeKeyValid;
            }

            return false;
        }

        private static bool IsValidLength(string key)
        {
            // A null key gives false through the null-conditional comparison, and the
            // short-circuit means Contains is never called on null.
            return (key?.Length == DialogKeyFragment.ValidKeyLength) && !key.Contains(" ", StringComparison.Ordinal);
        }
    }
}
