/*
 * Lets the user pick a sign-in provider and returns the chosen SignInType. It returns None when
 * the dialog closes without a pick or when no current activity is running. Each provider row
 * stores its type in the captured local and dismisses the dialog. The positive button instead
 * opens the privacy policy page.
 */
using System.Threading.Tasks;
using Android.Views;

namespace Music.D
{
    public static class DialogSignInFragment
    {
        public static async Task<SignInType> ShowDialog()
        {
            DialogHelper dialogHelper;
            var resultSignInType = SignInType.None;

            if (ActivityBase.TryGetIfCurrentAndRunning("DialogSignInFragment", out ActivityBase activity))
            {
                dialogHelper = new DialogHelper(activity);
                View view = View.Inflate(activity, Resource.Layout.DialogSignIn, null);

                var googleLayout = view.FindViewById<View>(Resource.Id.google_signIn);
                // The Google row is hidden, so its click handler cannot fire from the UI, and only
                // Microsoft and Dropbox can be chosen.
                googleLayout.Visibility = ViewStates.Gone;

                googleLayout.Click += (s, e) =>
                {
                    resultSignInType = SignInType.Google;
                    dialogHelper.DismissAction();
                };

                view.FindViewById<View>(Resource.Id.microsoft_signIn).Click += (s, e) =>
                {
                    resultSignInType = SignInType.Microsoft;
                    dialogHelper.DismissAction();
                };

                view.FindViewById<View>(Resource.Id.dropbox_signIn).Click += (s, e) =>
                {
                    resultSignInType = SignInType.Dropbox;
                    dialogHelper.DismissAction();
                };

                var dialogResult = await dialogHelper.Show(
                    view,
                    string.Empty,
                    AppResource.String.privacy_policy,
                    string.Empty,
                    AppResource.String.button_later);

                // The positive button is the privacy policy button. In that case the result stays
                // None.
                if (dialogResult == true)
                {
                    string privacyUrl = "https://site.example/privacy.html";
                    if (string.IsNullOrEmpty(privacyUrl))
                    {
                        privacyUrl = AppSettingsData.Store.Instance.AppConfig.StoreUrl;
                    }

                    PlatformUtilities.LaunchUrl(privacyUrl);
                }
            }

            // Read after the dialog has closed, so it holds the provider whose row was clicked.
            return resultSignInType;
        }
    }
}
