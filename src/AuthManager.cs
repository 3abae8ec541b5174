/*
 * Implements a shared OAuth 2.0 sign-in flow for per-provider subclasses, with static helpers that
 * fan out across the Google, Microsoft and Dropbox singletons. GetAccessToken returns the stored
 * token while it is unexpired. Otherwise it redeems the refresh token, or it opens the browser
 * with a random state and waits on authCodeTask until ResumeWithURL passes the redirect to the
 * matching instance's Resume. Each redeemed token goes through GetAuthTokenJson and
 * ProcessAndStoreAccessToken, which fill the subclass's Account, save app settings and raise
 * SignInOutChanged on first sign-in. Invalidation and sign-out clear Account in the same way, so
 * listeners see every change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Music.D;

namespace Music
{
    /// <summary>
    /// Subclasses supply the endpoints, credentials and storage for Account, and the base class
    /// holds the per-instance pending sign-in state.
    /// </summary>
    public abstract class AuthManager
    {
        /// <summary>
        /// With "code" the redirect carries an authorization code that is redeemed by POST. With
        /// "token" the redirect carries the access token itself, which is stored with an
        /// int.MaxValue expiry and no refresh token.
        /// </summary>
        public const string ResponseTypeCode = "code";
        public const string ResponseTypeToken = "token";

        /// <summary>
        /// Placeholders are filled in order by GetAuthCodeGetUrl: response type, client id, scope,
        /// redirect, state, each escaped with Uri.EscapeDataString.
        /// </summary>
        private const string AuthCodeGetUrlParams = "response_type={0}&client_id={1}&scope={2}&redirect_uri={3}&state={4}&token_access_type=offline";
        private const string RedeemAccessAuthTokenPostContent = "grant_type=authorization_code&client_id={0}&redirect_uri={1}&code={2}&client_secret={3}";
        /// <summary>
        /// Unlike the code redemption body, the refresh body sends no client secret.
        /// </summary>
        private const string RedeemAccessRefreshTokenPostContent = "grant_type=refresh_token&client_id={0}&redirect_uri={1}&refresh_token={2}";

        /// <summary>
        /// Static, so it is shared by all providers: concurrent EnsureAuth(fromUser: true) calls
        /// await one dialog and share its result until the UI-thread continuation resets the field.
        /// </summary>
        private static Task<bool> ensureAuthFromUserTask = null;
        /// <summary>
        /// Completed by Resume with the code or token, or with an empty string by ResumeWithoutURL
        /// or by a newer sign-in request, which GetAccessToken treats as cancelled.
        /// </summary>
        private TaskCompletionSource<string> authCodeTask = null;
        /// <summary>
        /// State sent in the most recent auth URL; Resume ignores any redirect that lacks it and
        /// clears it once a code or token is read.
        /// </summary>
        private string pendingState = null;

        public abstract SignedInAccount Account { get; protected set; }
        protected abstract string AzureStorageSyncUserId { get; }
        protected abstract string Scope { get; }
        protected abstract string AuthCodeGetUrl { get; }
        protected abstract string RedeemAccessTokenPostUrl { get; }
        protected abstract string RedirectUrl { get; }
        protected abstract string ClientId { get; }
        protected abstract string ClientSecret { get; }
        protected abstract string ResponseType { get; }
        /// <summary>
        /// Selects this provider's songs, which sign-out removes from the collection.
        /// </summary>
        protected abstract Func<CollectionSongItem, bool> CollectionSongPredicate { get; }

        public abstract string GetDisplayNameOrNull();

        /// <summary>
        /// Called only while Account.User is null, and a successful result is stored there.
        /// </summary>
        protected abstract Task<OperationResult<object>> GetUser(string accessToken);

        public event EventHandler SignInOutChanged;

        /// <summary>
        /// Routes by the song's implementation type to the owning provider; any other song kind
        /// returns false without checking the code.
        /// </summary>
        public static async Task<bool> InvalidateIfUnauthorized_401WithConnectivity_NonUI_Save(SongItem song, ResultCode code, string caller)
        {
            if (song.SongItemImpl is GoogleDriveSongItemImpl)
                return await GoogleAuthManager.Instance.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(code, caller);

            if (song.SongItemImpl is OneDriveSongItemImpl)
                return await MicrosoftAuthManager.Instance.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(code, caller);

            if (song.SongItemImpl is DropboxSongItemImpl)
                return await DropboxAuthManager.Instance.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(code, caller);

            return false;
        }

        /// <summary>
        /// Checks only that an account object exists; its access token may already be expired.
        /// </summary>
        public static bool IsAnySignedIn()
        {
            return GoogleAuthManager.Instance.Account != null ||
                   MicrosoftAuthManager.Instance.Account != null ||
                   DropboxAuthManager.Instance.Account != null;
        }

        /// <summary>
        /// True adds the handler to all three providers, false removes it from all three.
        /// </summary>
        public static void RegisterAnySignInOutChanged(EventHandler handler, bool registeredOrUnregistered)
        {
            if (registeredOrUnregistered)
            {
                GoogleAuthManager.Instance.SignInOutChanged += handler;
                MicrosoftAuthManager.Instance.SignInOutChanged += handler;
                DropboxAuthManager.Instance.SignInOutChanged += handler;
            }
            else
            {
                GoogleAuthManager.Instance.SignInOutChanged -= handler;
                MicrosoftAuthManager.Instance.SignInOutChanged -= handler;
                DropboxAuthManager.Instance.SignInOutChanged -= handler;
            }
        }

        /// <summary>
        /// Lazily yields providers in the fixed order Google, Microsoft, Dropbox, skipping any with
        /// an empty sync id, then the device id with an empty account name if requested.
        /// </summary>
        public static IEnumerable<(string userId, string accountName)> GetUserIds(bool includeAnonymousSync)
        {
            string userId = GoogleAuthManager.Instance.AzureStorageSyncUserId;

            if (!string.IsNullOrEmpty(userId))
                yield return (userId, GoogleAuthManager.Instance.Account?.ToString());

            userId = MicrosoftAuthManager.Instance.AzureStorageSyncUserId;

            if (!string.IsNullOrEmpty(userId))
                yield return (userId, MicrosoftAuthManager.Instance.Account?.ToString());

            userId = DropboxAuthManager.Instance.AzureStorageSyncUserId;

            if (!string.IsNullOrEmpty(userId))
                yield return (userId, DropboxAuthManager.Instance.Account?.ToString());

            if (includeAnonymousSync)
            {
                userId = PlatformUtilities.GetDeviceId();

                if (!string.IsNullOrEmpty(userId))
                    yield return (userId, string.Empty);
            }
        }

        /// <summary>
        /// Returns true at once if any provider already has a sync user id; otherwise only a
        /// user-initiated call shows the sign-in dialog.
        /// </summary>
        public static async Task<bool> EnsureAuth(bool fromUser)
        {
            // No user check or auth needed.
            foreach ((string userId, _) in GetUserIds(includeAnonymousSync: false))
                return true;

            // Background callers never prompt.
            if (!fromUser)
                return false;

            // Joins a dialog already in progress instead of opening a second one.
            if (ensureAuthFromUserTask != null)
                return await ensureAuthFromUserTask;

            // A dialog result other than the three provider types leaves accessToken empty, so the
            // result is false.
            async Task<bool> ensureAuthFromUser()
            {
                string accessToken = string.Empty;

                SignInType signInType = await DialogSignInFragment.ShowDialog();

                if (signInType == SignInType.Google)
                {
                    OperationResult<string> result = await GoogleAuthManager.Instance.GetAccessToken(fromUser: true);
                    accessToken = result.Result;
                }

                else if (signInType == SignInType.Microsoft)
                {
                    OperationResult<string> result = await MicrosoftAuthManager.Instance.GetAccessToken(fromUser: true);
                    accessToken = result.Result;
                }

                else if (signInType == SignInType.Dropbox)
                {
                    OperationResult<string> result = await DropboxAuthManager.Instance.GetAccessToken(fromUser: true);
                    accessToken = result.Result;
                }

                return !string.IsNullOrEmpty(accessToken);
            }

            // Stored before awaiting so re-entrant calls during the dialog find it.
            ensureAuthFromUserTask = ensureAuthFromUser();

            // Cleared on the UI thread after completion so a later call can prompt again.
            CommonUtilities.ContinueWithUIThread(ensureAuthFromUserTask, t => { ensureAuthFromUserTask = null; });

            return await ensureAuthFromUserTask;
        }

        /// <summary>
        /// Completes every pending browser sign-in with an empty string, which makes the waiting
        /// GetAccessToken return Error without posting.
        /// </summary>
        public static void ResumeWithoutURL()
        {
            GoogleAuthManager.Instance.authCodeTask?.TrySetResult(string.Empty);
            GoogleAuthManager.Instance.authCodeTask = null;

            MicrosoftAuthManager.Instance.authCodeTask?.TrySetResult(string.Empty);
            MicrosoftAuthManager.Instance.authCodeTask = null;

            DropboxAuthManager.Instance.authCodeTask?.TrySetResult(string.Empty);
            DropboxAuthManager.Instance.authCodeTask = null;
        }

        /// <summary>
        /// Accepts only URLs with the app's scheme that contain "auth", then offers them to
        /// providers in order until one's Resume claims it. True is returned only when the Dropbox
        /// instance claims it.
        /// </summary>
        public static bool ResumeWithURL(Uri url)
        {
            string urlString = url.ToString();

            if (!CommonUtilities.EqualsIgnoreCase("info.bralabex.20863", url.Scheme)
                || !urlString.Contains("auth", StringComparison.Ordinal))
            {
                return false;
            }

            if (GoogleAuthManager.Instance.Resume(urlString))
                return false;

            if (MicrosoftAuthManager.Instance.Resume(urlString))
                return false;

            if (DropboxAuthManager.Instance.Resume(urlString))
                return true;

            return false;
        }

        /// <summary>
        /// Order of preference: the unexpired stored token, then refresh-token redemption, then
        /// interactive sign-in if fromUser. Expiry is compared as UTC ticks, so a token stored as
        /// valid for 3600 seconds is reused until an hour after it was stored.
        /// </summary>
        public async Task<OperationResult<string>> GetAccessToken(bool fromUser)
        {
            string currentAccessToken = Account?.AccessToken;

            if (!string.IsNullOrEmpty(currentAccessToken) && new DateTimeOffset(Account.AccessTokenExpirationTimeUtcTicks, TimeSpan.Zero) > DateTimeOffset.UtcNow)
                return new OperationResult<string>(ResultCode.Success, currentAccessToken, string.Empty);

            // Without a client id no request can be built, so it fails before touching any pending
            // state.
            if (string.IsNullOrEmpty(ClientId))
            {
                Logger.LogDebugUnexpectedError(nameof(GetAccessToken), "AppConfigClientIdNull");
                return new OperationResult<string>(ResultCode.Error, string.Empty, string.Empty);
            }

            string postContent = string.Empty;
            string refreshToken = Account?.RefreshToken;

            // No refresh token so ask user to sign in.
            if (string.IsNullOrEmpty(refreshToken))
            {
                if (fromUser)
                {
                    // Releases any earlier waiter with an empty string before replacing it, so its
                    // caller does not wait forever.
                    authCodeTask?.TrySetResult(string.Empty);
                    var currentAuthCodeTask = new TaskCompletionSource<string>();
                    authCodeTask = currentAuthCodeTask;

                    // GetAuthCodeGetUrl also sets pendingState, so it must run before the redirect
                    // can arrive.
                    PlatformUtilities.LaunchUrl(GetAuthCodeGetUrl(), false);

                    // Clears the field only if it still refers to this wait, so a newer request's
                    // source is not dropped.
                    CommonUtilities.ContinueWithUIThread(currentAuthCodeTask.Task, t => { if (authCodeTask == currentAuthCodeTask) authCodeTask = null; });

                    string authCode = await currentAuthCodeTask.Task;

                    if (!string.IsNullOrEmpty(authCode))
                    {
                        // In the code flow the value still has to be redeemed; in the token flow
                        // it already is the access token.
                        if (ResponseType == ResponseTypeCode)
                        {
                            postContent = string.Format(CultureInfo.InvariantCulture, RedeemAccessAuthTokenPostContent,
                                Uri.EscapeDataString(ClientId), Uri.EscapeDataString(RedirectUrl), Uri.EscapeDataString(authCode), Uri.EscapeDataString(ClientSecret));
                        }
                        else
                        {
                            // An expiry of int.MaxValue seconds (about 68 years) keeps the token
                            // cached until invalidation clears the account.
                            var token = new AuthTokenJson
                            {
                                access_token = authCode,
                                expires_in = int.MaxValue,
                                refresh_token = string.Empty
                            };

                            return await ProcessAndStoreAccessToken(token);
                        }
                    }
                }
            }
            else // Use refresh token.
            {
                postContent = string.Format(CultureInfo.InvariantCulture, RedeemAccessRefreshTokenPostContent,
                    Uri.EscapeDataString(ClientId), Uri.EscapeDataString(RedirectUrl), Uri.EscapeDataString(refreshToken));
            }

            var accessResultCode = ResultCode.Error;
            string accessToken = string.Empty;

            // postContent stays empty when the user cancelled or fromUser is false without a
            // refresh token, which yields Error with an empty token.
            if (!string.IsNullOrEmpty(postContent))
            {
                OperationResult<string> tokenResult = await GetAndStoreAccessToken(postContent);

                if (tokenResult.Code != ResultCode.Success)
                {
                    accessResultCode = tokenResult.Code;

                    // Use current one and ignore refresh token problem.
                    if ((tokenResult.Code == ResultCode.BadRequest_400 || tokenResult.Code == ResultCode.Unauthorized_401) &&
                        !string.IsNullOrEmpty(refreshToken) && !string.IsNullOrEmpty(currentAccessToken))
                    {
                        accessResultCode = ResultCode.Success;
                        accessToken = currentAccessToken;

                        if (tokenResult.Code == ResultCode.Unauthorized_401)
                        {
                            // Force a 401.
                            accessToken = "UnauthorizedToken";
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(tokenResult.Result))
                {
                    accessResultCode = ResultCode.Success;
                    accessToken = tokenResult.Result;
                }
            }

            return new OperationResult<string>(accessResultCode, accessToken, string.Empty);
        }

        /// <summary>
        /// Acts as a toggle. When signed out, it runs interactive token acquisition, logs the
        /// outcome, then syncs or shows an error. When signed in, it asks for confirmation first.
        /// </summary>
        public async Task SignInOut()
        {
            if (Account == null)
            {
                bool accessSuccess = !string.IsNullOrEmpty((await GetAccessToken(true)).Result);

                string accountType = GetType().Name;

                Logger.LogEvent(nameof(AuthManager),
                                ("Type", accountType),
                                (accountType, accessSuccess.ToString(CultureInfo.InvariantCulture)));

                if (accessSuccess)
                    await ContentRefresher.Instance.SyncCollectionAndCloudAfterMainSignIn_InvalidateViews();
                else
                    await UIManager.ShowRetailMessageBox(AppResource.String.message_generic_error, string.Empty, false);
            }
            else
            {
                var signOut = await UIManager.ShowRetailMessageBox(AppResource.String.message_sign_out, string.Empty, string.Empty, AppResource.String.button_sign_out, AppResource.String.button_cancel);

                // A false result from the message box is what triggers sign-out.
                if (signOut == false)
                {
                    Account = null;

                    // Saved before the event so listeners read the persisted signed-out state.
                    await AppSettingsData.Store.SaveAsync();

                    SignInOutChanged?.Invoke(this, EventArgs.Empty);

                    // Removes this provider's songs from the local collection only, with
                    // DoNotDelete for the storage-provider option and flags that skip sync,
                    // unsynced-song registration and undo.
                    CollectionData.Store.Instance.DeleteFromCollection_Save(CollectionSongPredicate, DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotSync | SaveOption.DoNotRegisterUnsyncedSong | SaveOption.DoNotCreateUndo);
                }
            }
        }

        /// <summary>
        /// Returns true only when the code is 401 and the account was actually cleared.
        /// </summary>
        public async Task<bool> InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(ResultCode code, string caller)
        {
            bool success = code == ResultCode.Unauthorized_401;

            if (success)
                success = await Invalidate_WithConnectivity_NonUI_Save(caller);

            return success;
        }

        /// <summary>
        /// Matches only a 403 whose error body contains "insufficientPermissions" in any case.
        /// Clearing the account means the next GetAccessToken has no refresh token and needs
        /// interactive sign-in.
        /// </summary>
        public async Task<bool> InvalidateIfForbidden_403_InsufficientPermission_WithConnectivity_NonUI_Save<T>(OperationResult<T> result, string caller)
        {
            bool success = result.Code == ResultCode.Forbidden_403 && result.OptionalErrorResponse != null && CommonUtilities.ContainsIgnoreCase(result.OptionalErrorResponse, "insufficientPermissions");

            if (success)
                success = await Invalidate_WithConnectivity_NonUI_Save(caller);

            return success;
        }

        /// <summary>
        /// The class-name prefix is how Resume tells which provider a redirect belongs to.
        /// </summary>
        protected virtual string GetState()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Clears the account only when online, so failures while offline do not sign the user out.
        /// The change runs on the UI thread, and the awaited tcs returns only after the save and
        /// the event.
        /// </summary>
        private async Task<bool> Invalidate_WithConnectivity_NonUI_Save(string caller)
        {
            var connectivity = await ConnectivityHelper.Instance.GetConnectivityState(true);

            if (connectivity == ConnectivityState.Online)
            {
                var tcs = new TaskCompletionSource<bool>();

                UIManager.InvokeUIAsync(async () =>
                {
                    Account = null;

                    await AppSettingsData.Store.SaveAsync();

                    SignInOutChanged?.Invoke(this, EventArgs.Empty);

                    tcs.SetResult(true);
                });

                return await tcs.Task;
            }

            Logger.LogEvent(nameof(AuthManager), ("InvalidateAccount", $"{GetType().Name} {connectivity} {caller}"));
            return false;
        }

        /// <summary>
        /// Errors from the HTTP or JSON step pass through with an empty token; otherwise the parsed
        /// token is stored.
        /// </summary>
        private async Task<OperationResult<string>> GetAndStoreAccessToken(string postContent)
        {
            OperationResult<AuthTokenJson> jsonResult = await GetAuthTokenJson(postContent);

            if (jsonResult.Code != ResultCode.Success)
                return new OperationResult<string>(jsonResult.Code, string.Empty, string.Empty);

            return await ProcessAndStoreAccessToken(jsonResult.Result);
        }

        /// <summary>
        /// Creates the account on first sign-in and keeps the existing refresh token when a
        /// response has none. For example, expires_in 3600 stores now plus one hour in UTC ticks.
        /// The event fires only when the account was newly created.
        /// </summary>
        private async Task<OperationResult<string>> ProcessAndStoreAccessToken(AuthTokenJson token)
        {
            bool initAccount = Account == null;

            if (initAccount)
                Account = new SignedInAccount();

            if (!string.IsNullOrEmpty(token.refresh_token))
                Account.RefreshToken = token.refresh_token;

            if (Account.User == null)
            {
                // On failure User stays null, so the next token redemption retries the fetch.
                OperationResult<object> user = await GetUser(token.access_token);

                if (user.Code == ResultCode.Success)
                    Account.User = user.Result;
            }

            if (!string.IsNullOrEmpty(token.access_token))
            {
                Account.AccessToken = token.access_token;
                Account.AccessTokenExpirationTimeUtcTicks = DateTimeOffset.UtcNow.AddSeconds(token.expires_in).UtcTicks;
            }

            await AppSettingsData.Store.SaveAsync();

            if (initAccount)
                SignInOutChanged?.Invoke(this, EventArgs.Empty);

            return new OperationResult<string>(string.IsNullOrEmpty(token.access_token) ? ResultCode.Error : ResultCode.Success,
                                               token.access_token, string.Empty);
        }

        /// <summary>
        /// Returns Error when a successful response cannot be parsed into AuthTokenJson.
        /// ConfigureAwait(false) lets the continuation, and the later account updates, run off the
        /// calling context.
        /// </summary>
        private async Task<OperationResult<AuthTokenJson>> GetAuthTokenJson(string postContent)
        {
            var resultCode = ResultCode.Error;
            AuthTokenJson jsonObject = null;

            OperationResult<string> result = await HttpHelper.HttpPost(
                new HttpHelper.HttpRequest(RedeemAccessTokenPostUrl, "POST"), nameof(AuthManager),
                postContent, "application/x-www-form-urlencoded").ConfigureAwait(false);

            if (result.Code == ResultCode.Success)
            {
                jsonObject = CommonUtilities.ReadToObject<AuthTokenJson>(result.Result);

                if (jsonObject != null)
                    resultCode = ResultCode.Success;
            }
            else
            {
                resultCode = result.Code;
            }

            return new OperationResult<AuthTokenJson>(resultCode, jsonObject, string.Empty);
        }

        /// <summary>
        /// Returns true whenever the URL carries this provider's state prefix, even if the full
        /// state does not match or no value is found, so later providers are not asked.
        /// </summary>
        private bool Resume(string url)
        {
            if (!CommonUtilities.ContainsIgnoreCase(url, Uri.EscapeDataString(GetState())))
                return false;

            string expectedState = pendingState;

            // A stale or foreign state is consumed with no effect, and pendingState is kept.
            if (string.IsNullOrEmpty(expectedState) || !url.Contains(Uri.EscapeDataString(expectedState), StringComparison.Ordinal))
                return true;

            string tokenParam;

            if (ResponseType == ResponseTypeCode)
            {
                tokenParam = "code=";
            }
            else
            {
                tokenParam = "access_token=";
            }

            string codeOrToken = string.Empty;

            // Case-insensitive search; the value runs to the next '&' or the end and is then
            // unescaped, so "...&code=ab%2Fc&scope=x" gives "ab/c".
            int startIndex = url.IndexOf(tokenParam, StringComparison.OrdinalIgnoreCase);

            if (startIndex >= 0)
            {
                string restOfUrl = url.Substring(startIndex + tokenParam.Length);

                if (!string.IsNullOrEmpty(restOfUrl))
                {
                    int endIndex = restOfUrl.IndexOf('&', StringComparison.Ordinal);

                    if (endIndex >= 0)
                        codeOrToken = Uri.UnescapeDataString(restOfUrl.Substring(0, endIndex));
                    else
                        codeOrToken = Uri.UnescapeDataString(restOfUrl);
                }
            }

            if (!string.IsNullOrEmpty(codeOrToken))
            {
                pendingState = null;

                // A waiting GetAccessToken takes the value. Without one, for example after the app
                // was restarted mid sign-in, the value is redeemed or stored here in the
                // background.
                if (authCodeTask != null)
                {
                    authCodeTask.TrySetResult(codeOrToken);
                    authCodeTask = null;
                }
                else if (ResponseType == ResponseTypeCode)
                {
                    string postContent = string.Format(CultureInfo.InvariantCulture, RedeemAccessAuthTokenPostContent,
                        Uri.EscapeDataString(ClientId), Uri.EscapeDataString(RedirectUrl), Uri.EscapeDataString(codeOrToken), Uri.EscapeDataString(ClientSecret));

                    CommonUtilities.FireAndForget(GetAndStoreAccessToken(postContent));
                }
                else if (ResponseType == ResponseTypeToken)
                {
                    var token = new AuthTokenJson
                    {
                        access_token = codeOrToken,
                        expires_in = int.MaxValue,
                        refresh_token = string.Empty
                    };

                    CommonUtilities.FireAndForget(ProcessAndStoreAccessToken(token));
                }
            }

            return true;
        }

        /// <summary>
        /// Sixteen random bytes become 32 hex characters after the class name, such as
        /// "GoogleAuthManager-" plus the hex. Each call overwrites pendingState, so only the newest
        /// URL's redirect is accepted.
        /// </summary>
        private string GetAuthCodeGetUrl()
        {
            pendingState = GetState() + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

            return AuthCodeGetUrl + "?" + string.Format(CultureInfo.InvariantCulture, AuthCodeGetUrlParams,
                Uri.EscapeDataString(ResponseType), Uri.EscapeDataString(ClientId), Uri.EscapeDataString(Scope),
                Uri.EscapeDataString(RedirectUrl), Uri.EscapeDataString(pendingState));
        }
    }
}
