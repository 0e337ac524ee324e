/*
 * Asynchronous account and store operations: plain, social, refresh-token and password-less login,
 * two-factor codes, several registration forms, password recovery, account confirmation, purchases
 * and restore, and sales banners. Every method takes an optional CancellationToken defaulting to
 * none. Results come back as the response interfaces and classes in DataObjects, while some calls
 * return a bare Task or a bool. SocialLoginArgs is exposed as a property and also taken as an
 * argument by the social methods.
 */
namespace RpcClient.Rpc
{
    using System.Threading;
    using System.Threading.Tasks;
    using DataObjects;
    using RpcClient.DataObjects;

    public interface IRpcService
    {
        SocialLoginArgs SocialLoginArgs { get; }

        /// <summary>
        /// TFAType defaults to -1 and TFAKeys to null; the same defaults recur on LoginSocialAsync,
        /// LoginWithoutPasswordPlainAsync and ConfirmOneTimePasswordRequet. The returned
        /// IResponseLogin reports TFARequired and an int TFAType.
        /// </summary>
        Task<IResponseLogin> LoginPlainAsync(string login, string password, int TFAType = -1, string TFAKeys = null, CancellationToken token = default);
        Task<IResponseLogin> LoginWithRefreshToken(string refreshToken, CancellationToken token = default);
        Task<IResponseLogin> LoginSocialAsync(SocialLoginArgs socialLoginArgs, int TFAType = -1, string TFAKeys = null, CancellationToken token = default);
        Task<bool> SendMailTFACode(string login, CancellationToken token = default);
        Task LogoutAsync(CancellationToken token = default);
        Task RegisterPlainAccountAsync(
            string login,
            string password,
            bool isAgreeTermsConditions,
            bool doReceiveEmails,
            CancellationToken token = default);
        Task<IResponseLogin> RegisterSocialAccountAsync(
            SocialLoginArgs socialLoginArgs,
            bool isAgreeTermsConditions,
            bool doReceiveEmails,
            CancellationToken token = default);
        Task RecoveryPasswordMailSendAsync(string login, CancellationToken token = default);
        Task<IResponsePurchasesByServiceList> GetPurchasesByServiceListAsync(string service, string product, CancellationToken token = default);
        /// <summary>
        /// additionalInfo defaults to an empty string rather than null; typeOfPurchase is a plain
        /// int, not PeriodType.
        /// </summary>
        Task<IResponse> SendPurchaseInfoAsync(string productIdentifier, string clientStoreId, int typeOfPurchase, string additionalInfo = "", CancellationToken token = default);
        /// <summary>
        /// The returned pair has purchase and subscription tokens, and SendRestorePurchaseInfo
        /// takes two token strings, matching the two fields of the request class of the same name.
        /// </summary>
        Task<IAzureTokens> GetAzureTokens(CancellationToken token = default);
        Task<IResponse> SendRestorePurchaseInfo(string microsoftPurchaseToken, string microsoftCollectionToken, CancellationToken token = default);
        Task<IResponseGetSalesBanner> GetSalesBanner(CancellationToken token = default);
        /// <summary>
        /// Banner ids are passed as strings here, while IResponseGetSalesBanner.BannerId is an int.
        /// </summary>
        Task SendSalesBannerViewedStatus(string bannerId, CancellationToken token = default);
        Task SendSalesBannerClickedStatus(string bannerId, CancellationToken token = default);
        Task<bool> SendMailConfirmation(string mail, CancellationToken token = default);
        Task<IResponse> ConfirmAccountRequet(string login, string key, CancellationToken token = default);
        Task<IResponseUserInfo> GetUserInfo(CancellationToken token = default);
        Task<ResponseUserInfo.ResponseUserStatus> CheckUserStatusAsync(string login, CancellationToken token = default);
        /// <summary>
        /// Unlike the other login methods it returns plain IResponse, not IResponseLogin.
        /// </summary>
        Task<IResponse> LoginWithoutPasswordPlainAsync(string login, int TFAType = -1, string TFAKeys = null, CancellationToken token = default);
        Task<IResponseLogin> ConfirmOneTimePasswordRequet(string login, string key, int TFAType = -1, string TFAKeys = null, CancellationToken token = default);
        /// <summary>
        /// RegisterAccountAsync and RegisterFastAccountAsync have identical parameter lists; only
        /// the method chosen distinguishes them.
        /// </summary>
        Task RegisterAccountAsync(
            string login,
            string password,
            string firstName,
            string lastName,
            string secretQuestion,
            string secretAnswer,
            bool isAgreeTermsConditions,
            bool doReceiveEmails,
            CancellationToken token = default);
        Task RegisterFastAccountAsync(
            string login,
            string password,
            string firstName,
            string lastName,
            string secretQuestion,
            string secretAnswer,
            bool isAgreeTermsConditions,
            bool doReceiveEmails,
            CancellationToken token = default);

        Task<IResponseLogin> SocialRegisterAsync(
            SocialLoginArgs socialLoginArgs,
            bool marketingFlag,
            CancellationToken token = default);
    }
}
