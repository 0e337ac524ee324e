/*
 * Wraps a remote account and purchase service. Each public method fills a request object from
 * IRequestBuilder, sends it through PutRequest to the Auth or Simplex base URL, and hands the
 * reply to ProcessResult. The protected transport wrappers turn client failures into
 * InvalidSessionException or ResponseException. ProcessResult turns any unsuccessful reply into an
 * exception, taking its text first from a per-operation code table, then from the general table,
 * through IRpcServiceLocalizer. Successful sign-in and registration replies store the access and
 * refresh tokens, and the social registration calls keep SocialLoginArgs until LogoutAsync. In the
 * sign-in paths, codes 603, and in some paths also 604 and 607, are handed back with TFARequired
 * set instead of being thrown.
 */
using Newtonsoft.Json;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RpcClient.Rpc.DataObjects;
using System.Runtime.CompilerServices;
using RpcClient.DataObjects;
using RpcClient.Rpc.RequestBuilding;

namespace RpcClient.Rpc
{
    /// <summary>
    /// Subclasses get the tokens, code tables and transport wrappers through protected members, and
    /// can override the virtual sign-in and logout methods.
    /// </summary>
    public class RpcService : IRpcService
    {
        protected readonly IRequestBuilder requestBuilder;
        protected readonly RpcBase.Client.IRestClient restClient;
        protected readonly IRpcServiceLocalizer localizer;
        /// <summary>
        /// Written only when a sign-in or registration reply reports Success; LogoutAsync does not
        /// reset it.
        /// </summary>
        protected string AccessToken { get; set; }
        protected string RefreshToken { get; set; }
        /// <summary>
        /// Set only by RegisterSocialAccountAsync and SocialRegisterAsync on success. LogoutAsync
        /// resets it to null in a finally block, so it is cleared even when the logout request
        /// throws.
        /// </summary>
        public SocialLoginArgs SocialLoginArgs { get; private set; }
        /// <summary>
        /// SocialRegisterAsync registers the new access token under this header name through
        /// ClientRpcModule.AddHeaderItem.
        /// </summary>
        protected readonly string headerSessionKey = "X-KS-SESSION";
        /// <summary>
        /// ConfirmOneTimePasswordRequet registers the new access token under this header name.
        /// </summary>
        protected readonly string headerOAuthKey = "X-KS-ACCESS-TOKEN";
        /// <summary>
        /// Each table maps a server result code to a pair: locText is the key passed to the
        /// localizer, and englishtText is the fallback text. ProcessResult checks this table after
        /// the operation's own table, so 500 and 502 get these texts unless the operation's table
        /// also lists them. Collection initializers call Add, so a repeated key would throw when
        /// the service is constructed.
        /// </summary>
        protected readonly IDictionary<int, (string locText, string englishtText)> messagesGeneral = new Dictionary<int, (string, string)>
        {
            { 500,      ("RpcGeneralServerError", "General server error") },
            { 502,      ("RpcNoRequiredArgument", "Required arguments not passed") }
        };

        /// <summary>
        /// ProcessResult throws InvalidSessionException for 503 before it reads any table. Calls
        /// that pass this table therefore get, on failure, only general-table texts or the generic
        /// error.
        /// </summary>
        protected readonly IDictionary<int, (string locText, string englishtText)> messagesSessionGeneral = new Dictionary<int, (string, string)>
        {
            { 503,      ("RpcInvalidSession", "Invalid session") },
        };

        /// <summary>
        /// Used only by RecoveryPasswordMailSendAsync.
        /// </summary>
        protected readonly IDictionary<int, (string locText, string englishtText)> messagesRecoveryPassword = new Dictionary<int, (string, string)>
        {
            { 302,      ("RpcInvalidPassword", "Invalid password") },
            { 307,      ("RpcInvalidToken", "Invalid token") },
            { 361,      ("RpcTooManyMails", "Too many requests") },
            { 504,      ("RpcEmailAddressIsInvalid", "The entered email address is invalid or can’t be used for registration. Please check the spelling or use another email.") },
        };

        /// <summary>
        /// Shared by the sign-in, confirmation, mail-code, status, guest and plain registration
        /// calls. Several codes share one localizer key, such as 302 and 301, or 313 and 999.
        /// Because this table is consulted first, its 502 and 504 texts take precedence over
        /// messagesGeneral for these calls.
        /// </summary>
        protected readonly IDictionary<int, (string locText, string englishtText)> messagesLogin = new Dictionary<int, (string, string)>
        {
            { 301,      ("RpcInvalidCredentials", "User has been already confirmed.") },
            { 302,      ("RpcInvalidCredentials", "Invalid user name or password") },
            { 303,      ("RpcLoginAttemptsLimitReached", "Login attempts limit reached") },
            { 307,      ("RpcInvalidToken", "Invalid token") },
            { 309,      ("RpcOverDeviceCount", "You have reached the maximum allowed amount of connected devices for your account. Remove unused devices in your User Office or get some more slots.") },
            { 310,      ("RpcUserAlreadyExists", "User already exists") },
            { 311,      ("RpcAccountRequiredConfirm", "User account requires confirmation") },
            { 312,      ("RpcPasswordCheckFailed", "Password security check failed") },
            { 313,      ("RpcAccountIsBanned", "This account is banned.\nPlease, contact support.\nsupport@service.example") },
            { 318,      ("RpcServiceAccessDenied", "Service access denied") },
            { 322,      ("RpcInvalidSocialToken", "Invalid social login token.") },
            { 323,      ("RpcWrongSocialEndpoint", "Wrong sign-in method. You may have registered and logged in using Facebook or Google account.Please log in now using the same method as you used before.") },
            { 385,      ("RpcWrongPasswordInputLimit", "You input the wrong password/sign-in code several times in a row. Please try again in %s minutes.") },
            { 403,      ("RpcSocialLoginRequiresRegistration", "Sign in social network error") },
            { 361,      ("RpcServiceIsUnavailable", "The service is currently unavailable. Please check your mailbox for details or contact our technical support at support@service.example") },
            { 502,      ("RpcError", "Invalid username, user doesn't exists OR KSTFA not enabled for user") },
            { 504,      ("RpcEmailAddressIsInvalid", "The entered email address is invalid or can’t be used for registration. Please check the spelling or use another email.") },
            { 604,      ("RpcInvalidTFAToken", "Invalid TFA token") },
            { 606,      ("RpcInvalidRecoveryKey", "Invalid recovery key") },
            { 607,      ("RpcTFABlocked", "The service is currently unavailable. Please check your mailbox for details or contact our technical support at support@service.example") },
            { 611,      ("RpcTokenInCacheError", "There is no token in cache storage!") },
            { 612,      ("RpcSuchTFADisabled", "Wrong sign-in method. Such TFA method is not enabled") },
            { 999,      ("RpcAccountIsBanned", "This account is banned.\nPlease, contact support.\nsupport@service.example") }
        };

        /// <summary>
        /// Used by RegisterAccountAsync, RegisterFastAccountAsync and SocialRegisterAsync.
        /// </summary>
        private readonly IDictionary<int, (string locText, string englishtText)> messagesRegisterAccount = new Dictionary<int, (string, string)>
        {
            { 310,      ("RpcUserAlreadyExists", "User already exists") },
            { 312,      ("RpcPasswordCheckFailed", "Password security check failed") },
            { 323,      ("RpcWrongSocialEndpoint", "Wrong sign-in method. You may have registered and logged in using Facebook or Google account.Please log in now using the same method as you used before.") },
            { 504,      ("RpcEmailAddressIsInvalid", "The entered email address is invalid or can’t be used for registration. Please check the spelling or use another email.") },
        };

        /// <summary>
        /// Used only by SendRestorePurchaseInfo; codes 5004 and 5005 give the same key and text.
        /// </summary>
        protected readonly IDictionary<int, (string locText, string englishtText)> messagesPurchases = new Dictionary<int, (string, string)>
        {
            { 5005,      ("RpcUnknownErrorWhenGetAddOn", "Something went wrong while getting the add-ons. Please contact our support at support@service.example") },
            { 5004,      ("RpcUnknownErrorWhenGetAddOn", "Something went wrong while getting the add-ons. Please contact our support at support@service.example") },

        };

        /// <summary>
        /// Keeps the request factory, transport client and localizer that every call below relies
        /// on; no request is sent here.
        /// </summary>
        public RpcService(IRequestBuilder requestBuilder, RpcBase.Client.IRestClient restClient, IRpcServiceLocalizer localizer)
        {
            this.requestBuilder = requestBuilder;
            this.restClient = restClient;
            this.localizer = localizer;
        }

        /// <summary>
        /// Password sign-in. On success it keeps both tokens, but unlike
        /// ConfirmOneTimePasswordRequet it registers no header.
        /// </summary>
        public virtual async Task<IResponseLogin> LoginPlainAsync(string login, string password, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestLogin>();
            request.Login = login;
            request.Password = password;
            // The second-factor fields are sent only when both arguments are given. For example,
            // TFAType 2 with TFAKeys null or "" sends neither field, and the call behaves as a
            // first-step sign-in.
            if (TFAType != -1 && !string.IsNullOrEmpty(TFAKeys))
            {
                request.TFAType = TFAType;
                request.TFAKey = TFAKeys;
            }

            // ResponseLoginTFA is used as the reply type because it carries TFAStatus, which the
            // failure branch reads.
            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
            }
            else
            {
                // These codes are returned to the caller instead of being thrown. TFAType becomes
                // the number of the first active entry, checked in the order Info1, Info2, Info3.
                // For example, Info1 inactive and Info2 active gives 2, and none active gives 0.
                if (result.Response == 603 || result.Response == 607)
                {
                    result.TFARequired = true;
                    result.TFAType = result.TFAStatus.Info1?.IsActive == true ? 1 :
                                     result.TFAStatus.Info2?.IsActive == true ? 2 :
                                     result.TFAStatus.Info3?.IsActive == true ? 3 : 0;
                    return result;
                }

                // Also returned without throwing, but TFAType keeps whatever value the reply
                // carried.
                if (result.Response == 604)
                {
                    result.TFARequired = true;
                    return result;
                }
            }

            // Reached on success, which returns the reply itself, or on any other failure code,
            // which throws a text looked up in messagesLogin and then messagesGeneral.
            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Refresh-token sign-in. Only 603 is intercepted here, so 604 or 607 reach ProcessResult
        /// and throw.
        /// </summary>
        public virtual async Task<IResponseLogin> LoginWithRefreshToken(string refreshToken, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestLoginWithRefresh>();
            request.RefreshToken = refreshToken;
            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
            }
            else
            {
                if (result.Response == 603)
                {
                    result.TFARequired = true;
                    // Unlike the other sign-in paths, Info3 is not checked: when neither Info1 nor
                    // Info2 is active the result is 3, never 0.
                    result.TFAType = result.TFAStatus.Info1?.IsActive == true ? 1 : result.TFAStatus.Info2?.IsActive == true ? 2 : 3;
                    return result;
                }
            }

            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Social sign-in uses the same second-factor handling as LoginPlainAsync. On success it
        /// stores the tokens but leaves the SocialLoginArgs property unchanged.
        /// </summary>
        public virtual async Task<IResponseLogin> LoginSocialAsync(SocialLoginArgs socialLoginArgs, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestSocialLogin>();
            request.OAuthParams = socialLoginArgs.Params;
            request.OAuthService = socialLoginArgs.Service;
            request.UserLogin = socialLoginArgs.Login;
            // Both fixed strings are sent with every social sign-in request, whatever the
            // arguments.
            request.GoogleApplicationId = "YOUR_GOOGLE_APPLICATION_ID";
            request.SocialLoginVersion = "2";
            if (TFAType != -1 && !string.IsNullOrEmpty(TFAKeys))
            {
                request.TFAType = TFAType;
                request.TFAKey = TFAKeys;
            }

            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token);
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
            }
            else
            {
                if (result.Response == 603 || result.Response == 607)
                {
                    result.TFARequired = true;
                    result.TFAType = result.TFAStatus.Info1?.IsActive == true ? 1 :
                                     result.TFAStatus.Info2?.IsActive == true ? 2 :
                                     result.TFAStatus.Info3?.IsActive == true ? 3 : 0;
                    return result;
                }

                if (result.Response == 604)
                {
                    result.TFARequired = true;
                    return result;
                }
            }

            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// ProcessResult returns the selector's value only when Success is true, so this method
        /// returns true and signals every failure as an exception.
        /// </summary>
        public async Task<bool> SendMailTFACode(string login, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestResencEMailCode>();
            request.Login = login;

            var result = await PutRequest<ResponseSendTFAMail>(BaseUrlKey.Auth, request, token);

            // Code 608 is checked before ProcessResult so it gets its own message; the inner
            // exception's message carries TimeInBlock converted to text.
            if (result.Response == 608)
                throw new ResponseException("Method is blocked", 608, new Exception(result.TimeInBlock?.ToString()));

            return ProcessResult(result, i => i.Success, messagesLogin);
        }

        /// <summary>
        /// Plain registration keeps no tokens and returns nothing. Success is silent, and failure
        /// throws with texts from messagesLogin, not messagesRegisterAccount.
        /// </summary>
        public async Task RegisterPlainAccountAsync(string login, string password, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestRegisterAccount>();
            request.Login = login;
            request.Password = password;
            request.IsAgreeTermsAndConditions = isAgreeTermsConditions;
            // The caller's opt-in is inverted for the negatively phrased field: true sends false,
            // and false sends true.
            request.DoNotReceiveMarketingEmails = !doReceiveEmails;

            var result = await PutRequest<ResponseRegisterAccount>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Social registration. Any failure, including 603, throws through ProcessResult, because
        /// no second-factor code is intercepted. On success it keeps the tokens and the arguments.
        /// </summary>
        public virtual async Task<IResponseLogin> RegisterSocialAccountAsync(SocialLoginArgs socialLoginArgs, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestRegisterSocialAccount>();
            request.UserLogin = socialLoginArgs.Login;
            request.OAuthParams = socialLoginArgs.Params;
            request.OAuthService = socialLoginArgs.Service;
            request.GoogleApplicationId = "YOUR_GOOGLE_APPLICATION_ID";
            request.DoNotReceiveMarketingEmails = !doReceiveEmails;
            request.SocialLoginVersion = "2";

            // The reply type here is ResponseLogin, not ResponseLoginTFA, so no TFAStatus is read.
            var result = await PutRequest<ResponseLogin>(BaseUrlKey.Auth, request, token);
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
                this.SocialLoginArgs = socialLoginArgs;
            }

            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Failures are described with messagesRecoveryPassword; on success nothing is returned.
        /// </summary>
        public async Task RecoveryPasswordMailSendAsync(string login, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestRecoveryPasswordMailSend>();
            request.Login = login;
            var result = await PutRequest<ResponseRecoveryPasswordMailSend>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesRecoveryPassword);
        }

        /// <summary>
        /// Returns the bare ResponseBase reply after ProcessResult has checked it.
        /// </summary>
        public async Task<IResponse> ConfirmAccountRequet(string login, string key, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestConfirmAccount>();
            request.Login = login;
            request.ConfirmKey = key;
            var result = await PutRequest<ResponseBase>(BaseUrlKey.Auth, request, token);
            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Only the general table applies, so any failure code other than 500 or 502 ends in the
        /// generic "Unknown server error".
        /// </summary>
        public async Task<IResponseUserInfo> GetUserInfo(CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestUserInfo>();
            var result = await PutRequest<ResponseAccountInfo>(BaseUrlKey.Auth, request, token);
            return ProcessResult(result, messagesGeneral);
        }

        /// <summary>
        /// ClearHeadersCache runs only after ProcessResult accepts the reply. When the request or
        /// the check throws, the header cache is left as is, but SocialLoginArgs is still reset.
        /// </summary>
        public virtual async Task LogoutAsync(CancellationToken token = default)
        {
            try
            {
                var request = requestBuilder.CreateRequest<RequestLogout>();
                var result = await PutRequest<ResponseLogout>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
                ProcessResult(result, messagesSessionGeneral);
                ClientRpcModule.ClearHeadersCache();
            }
            finally
            {
                SocialLoginArgs = null;
            }
        }

        /// <summary>
        /// Sent to the Simplex base URL with the purchase platform fixed to "Web".
        /// </summary>
        public async Task<IResponsePurchasesByServiceList> GetPurchasesByServiceListAsync(string service, string product, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestPurchasesByServiceList>();
            request.Service = service;
            request.Product = product;
            request.PurchasePlatform = "Web";
            // One specific product identifier sends 0; every other value, including null, sends 1.
            request.UpgradeMDLifretimeFlow = product == "passwarden_teams" ? 0 : 1;

            var result =
                await PutRequest<ResponsePurchasesByServiceList>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            return ProcessResult(result, messagesSessionGeneral);
        }

        public async Task<IResponse> SendPurchaseInfoAsync(string productIdentifier, string clientStoreId, int typeOfPurchase, string additionalInfo = "", CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestNewPurchase>();
            request.ClientStoreId = clientStoreId;
            request.PurchaseInfoId = productIdentifier;
            // The purchase type is sent as text, so 3 becomes "3".
            request.PurchaseType = typeOfPurchase.ToString();
            request.AdditionalInfo = additionalInfo;

            var result = await PutRequest<ResponseBase>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            return ProcessResult(result, messagesSessionGeneral);
        }

        /// <summary>
        /// The selector returns only the Tokens member of the reply, not the reply itself.
        /// </summary>
        public async Task<IAzureTokens> GetAzureTokens(CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestAzureTokens>();
            var result = await PutRequest<ResponseAzureTokens>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            return ProcessResult(result, i => i.Tokens, messagesGeneral);
        }

        /// <summary>
        /// The two caller tokens go into the purchase and subscription token fields; failures use
        /// messagesPurchases, then messagesGeneral.
        /// </summary>
        public async Task<IResponse> SendRestorePurchaseInfo(string microsoftPurchaseToken, string microsoftCollectionToken, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<SendRestorePurchaseInfo>();
            request.ClientPurchaseToken = microsoftPurchaseToken;
            request.ClientSubscriptionToken = microsoftCollectionToken;

            var result = await PutRequest<ResponseBase>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            return ProcessResult(result,  messagesPurchases);
        }

        /// <summary>
        /// Returns the whole banner reply after the general-table check.
        /// </summary>
        public async Task<IResponseGetSalesBanner> GetSalesBanner(CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestGetSalesBanner>();
            var result = await PutRequest<ResponseGetSalesBanner>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            return ProcessResult(result, messagesGeneral);
        }

        /// <summary>
        /// Both banner status calls discard the reply; only a failure, raised as an exception,
        /// reaches the caller.
        /// </summary>
        public async Task SendSalesBannerViewedStatus(string bannerId, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestSendSalesBannerViewedStatus>();
            request.Id = bannerId;
            var result = await PutRequest<ResponseBase>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesGeneral);
        }

        public async Task SendSalesBannerClickedStatus(string bannerId, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestSendSalesBannerClickedStatus>();
            request.Id = bannerId;
            var result = await PutRequest<ResponseBase>(BaseUrlKey.Simplex, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesGeneral);
        }

        /// <summary>
        /// Works like SendMailTFACode with a different request type: 608 throws with the block
        /// time, and any value returned is true.
        /// </summary>
        public async Task<bool> SendMailConfirmation(string login, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestsendMailConfirmation>();
            request.Login = login;

            var result = await PutRequest<ResponseSendTFAMail>(BaseUrlKey.Auth, request, token);

            if (result.Response == 608)
                throw new ResponseException("Method is blocked", 608, new Exception(result.TimeInBlock?.ToString()));

            return ProcessResult(result, i => i.Success, messagesLogin);
        }

        /// <summary>
        /// Full registration that sends the profile and secret question fields. It keeps no tokens
        /// and uses messagesRegisterAccount for failures.
        /// </summary>
        public async Task RegisterAccountAsync(
            string login, 
            string password, 
            string firstName, 
            string lastName,
            string secretQuestion, 
            string secretAnswer, 
            bool isAgreeTermsConditions, 
            bool doReceiveEmails, 
            CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestRegisterAccount>();
            request.Login = login;
            request.Password = password;
            request.FirstName = firstName;
            request.LastName = lastName;
            request.SecretQuestion = secretQuestion;
            request.SecretAnswer = secretAnswer;
            request.IsAgreeTermsAndConditions = isAgreeTermsConditions;
            request.DoNotReceiveMarketingEmails = !doReceiveEmails;

            var result = await PutRequest<ResponseRegisterAccount>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesRegisterAccount);
        }

        /// <summary>
        /// Fills only login, name, consent and marketing fields on the request; the result is
        /// checked against messagesRegisterAccount.
        /// </summary>
        public async Task RegisterFastAccountAsync(
            string login,
            string password,
            string firstName,
            string lastName,
            string secretQuestion,
            string secretAnswer,
            bool isAgreeTermsConditions,
            bool doReceiveEmails,
            CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestRegisterFastAccount>();
            request.Login = login;
            request.FirstName = firstName;
            request.LastName = lastName;
            request.IsAgreeTermsAndConditions = isAgreeTermsConditions;
            request.DoNotReceiveMarketingEmails = !doReceiveEmails;

            var result = await PutRequest<ResponseRegisterAccount>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);
            ProcessResult(result, messagesRegisterAccount);
        }

        /// <summary>
        /// Returns the user status reply, after mapping an extended error code onto Response and
        /// turning 385 and 616 into localized exceptions.
        /// </summary>
        public async Task<ResponseUserInfo.ResponseUserStatus> CheckUserStatusAsync(string login, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestUserStatus>();
            request.Login = login;
            var result = await PutRequest<ResponseUserInfo.ResponseUserStatus>(BaseUrlKey.Auth, request, token);

            // A zero Response with extended errors takes the first error's code. For example,
            // Response 0 and a first error with Code 385 become Response 385, which the next check
            // throws. With no extended errors, Response stays 0 and Success decides.
            if (result.Response == 0)
            {
                if (!string.IsNullOrEmpty(result.extendedAPIErrors?[0]?.Code.ToString()))
                    result.Response = int.Parse(result.extendedAPIErrors?[0]?.Code.ToString());
            }

            // Throws with the localized lockout text, filled with the first extended error's
            // ActivatesIn value.
            if (result.Response == 385)
                throw new ResponseException(localizer.GetLocalizedWithArg("S_WRONG_PASSWORD_IMPUT_LIMIT", result.extendedAPIErrors[0].ActivatesIn), 385);

            // 616 gets its own localized message instead of a table entry.
            if (result.Response == 616)
                throw new ResponseException(localizer.GetLocalized("S_FAST_LOGIN_SOCIAL_ERROR"), 616);

            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// A second social registration path that, unlike RegisterSocialAccountAsync, hands back a
        /// 603 reply for a second factor instead of throwing.
        /// </summary>
        public async Task<IResponseLogin> SocialRegisterAsync(SocialLoginArgs socialLoginArgs, bool marketingFlag, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestRegisterSocialAccount>();
            request.UserLogin = socialLoginArgs.Login;
            request.OAuthParams = socialLoginArgs.Params;
            request.OAuthService = socialLoginArgs.Service;
            // The flag is sent as is, not inverted: callers pass true to opt out of marketing
            // mail.
            request.DoNotReceiveMarketingEmails = marketingFlag;

            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token);
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
                SocialLoginArgs = socialLoginArgs;
                // The new access token is registered under the session header name, after both
                // tokens and the arguments are stored.
                ClientRpcModule.AddHeaderItem(headerSessionKey, AccessToken);
            }
            else
            {
                // TFAType falls back to 3 when neither Info1 nor Info2 is active, as in
                // LoginWithRefreshToken.
                if (result.Response == 603)
                {
                    result.TFARequired = true;
                    result.TFAType = result.TFAStatus.Info1?.IsActive == true ? 1 : result.TFAStatus.Info2?.IsActive == true ? 2 : 3;
                    return result;
                }
            }

            return ProcessResult(result, messagesRegisterAccount);
        }

        public static string PasswardenEnablingWorkers = "X-KS-ALLOW-DEFERRED-RECORDS-PROCESSING";

        /// <summary>
        /// Requests a password-free sign-in and returns the bare reply; no tokens are stored here.
        /// </summary>
        public async Task<IResponse> LoginWithoutPasswordPlainAsync(string login, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestLoginWithoutPassword>();
            request.Login = login;

            var result = await PutRequest<ResponseBase>(BaseUrlKey.Auth, request, token).ConfigureAwait(false);

            // Same promotion as in CheckUserStatusAsync: a zero Response takes the first extended
            // error code, so a nested 385 is caught by the next check.
            if (result.Response == 0)
            {
                if (!string.IsNullOrEmpty(result.extendedAPIErrors?[0]?.Code.ToString()))
                    result.Response = int.Parse(result.extendedAPIErrors?[0]?.Code.ToString());
            }

            if (result.Response == 385)
                throw new ResponseException(localizer.GetLocalizedWithArg("S_WRONG_PASSWORD_IMPUT_LIMIT", result.extendedAPIErrors[0].ActivatesIn), 385);
            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Completes a sign-in with a one-time key, sent as the password field with
        /// ClientGeneration 1. Second-factor fields follow the same both-or-neither rule as
        /// LoginPlainAsync.
        /// </summary>
        public async Task<IResponseLogin> ConfirmOneTimePasswordRequet(string login, string key, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            var request = requestBuilder.CreateRequest<RequestConfirmOneTimePassword>();
            request.ClientGeneration = 1;
            request.Login = login;
            request.Password = key;
            if (TFAType != -1 && !string.IsNullOrEmpty(TFAKeys))
            {
                request.TFAType = TFAType;
                request.TFAKey = TFAKeys;
            }

            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token);
            // The promotion runs before Success is read, so a code found only in the extended
            // errors can reach the 603, 604, 607 and 385 checks below.
            if (result.Response == 0)
            {
                if (!string.IsNullOrEmpty(result.extendedAPIErrors?[0]?.Code.ToString()))
                    result.Response = int.Parse(result.extendedAPIErrors?[0]?.Code.ToString());
            }
            if (result.Success)
            {
                AccessToken = result.AccessToken;
                RefreshToken = result.RefreshToken;
                // On success the access token is registered under the access-token header, not the
                // session header.
                ClientRpcModule.AddHeaderItem(headerOAuthKey, AccessToken);
            }
            else
            {
                if (result.Response == 603 || result.Response == 607)
                {
                    result.TFARequired = true;
                    result.TFAType = result.TFAStatus.Info1?.IsActive == true ? 1 :
                                     result.TFAStatus.Info2?.IsActive == true ? 2 :
                                     result.TFAStatus.Info3?.IsActive == true ? 3 : 0;
                    return result;
                }

                if (result.Response == 604)
                {
                    result.TFARequired = true;
                    return result;
                }

                // Checked only after the second-factor codes, so 603, 604 and 607 are returned
                // before this lockout check.
                if (result.Response == 385)
                    throw new ResponseException(localizer.GetLocalizedWithArg("S_WRONG_PASSWORD_IMPUT_LIMIT", result.extendedAPIErrors[0].ActivatesIn), 385);
            }

            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// GET wrapper. The SessionException catch must stay above the general catch, or session
        /// failures would be reported as ResponseException code 0.
        /// </summary>
        protected async Task<T> GetRequest<T>(BaseUrlKey key, string requestUrl, CancellationToken token, object queryParams = null) where T : IResponse
        {
            try
            {
                return await restClient.GetRequest<T>(key, token, requestUrl, queryParams: queryParams);
            }
            catch (RpcBase.Client.SessionException)
            {
                // Any session failure from the client is reported with the fixed code 401.
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                // Every other failure, including cancellation through the token, becomes a
                // ResponseException with code 0 that wraps the original exception.
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// The PUT wrapper that every public method here uses. The optional custom header and path
        /// are passed straight to the client.
        /// </summary>
        protected async Task<T> PutRequest<T>(BaseUrlKey key, object request, CancellationToken token, (string key, string value)? customHeader = default, string path = null) where T : IResponse
        {
            try
            {
                return await restClient.PutRequest<T>(key, request, token, path, customHeader).ConfigureAwait(false);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// Unlike the GET and PUT wrappers, this one keeps the HTTP status of a failed Flurl call.
        /// </summary>
        protected async Task<T> PostStringRequest<T>(BaseUrlKey key, object request, string requestUrl, CancellationToken token) where T : IResponse
        {
            try
            {
                return await restClient.PostRequest<T>(key, request, token, requestUrl);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                if (rex is FlurlHttpException)
                {
                    var ex = rex as FlurlHttpException;
                    // For example, a call that failed with status 404 gives code 404, and a
                    // FlurlHttpException without a Call gives 0.
                    throw new ResponseException("Error while accessing the server", (int)(ex.Call?.HttpStatus ?? 0), rex);
                }
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// JSON POST wrapper with the same exception mapping as PostStringRequest; additionalParams
        /// go straight to the client.
        /// </summary>
        protected async Task<T> PostRequest<T>(BaseUrlKey key, object request, string requestUrl, CancellationToken token, object additionalParams = null) where T : IResponse
        {
            try
            {
                return await restClient.PostJsonRequest<T>(key, request, token, requestUrl, additionalParams);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                if (rex is FlurlHttpException)
                {
                    var ex = rex as FlurlHttpException;
                    throw new ResponseException("Error while accessing the server", (int)(ex.Call?.HttpStatus ?? 0), rex);
                }
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// DELETE wrapper; it always passes null as the client's last argument and maps errors as
        /// PostStringRequest does.
        /// </summary>
        protected async Task<T> DeleteRequest<T>(BaseUrlKey key, object request, string requestUrl, CancellationToken token) where T : IResponse
        {
            try
            {
                return await restClient.DeleteRequest<T>(key, request, token, requestUrl, null);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                if (rex is FlurlHttpException)
                {
                    var ex = rex as FlurlHttpException;
                    throw new ResponseException("Error while accessing the server", (int)(ex.Call?.HttpStatus ?? 0), rex);
                }
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// PATCH wrapper; the argument order differs from the DELETE wrapper, with requestUrl
        /// before the token.
        /// </summary>
        protected async Task<T> PatchRequest<T>(BaseUrlKey key, object request, string requestUrl, CancellationToken token) where T : IResponse
        {
            try
            {
                return await restClient.PatchRequest<T>(key, request, requestUrl, token, null);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                if (rex is FlurlHttpException)
                {
                    var ex = rex as FlurlHttpException;
                    throw new ResponseException("Error while accessing the server", (int)(ex.Call?.HttpStatus ?? 0), rex);
                }
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// JSON PATCH variant with the same exception mapping.
        /// </summary>
        protected async Task<T> PatchJsonRequest<T>(BaseUrlKey key, object request, string requestUrl, CancellationToken token) where T : IResponse
        {
            try
            {
                return await restClient.PatchJsonRequest<T>(key, request, requestUrl, token, null);
            }
            catch (RpcBase.Client.SessionException)
            {
                throw new InvalidSessionException(401);
            }
            catch (Exception rex)
            {
                if (rex is FlurlHttpException)
                {
                    var ex = rex as FlurlHttpException;
                    throw new ResponseException("Error while accessing the server", (int)(ex.Call?.HttpStatus ?? 0), rex);
                }
                throw new ResponseException("Error while accessing the server", 0, rex);
            }
        }

        /// <summary>
        /// Identity selector: on success the caller gets the reply object itself.
        /// </summary>
        protected T ProcessResult<T>(T result, IDictionary<int, (string locText, string englishtText)> messages) where T : IResponse
        {
            return ProcessResult(result, i => i, messages);
        }

        /// <summary>
        /// The order of checks matters: a null reply, then code 503, then Success, then the
        /// operation's table, then the general table, then a generic error. Because 503 is checked
        /// before Success, a reply with code 503 throws even if Success is true.
        /// </summary>
        protected TRes ProcessResult<T, TRes>(T result, Func<T, TRes> resultSelector, IDictionary<int, (string locText, string englishtText)> messages) where T : IResponse
        {
            if (result == null)
                throw new ResponseException("Unknown server error");

            // The reply's Response value is cast to int so it can be compared with the table keys.
            var code = (int)result.Response;

            if (code == 503)
                throw new InvalidSessionException(code);

            if (result.Success)
                return resultSelector(result);

            // The first matching table wins. For example, code 502 on a messagesLogin call throws
            // the login table's text, while 500 falls through to messagesGeneral's server-error
            // text.
            ThrowLocalizedMessage(messages, result);
            ThrowLocalizedMessage(messagesGeneral, result);

            // No table matched: the message of the first extended error, if any, goes into the
            // exception along with the code.
            throw new ResponseException("Unknown server error", code, result.extendedAPIErrors?[0]?.Message);
        }

        /// <summary>
        /// Throws when the code is in the table; otherwise it returns normally so the caller can
        /// try the next table.
        /// </summary>
        protected void ThrowLocalizedMessage(IDictionary<int, (string locText, string englishtText)> messages, IResponse response)
        {
            var code = (int)response.Response;
            if (messages.TryGetValue(code, out var value))
            {
                var message = localizer.GetLocalized(value.locText);
                // The localizer's result counts as missing when it is empty or equal to the key
                // itself; then the English text is used.
                if (string.IsNullOrEmpty(message) || message == value.locText)
                    message = value.englishtText;
                // The chosen text is used as a format string with the reply's ErrorMessage as
                // argument {0}, so entries without {0} are shown unchanged.
                throw new ResponseException(
                    string.Format(message, response.ErrorMessage),
                    code);
            }
        }


        /// <summary>
        /// Turns a guest account into a named account. The consent fields are sent as ints, and the
        /// opt-in flag is inverted for the negatively phrased request field. No tokens are kept.
        /// </summary>
        public async Task<IResponseLogin> RegisterAccountFromGuest(string login, string guestLogin, int isAgreeTermsAndCpnditions, int doReceiveEmails, CancellationToken token = default)
        {

            var request = requestBuilder.CreateRequest<RequestFastMigration>();
            request.Login = login;
            request.LoginOld = guestLogin;
            request.AgreeTermsAndConditions = isAgreeTermsAndCpnditions;
            // For example, doReceiveEmails 0 sends 1, and any other value, such as 1 or 5, sends
            // 0.
            request.DoNotReciveMarketingMails = doReceiveEmails == 0 ? 1 : 0;

            // The reply is returned after messagesLogin checks, with no second-factor interception
            // and no header cache clearing.
            var result = await PutRequest<ResponseLoginTFA>(BaseUrlKey.Auth, request, token);
            return ProcessResult(result, messagesLogin);
        }

        /// <summary>
        /// Creates a guest account after clearing the header cache. As with SendMailTFACode, any
        /// value returned is true, and failures arrive as exceptions.
        /// </summary>
        public async Task<bool> CreateGuestAccount(string login, string pass, CancellationToken token = default)
        {
            ClientRpcModule.ClearHeadersCache();
            var request = requestBuilder.CreateRequest<RequestCreateGuest>();
            request.Login = login;
            request.Password = pass;

            var result = await PutRequest<ResponseRegisterAccount>(BaseUrlKey.Auth, request, token);
            return ProcessResult(result, i => i.Success, messagesLogin);
        }
    }
}
