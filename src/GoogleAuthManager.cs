/*
 * Supplies the Google settings for the shared sign-in flow. The account is kept in the app
 * settings' GoogleAccount, and the code response type uses the client id and secret from app
 * config. The scope adds YouTube access when playlist sync is enabled. GetUser reads the Google
 * profile, and AzureStorageSyncUserId and GetDisplayNameOrNull are built from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{    
    public class GoogleAuthManager : AuthManager
    {
        /// <summary>
        /// Single instance used by the static AuthManager helpers.
        /// </summary>
        public static readonly GoogleAuthManager Instance = new GoogleAuthManager();

        public override SignedInAccount Account
        {
            get
            {
                return AppSettingsData.Store.Instance.GoogleAccount;
            }

            protected set
            {
                AppSettingsData.Store.Instance.GoogleAccount = value;
            }
        }

        /// <summary>
        /// The sync id is "google-" plus the profile id, and stays empty until GetUser succeeds, so
        /// GetUserIds skips this provider until then.
        /// </summary>
        protected override string AzureStorageSyncUserId
        {
            get
            {
                var id = (Account?.User as GoogleUser)?.id;

                if (!string.IsNullOrEmpty(id))
                    return "google-" + id;

                return string.Empty;
            }
        }

        protected override string Scope
        {
            get
            {
                // Read each time an auth URL is built, so the YouTube scope is requested only if
                // sync is enabled at sign-in.
                if (YouTubePlaylistSyncManager.IsEnabled())
                    return "profile email https://www.googleapis.com/auth/drive https://www.googleapis.com/auth/youtube";

                return "profile email https://www.googleapis.com/auth/drive";
            }
        }

        protected override string AuthCodeGetUrl
        {
            get { return "https://accounts.google.com/o/oauth2/v2/auth"; }
        }

        protected override string RedeemAccessTokenPostUrl
        {
            get { return "https://www.googleapis.com/oauth2/v4/token"; }
        }

        /// <summary>
        /// Its scheme matches the one ResumeWithURL requires, and it is also sent in the token
        /// redemption body.
        /// </summary>
        protected override string RedirectUrl { get; } = "info.bralabex.20863:/auth";

        protected override string ClientId
        {
            get { return AppSettingsData.Store.Instance.AppConfig.GoogleClientId; }
        }

        protected override string ClientSecret
        {
            get { return AppSettingsData.Store.Instance.AppConfig.GoogleClientSecret; }
        }

        protected override string ResponseType
        {
            get { return ResponseTypeCode; }
        }

        /// <summary>
        /// Sign-out removes collection entries whose data is a GoogleDriveSong.
        /// </summary>
        protected override Func<CollectionSongItem, bool> CollectionSongPredicate { get; } = (k) =>
        {
            return k.Data is GoogleDriveSong;
        };

        /// <summary>
        /// Prefers the email, falls back to the name, and returns null rather than an empty string
        /// when neither is set.
        /// </summary>
        public override string GetDisplayNameOrNull()
        {
            string name = string.Empty;
            var user = Account?.User as GoogleUser;

            if (user != null)
            {
                name = user.email;

                if (string.IsNullOrEmpty(name))
                    name = user.name;
            }

            if (!string.IsNullOrEmpty(name))
                return name;

            return null;
        }

        /// <summary>
        /// Sends the access token as a Bearer header. An HTTP failure passes its code through,
        /// while an empty or unparsable body gives Error with a null user.
        /// </summary>
        protected override async Task<OperationResult<object>> GetUser(string accessToken)
        {
            var request = new HttpHelper.HttpRequest("https://www.googleapis.com/oauth2/v1/userinfo", "GET", new Dictionary<string, string> { ["Authorization"] = "Bearer " + accessToken });
            var resultCode = ResultCode.Error;
            GoogleUser user = null;

            OperationResult<string> result = await HttpHelper.HttpGet(request, "AuthManager").ConfigureAwait(false);

            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else if (!string.IsNullOrEmpty(result.Result))
            {
                GoogleUser jsonObject = CommonUtilities.ReadToObject<GoogleUser>(result.Result);

                if (jsonObject != null)
                {
                    resultCode = ResultCode.Success;
                    user = jsonObject;

                    Logger.ShowDebugToast("Google account: " + user.id, useSnackbar: false);
                }
            }

            return new OperationResult<object>(resultCode, user, string.Empty);
        }
    }
}
