#define DEBUG
using System;
using System.Net;
using System.Threading.Tasks;
#if DEBUG
#endif

namespace Music
{
    public class MicrosoftAuthManager : AuthManager
    {
        public static readonly MicrosoftAuthManager Instance = new MicrosoftAuthManager();

        public override SignedInAccount Account
        {
            get => AppSettingsData.Store.Instance.MicrosoftAccount;
            protected set => AppSettingsData.Store.Instance.MicrosoftAccount = value;
        }

        protected override string AzureStorageSyncUserId
        {
            get
            {
                string msUserId = (Account?.User as MicrosoftUser)?.id;
                if (!string.IsNullOrEmpty(msUserId))
                {
                    return $"microsoft-{msUserId}";
                }
                return string.Empty;
            }
        }

        public override string GetDisplayNameOrNull()
        {
            String displayName = string.Empty;
            if (Account?.User is MicrosoftUser user)
            {
                displayName = user.userPrincipalName;
                if (string.IsNullOrEmpty(displayName)) { displayName = user.displayName; }
            }

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            return null;
        }

        protected override string RedirectUrl { get; } = "info.bralabex.20863://auth";

        protected override string Scope => "files.readwrite.all offline_access User.Read";

        protected override string AuthCodeGetUrl => "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";

        protected override string RedeemAccessTokenPostUrl => "https://login.microsoftonline.com/common/oauth2/v2.0/token";

        protected override string ClientId => AppSettingsData.Store.Instance.AppConfig.MicrosoftAppId;

        protected override string ClientSecret => AppSettingsData.Store.Instance.AppConfig.MicrosoftClientSecret;

        protected override string ResponseType => ResponseTypeCode;

        protected override Func<CollectionSongItem, bool> CollectionSongPredicate { get; } = static k => k.Data is OneDriveSong;

        protected override async Task<OperationResult<object>> GetUser(string accessToken)
        {
            var request = new HttpHelper.HttpRequest("https://graph.microsoft.com/v1.0/me", "GET",
                                                     new() { { "Authorization", $"bearer {accessToken}" } });
            ResultCode resultCode = ResultCode.Error;
            MicrosoftUser user = null;
            var httpRespnose = await HttpHelper.HttpGet(request, "AuthManager").ConfigureAwait(false);
            if (httpRespnose.Code != ResultCode.Success)
            {
                resultCode = httpRespnose.Code;
            }
            else if (!string.IsNullOrEmpty(httpRespnose.Result))
            {
                var msUser = CommonUtilities.ReadToObject<MicrosoftUser>(httpRespnose.Result);
                if (msUser != null)
                {
                    resultCode = ResultCode.Success;
                    user = msUser;
                    Logger.ShowDebugToast($@"Microsoft account: {user.id}");
                }
            }
            return new OperationResult<object>(resultCode, user);
        }
    }
}
