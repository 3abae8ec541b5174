/*
 * Implements the Dropbox sign-in flavour of AuthManager, supplying the endpoints, scopes, client
 * credentials and response type that the shared OAuth code uses. The signed-in account lives in
 * the app settings store, not in this object. After a token is redeemed, GetUser calls the
 * current-account endpoint and turns the JSON into a DropboxUser. That user then supplies the
 * display name and the storage sync user id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    //https://www.dropbox.com/developers/documentation/http/documentation#users-get_current_account
    public class DropboxUser
    {
        /// <summary>
        /// Lower-case names mirror the JSON fields of the account response that GetUser
        /// deserializes into this type.
        /// </summary>
        public string account_id { get; set; }

        public Name name { get; set; }

        public string email { get; set; }

        public override string ToString()
        {
            // For example, with no name object this gives "id;;email".
            return $"{account_id};{name?.display_name};{email}";
        }
    }

    public class Name
    {
        public string display_name { get; set; }
    }

    public class DropboxAuthManager : AuthManager
    {
        public static readonly DropboxAuthManager Instance = new DropboxAuthManager();

        public override SignedInAccount? Account
        {
            get
            {
                return AppSettingsData.Store.Instance.DropboxAccount;
            }
            protected set
            {
                AppSettingsData.Store.Instance.DropboxAccount = value;
            }
        }

        protected override string AzureStorageSyncUserId
        {
            get
            {
                // Yields "dropbox-" plus the account id; with no account, a non-Dropbox user, or
                // an empty id, it is the empty string.
                string? userId = (Account?.User as DropboxUser)?.account_id;
                if (!string.IsNullOrEmpty(userId))
                {
                    return $"dropbox-{userId}";
                }
                return string.Empty;
            }
        }

        protected override string Scope => "account_info.read files.metadata.read files.content.read files.content.write";

        protected override string AuthCodeGetUrl => "https://www.dropbox.com/oauth2/authorize";

        protected override string RedeemAccessTokenPostUrl => "https://www.dropbox.com/oauth2/token";

        protected override string RedirectUrl => "https://bralabex.example/auth";

        protected override string ClientId => AppSettingsData.Store.Instance.AppConfig.DropboxClientId;

        protected override string ClientSecret => AppSettingsData.Store.Instance.AppConfig.DropboxClientSecret;

        protected override string ResponseType => ResponseTypeCode;

        /// <summary>
        /// Prefers the email and falls back to the display name; returns null when both are empty
        /// or the stored user is not a DropboxUser.
        /// </summary>
        public override string? GetDisplayNameOrNull()
        {
            string displayName = string.Empty;
            if (Account?.User is DropboxUser user)
            {
                displayName = user.email;
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = user.name?.display_name;
                }
            }
            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }
            return null;
        }

        /// <summary>
        /// Sends a POST with the bearer token. A failed request passes its result code through. An
        /// empty body or JSON that cannot be parsed gives Error with a null user. Success is
        /// reported only when a user object was actually parsed.
        /// </summary>
        protected override async Task<OperationResult<object>> GetUser(string accessToken)
        {
            var request = new HttpHelper.HttpRequest("https://api.dropboxapi.com/2/users/get_current_account", "POST", new Dictionary<string, string>()
            {
                { "Authorization", "Bearer " + accessToken },
            });

            ResultCode resultCode = ResultCode.Error;
            DropboxUser? user = null;

            OperationResult<string?> result = await HttpHelper.HttpGet(request, "AuthManager").ConfigureAwait(false);
            if (result.Code != ResultCode.Success) { resultCode = result.Code; }
            else if (!string.IsNullOrEmpty(result.Result))
            {
                DropboxUser? newUser = CommonUtilities.ReadToObject<DropboxUser>(result.Result);
                if (newUser != null)
                {
                    resultCode = ResultCode.Success;
                    user = newUser;
                    Logger.ShowDebugToast("Dropbox account: " + user.account_id);
                }
            }

            return new OperationResult<object>(resultCode, user);
        }

        protected override string GetState()
        {
            return "info.bralabex.20863";
        }

        /// <summary>
        /// Marks collection songs whose data is a DropboxSong as belonging to this provider.
        /// </summary>
        protected override Func<CollectionSongItem, bool> CollectionSongPredicate { get; } = k => k.Data is DropboxSong;
    }
}
