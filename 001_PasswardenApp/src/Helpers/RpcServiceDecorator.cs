/*
 * Wraps an RpcServiceExtended built in the constructor so that almost every server call can
 * survive an expired session. Each public method hands a lambda around the matching impl call to
 * DoRequest. DoRequest catches session exceptions and asks DoErrorProcess to log in again with the
 * stored refresh token and re-sign the crypto headers. If that works, it runs the same lambda once
 * more. When renewal fails, calls with a result await SessionExpiredEvent and return default(T),
 * while result-less calls just finish. LoginPlainAsync, LoginSocialAsync and
 * DoUnmanagedLoginRequest call impl directly and get none of this handling, and a Logout message
 * clears the cached RPC headers.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using RpcBase.Client;
using RpcClient.DataObjects;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using static RpcClient.Rpc.DataObjects.ResponseUserInfo;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Implements IRpcServiceExtended by forwarding to a private RpcServiceExtended rather than
    /// deriving from it. Token state is therefore reached only through the forwarding properties
    /// and SetRefreshToken, and every network call passes through impl.
    /// </summary>
    public class RpcServiceDecorator : IRpcServiceExtended
    {
        /// <summary>
        /// Raised when a session cannot be renewed. It is a Func&lt;Task&gt; event, so invoking it
        /// with several subscribers returns only the last handler's Task. The awaits in this class
        /// therefore wait for that handler alone, and earlier async handlers run only up to their
        /// first await.
        /// </summary>
        public event Func<Task> SessionExpiredEvent;
        /// <summary>
        /// The only object that talks to the server. It is created once in the constructor and
        /// never replaced, so the token values exposed below always come from this one instance.
        /// </summary>
        private readonly RpcServiceExtended impl;
        /// <summary>
        /// Used only in the constructor, to subscribe to AppMessages.Logout.
        /// </summary>
        private readonly IMessenger messenger;

        public RpcServiceDecorator(IRequestBuilder requestBuilder, IRestClient restClient, IRpcServiceLocalizer localizer, IMessenger messenger)
        {
            // The wrapped service is built here from the injected dependencies instead of being
            // injected itself, so this class owns it.
            impl = new RpcServiceExtended(requestBuilder, restClient, localizer );
            this.messenger = messenger;
            // From here on, an AppMessages.Logout message sent through this messenger runs
            // OnLogout on this instance.
            this.messenger.Subscribe(AppMessages.Logout, this, OnLogout, true);
        }

        public Task<IAppUpdateInfo> CheckForUpdate(string appVersion, CancellationToken token = default(CancellationToken))
        {
            // Like nearly every method below, the impl call is wrapped in a lambda rather than
            // started here. DoRequest can then invoke it a second time after a renewal, and the
            // captured arguments, including the cancellation token, are reused unchanged on that
            // retry.
            return DoRequest(async () =>
            {
                return await impl.CheckForUpdate(appVersion, token);
            });
        }

		/// <summary>
		/// Clears the static header cache in ClientRpcModule when the messenger reports a logout,
		/// so headers cached for the ended session are not picked up again.
		/// </summary>
		private void OnLogout()
		{
			ClientRpcModule.ClearHeadersCache();
        }

        public string CurrentAccessToken
        {
            // Read from impl on each access; this class keeps no token copies of its own.
            get { return impl.CurrentAccessToken; }
        }

        public string RefreshToken
        {
            // DoErrorProcess reads this before every renewal attempt. A null or empty value makes
            // renewal fail at once, with no server call.
            get { return impl.RefreshToken; }
        }

        public string CurrentKeyPairUUID
        {
            // The only forwarding property with a setter, and the write goes straight to impl.
            get { return impl.CurrentKeyPairUUID; }
            set { impl.CurrentKeyPairUUID = value; }
        }

        public SocialLoginArgs SocialLoginArgs
        {
            // Read-only pass-through; the social login data lives in impl.
            get { return impl.SocialLoginArgs; }
        }

        public Task<DeviceResponse> GetDevices(string service, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetDevices(service, token);
            });
        }

        /// <summary>
        /// An array result becomes null, not an empty array, when renewal fails, so callers must
        /// check for null before iterating.
        /// </summary>
        public Task<HaveIBeenPwnedInfo[]> CompromizedAccount(string email, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.CompromizedAccount(email, token);
            });
        }

        /// <summary>
        /// idArray is forwarded as given; this layer adds no checks for null or empty arrays.
        /// </summary>
        public Task<RpcNotificationStatus[]> AcknowledgeMassNotification(int[] idArray, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.AcknowledgeMassNotification(idArray, token);
            });
        }

        /// <summary>
        /// newPermission is forwarded as a raw ulong; this layer does not interpret it.
        /// </summary>
        public Task<VaultInviteData> ChangePermissionForInvite(string inviteId, ulong newPermission, string vaultUUId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ChangePermissionForInvite(inviteId, newPermission, vaultUUId, token);
            });
        }

        public Task<RpcVault> ChangePermissionToUserFromVault(RpcVault vault, int partnerId, ulong newPermission, CancellationToken toke = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ChangePermissionToUserFromVault(vault, partnerId, newPermission, toke);
            });
        }

        public Task<IResponse> ConfirmAccountRequet(string login, string key, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ConfirmAccountRequet(login, key, token);
            });
        }

        /// <summary>
        /// The reference-typed result is null when the session cannot be renewed, in the same way
        /// as every other call with a result.
        /// </summary>
        public Task<RpcVault> ConfirmVaultInvite(string inviteToken, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ConfirmVaultInvite(inviteToken, token);
            });
        }

        public Task<VaultSingleResponse> ConnectVault(ConnectVaultData data, string vaultUUId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ConnectVault(data, vaultUUId, token);
            });
        }

        public Task<RpcKeyChain> CreateKeyChain(CreteRpcKeyPairRequest kc, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.CreateKeyChain(kc, token);
            });
        }

        public Task<VaultSingleResponse> CreateVault(RpcVault vault, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.CreateVault(vault, token);
            });
        }

        /// <summary>
        /// With a bool result, default(T) is false. A failed renewal therefore looks the same to
        /// the caller as the server declining the invite.
        /// </summary>
        public Task<bool> DeclineVaultInvite(string inviteToken, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.DeclineVaultInvite(inviteToken, token);
            });
        }

        public Task<RpcNotificationStatus[]> DeleteMassNotification(int[] idArray, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.DeleteMassNotification(idArray, token);
            });
        }

        public Task<RpcVault> DeletePartnerFromVault(RpcVault vault, int partnerId, CancellationToken toke = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.DeletePartnerFromVault(vault, partnerId, toke);
            });
        }

        /// <summary>
        /// signHeader is passed through untouched. It is separate from the headers that
        /// DoErrorProcess re-signs through CryptoService after a refresh.
        /// </summary>
        public Task<RpcKeyChain> EditKeyChain(RpcKeyChainEdit rpcKcRequest, string signHeader, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditKeyChain(rpcKcRequest, signHeader, token);
            });
        }

        public Task<RpcPasswardenKeyPair> EditServiceKeyChain(RpcPasswardenKeyPairEdit rpcSkcRequest, string kcUUID, string signHeader, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditServiceKeyChain(rpcSkcRequest, kcUUID, signHeader, token);
            });
        }

        /// <summary>
        /// Unlike LoginSocialAsync, social registration goes through DoRequest. A 401 here triggers
        /// a refresh-token login. With no stored refresh token, it returns null and raises
        /// SessionExpiredEvent.
        /// </summary>
        public Task<IResponseLogin> SocialRegisterAsync(SocialLoginArgs socialLoginArgs, bool marketingFlag, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SocialRegisterAsync(socialLoginArgs, marketingFlag, token);
            });
        }

        public Task<VaultRecord> EditSingleRpcRecord(VaultRecord rec, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditSingleRpcRecord(rec, token);
            });
        }

        public Task<VaultRecord> EditMassRpcRecord(VaultRecord[] rec, string vaultUUID, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditMassRpcRecord(rec, vaultUUID, token);
            });
        }

        public Task<RpcVault> EditVault(RpcVault vault, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditVault(vault, token);
            });
        }

        public Task<VaultMassInviteInfo> EditVaultInvites(VaultInviteData[] inviteData, string vaultUUId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditVaultInvites(inviteData, vaultUUId, token);
            });
        }

        /// <summary>
        /// Array overload with an isImport flag. The List overload below has no such flag, and each
        /// forwards to the matching impl overload.
        /// </summary>
        public Task<RecordType[]> EditVaultRecords(string vaultId, RecordType[] vaultRecord, bool isImport, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditVaultRecords(vaultId, vaultRecord, isImport, token);
            });
        }

        /// <summary>
        /// List overload: after a failed renewal the caller gets null rather than an empty list.
        /// </summary>
        public Task<List<RecordType>> EditVaultRecords(string vaultId, List<RecordType> vaultRecord, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditVaultRecords(vaultId, vaultRecord, token);
            });
        }

        public Task<RecordType> EditVaultSingleRecord(string vaultId, RecordType vaultRecord, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditVaultSingleRecord(vaultId, vaultRecord, token);
            });
        }

        public Task<RpcPasswardenKeyPair> GenerateKeyPair(RpcPasswardenKeyPair kp, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GenerateKeyPair(kp, token);
            });
        }

        public Task<IAccountStatus> GetAccountStatusAsync(bool showKeys, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetAccountStatusAsync(showKeys, token);
            });
        }

        /// <summary>
        /// showKeys is forwarded as given. A false result can mean the server answered false or
        /// that the session could not be renewed.
        /// </summary>
        public Task<bool> StartTrialRequest(bool showKeys, CancellationToken token = default)
        {
            return DoRequest(async () =>
           {
               return await impl.StartTrialRequest(showKeys, token);
           });
        }

        public Task<KeyChainsResponse> GetAllKeyChains(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetAllKeyChains(token);
            });
        }

        public Task<RpcNotification[]> GetAllNotification(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetAllNotification(token);
            });
        }

        public Task<IAzureTokens> GetAzureTokens(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetAzureTokens(token);
            });
        }

        /// <summary>
        /// The JObject payload is returned as impl gives it, with no parsing in this layer.
        /// </summary>
        public Task<GetResponseBaseSingle<JObject>> GetCryptoParams(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetCryptoParams(token);
            });
        }

        public Task<InvitePublicKeyResponse> GetKeyPairForInvite(string inviteId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetKeyPairForInvite(inviteId, token);
            });
        }

        /// <summary>
        /// A null keyChainFilter is forwarded unchanged to impl.
        /// </summary>
        public Task<KeyPairsResponse> GetKeyPairs(string keyChainFilter = null, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetKeyPairs(keyChainFilter, token);
            });
        }

        public Task<IResponsePurchasesByServiceList> GetPurchasesByServiceListAsync(string service, string product, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetPurchasesByServiceListAsync(service, product, token);
            });
        }

        public Task<IResponseGetSalesBanner> GetSalesBanner(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetSalesBanner(token);
            });
        }

        /// <summary>
        /// lastRevisionId defaults to 0 and is passed through; this layer adds no revision logic.
        /// </summary>
        public Task<VaultRecord> GetSingleRpcRecord(string vaultUUId, string recordUUID, int lastRevisionId = 0, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetSingleRpcRecord(vaultUUId, recordUUID, lastRevisionId, token);
            });
        }

        /// <summary>
        /// withRecords and lastRevisionId are forwarded unchanged. A null result means renewal
        /// failed, not that the vault is empty.
        /// </summary>
        public Task<RpcVault> GetSingleVault(string vaultUUId, bool withRecords, int lastRevisionId = 0, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetSingleVault(vaultUUId, withRecords, lastRevisionId, token);
            });
        }

        public Task<UITypesSerializer> GetUITypes(string version, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetUITypes(version, token);
            });
        }

        public Task<IResponseUserInfo> GetUserInfo(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetUserInfo(token);
            });
        }

        public Task<VaultSignleInviteInfo> GetVaultInvite(string vaultId, string inviteId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetVaultInvite(vaultId, inviteId, token);
            });
        }

        public Task<VaultMassInviteInfo> GetVaultInvites(string vaultUUId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetVaultInvites(vaultUUId, token);
            });
        }

        /// <summary>
        /// The optional additional_params dictionary is forwarded by reference as given, and null
        /// is allowed by the default.
        /// </summary>
        public Task<VaultRecordsResponse> GetVaultRecords(string vaultId, Dictionary<string, int> additional_params = null, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetVaultRecords(vaultId, additional_params, token);
            });
        }

        /// <summary>
        /// Returns null after a failed renewal, so callers that read the vault list must check for
        /// null first.
        /// </summary>
        public Task<VaultsResponse> GetVaults(string keyPairId, bool withRecords, int lastRevisionId = 0, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.GetVaults(keyPairId, withRecords, lastRevisionId, token);
            });
        }

        public Task<RecordType> HardRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.HardRemoveRecord(vaultUUId, record, token);
            });
        }

        public Task<RpcVault> HardRemoveVault(RpcVault vault, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.HardRemoveVault(vault, token);
            });
        }

        public Task<bool> LeaveVault(string vaultUUId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.LeaveVault(vaultUUId, token);
            });
        }

        public Task<bool> LeaveFamily(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.LeaveFamily(token);
            });
        }

        /// <summary>
        /// Returned directly, without DoRequest. A session exception here reaches the caller, and
        /// no refresh, header re-signing or SessionExpiredEvent follows. TFAType -1 and TFAKeys
        /// null are the defaults passed through.
        /// </summary>
        public Task<IResponseLogin> LoginPlainAsync(string login, string password, int TFAType = -1, string TFAKeys = null, CancellationToken token = default(CancellationToken))
        {
            return impl.LoginPlainAsync(login, password, TFAType, TFAKeys, token);
        }

        /// <summary>
        /// Same direct path as LoginPlainAsync: exceptions from impl propagate unchanged and
        /// nothing is retried.
        /// </summary>
        public Task<IResponseLogin> LoginSocialAsync(SocialLoginArgs socialLoginArgs, int TFAType = -1, string TFAKeys = null, CancellationToken token = default(CancellationToken))
        {
            return impl.LoginSocialAsync(socialLoginArgs, TFAType, TFAKeys, token);
        }

        /// <summary>
        /// Wrapped in DoRequest, so if this call hits a 401, DoErrorProcess first logs in with the
        /// refresh token held by impl, not the refreshToken argument. The call is then repeated
        /// with the argument.
        /// </summary>
        public Task<IResponseLogin> LoginWithRefreshToken(string refreshToken, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.LoginWithRefreshToken(refreshToken, token);
            });
        }

        /// <summary>
        /// Logout goes through the result-less wrapper. RpcServiceExtended.LogoutAsync drops both
        /// tokens before a 401 reaches this wrapper, so no refresh is tried and logout is not
        /// repeated.
        /// </summary>
        public Task LogoutAsync(CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.LogoutAsync(token);
            });
        }

        public Task<VaultRecord> MoveVaultRecord(RecordTyteMoveRequest rec, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.MoveVaultRecord(rec, token);
            });
        }

        /// <summary>
        /// Result-less: when renewal fails, the Task completes normally, so the caller cannot tell
        /// that the mail was not requested.
        /// </summary>
        public Task RecoveryPasswordMailSendAsync(string login, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.RecoveryPasswordMailSendAsync(login, token);
            });
        }

        /// <summary>
        /// Goes through the result-less wrapper, which never raises SessionExpiredEvent itself.
        /// Only DoErrorProcess may raise it during the renewal attempt.
        /// </summary>
        public Task RegisterPlainAccountAsync(string login, string password, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.RegisterPlainAccountAsync(login, password, isAgreeTermsConditions, doReceiveEmails, token);
            });
        }

        public Task<IResponseLogin> RegisterSocialAccountAsync(SocialLoginArgs socialLoginArgs, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.RegisterSocialAccountAsync(socialLoginArgs, isAgreeTermsConditions, doReceiveEmails, token);
            });
        }

        /// <summary>
        /// A false result may come from the server or from a failed renewal; the two cannot be told
        /// apart here.
        /// </summary>
        public Task<bool> RemoveVaultInviteFroUser(string InviteId, string vaultUUID, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.RemoveVaultInviteFroUser(InviteId, vaultUUID, token);
            });
        }

        public Task<VaultInviteData> ResendInviteToUser(string inviteId, string vaultUUID, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ResendInviteToUser(inviteId, vaultUUID, token);
            });
        }

        public Task<RecordType> RestoreRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.RestoreRecord(vaultUUId, record, token);
            });
        }

        public Task<RpcVault> RestoreSingleVault(RpcVault vault, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.RestoreSingleVault(vault, token);
            });
        }

        /// <summary>
        /// Result-less call: a SessionException from impl is not caught by the non-generic
        /// DoRequest and reaches the caller.
        /// </summary>
        public Task SendDeleteToKeyChain(string uuid, string revision, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.SendDeleteToKeyChain(uuid, revision, token);
            });
        }

        public Task<bool> SendMailConfirmation(string mail, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SendMailConfirmation(mail, token);
            });
        }

        public Task<bool> SendMailTFACode(string login, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SendMailTFACode(login, token);
            });
        }

        /// <summary>
        /// All purchase arguments, including the int typeOfPurchase, are forwarded as given, and
        /// the response object is null after a failed renewal.
        /// </summary>
        public Task<IResponse> SendPurchaseInfoAsync(string productIdentifier, string clientStoreId, int typeOfPurchase, string additionalInfo = "", CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SendPurchaseInfoAsync(productIdentifier, clientStoreId, typeOfPurchase, additionalInfo, token);
            });
        }

        public Task<IResponse> SendRestorePurchaseInfo(string microsoftPurchaseToken, string microsoftCollectionToken, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SendRestorePurchaseInfo(microsoftPurchaseToken, microsoftCollectionToken, token);
            });
        }

        /// <summary>
        /// Banner status calls have no result, so a failed renewal is silent for them.
        /// </summary>
        public Task SendSalesBannerClickedStatus(string bannerId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.SendSalesBannerClickedStatus(bannerId, token);
            });
        }

        public Task SendSalesBannerViewedStatus(string bannerId, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.SendSalesBannerViewedStatus(bannerId, token);
            });
        }

        public Task SendUsageToKeyChain(string uuid, string revision, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.SendUsageToKeyChain(uuid, revision, token);
            });
        }

        /// <summary>
        /// The request array is forwarded as given. False after a failed renewal is the same value
        /// as a refusal from the server.
        /// </summary>
        public Task<bool> ShareVaultToKeypair(ConnectVaultToOwnKeypairsRequest[] connectVaultToOwnKeypairsRequest, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.ShareVaultToKeypair(connectVaultToOwnKeypairsRequest, token);
            });
        }

        /// <summary>
        /// Mass record operations return arrays, so a failed renewal yields null here rather than
        /// the records passed in.
        /// </summary>
        public Task<RecordType[]> RestoreMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.RestoreMassRecords(vaultUUId, records, token);
            });
        }

        public Task<RecordType[]> SoftRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SoftRemoveMassRecords(vaultUUId, records, token);
            });
        }

        public Task<RecordType[]> HardRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.HardRemoveMassRecords(vaultUUId, records, token);
            });
        }

        /// <summary>
        /// Null is returned after a failed renewal, not an empty VaultSingleResponse array.
        /// </summary>
        public Task<VaultSingleResponse[]> HardRemoveMassVaults(RpcVault[] rpcVaults, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.HardRemoveMassVaults(rpcVaults, token);
            });
        }

        public Task<RecordType> SoftRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SoftRemoveRecord(vaultUUId, record, token);
            });
        }

        public Task<RpcVault> SoftRemoveVault(RpcVault vault, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.SoftRemoveVault(vault, token);
            });
        }

        public Task<VaultRecord[]> EditMassRpcRecords(VaultRecord[] rec, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.EditMassRpcRecords(rec, token);
            });
        }

        /// <summary>
        /// Each move request in the array goes to impl in one call, and the whole batch is repeated
        /// if a renewal succeeds.
        /// </summary>
        public Task<VaultRecord[]> MoveMassRecordToVault(RecordTyteMoveRequest[] records, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                return await impl.MoveMassRecordToVault(records, token);
            });
        }
        /// <summary>
        /// Wrapper for calls with no result. Only InvalidSessionException is caught here, so a
        /// SessionException thrown by such a call still reaches the caller. After a successful
        /// renewal the request is re-run once; otherwise the call ends without an error.
        /// </summary>
        private async Task DoRequest(Func<Task> requestAction)
        {
            // Only InvalidSessionException is handled here; OperationCanceledException and any
            // other exception go straight to the caller.
            try
            {
                await requestAction();
            }
            catch (InvalidSessionException ex)
            {
                // Renewal runs through the same path as for calls with a result. A 401 refreshes
                // the tokens and re-signs the headers, and this request is then re-sent.
                if (await DoErrorProcess(ex))
                {
                    // The retry sits inside the catch block. Any exception it throws, including a
                    // second InvalidSessionException, goes to the caller instead of starting
                    // another renewal.
                    await requestAction();
                }
            }
        }
        /// <summary>
        /// Generic wrapper behind every method with a result. It catches InvalidSessionException
        /// and SessionException, tries one renewal through DoErrorProcess, and re-runs the request
        /// once on success. Otherwise it awaits SessionExpiredEvent and returns default(T). Any
        /// other exception, including OperationCanceledException from the token, passes through
        /// untouched.
        /// </summary>
        private async Task<T> DoRequest<T>(Func<Task<T>> requestAction)
        {
            try
            {
                return await requestAction();
            }
            catch (InvalidSessionException ex)
            {
                // The retry is outside the try, so a failure on the second attempt is thrown to
                // the caller. This caps the work at two calls and one renewal per request.
                if (await DoErrorProcess(ex))
                    return await requestAction();
                // When DoErrorProcess already raised SessionExpiredEvent (an
                // InvalidSessionException or a 302/503 during refresh), it is raised again here
                // for the same request.
                if (SessionExpiredEvent != null)
                    await SessionExpiredEvent();
                // default(T) is null for reference types and arrays, and false for bool.
                return default(T);
            }
            catch (SessionException)
            {
                // The caught SessionException is replaced with a new InvalidSessionException built
                // from 401, so it is handled like a server 401. Case 401 is the only branch of
                // DoErrorProcess that can return true.
                if (await DoErrorProcess(new InvalidSessionException(401)))
                    return await requestAction();
                if (SessionExpiredEvent != null)
                    await SessionExpiredEvent();
                return default(T);
            }
        }
        /// <summary>
        /// Refresh-token login with no wrapper and no cancellation token: exceptions reach the
        /// caller and no SessionExpiredEvent is raised. Unlike DoErrorProcess, it does not re-sign
        /// the CryptoService headers after success.
        /// </summary>
        public async Task<IResponseLogin> DoUnmanagedLoginRequest(string token)
        {
            return await impl.LoginWithRefreshToken(token);
        }
            /// <summary>
            /// Tries one session renewal and returns whether the failed request may be retried.
            /// Only response code 401 leads to a refresh. Exceptions other than
            /// InvalidSessionException and ResponseException escape to DoRequest, whose sibling
            /// catch blocks do not cover them, so they reach the original caller.
            /// </summary>
            private async Task<bool> DoErrorProcess(InvalidSessionException ex)
        {
            switch (ex.ResponseCode)
            {
                case 401:
                    {
                        try
                        {
                            // With no stored refresh token there is nothing to renew with, so
                            // false is returned before any network call. For calls with a result,
                            // DoRequest<T> then raises SessionExpiredEvent.
                            if (string.IsNullOrEmpty(RefreshToken))
                                return false;

                            // Called on impl, not through this class's LoginWithRefreshToken, so a
                            // failure here cannot re-enter DoRequest and recurse. Nothing
                            // serializes this call, so requests that fail together each perform
                            // their own refresh.
                            var result = await impl.LoginWithRefreshToken(RefreshToken);
                            // Headers are re-signed only after a successful refresh and before
                            // true is returned, so this happens before DoRequest repeats the
                            // request.
                            if (result.Success)
                                SimpleIoc.Default.GetInstance<CryptoService>().ResignHeaders();
                            // A refresh response with Success false returns false without raising
                            // the event here. DoRequest<T> raises it afterwards for calls with a
                            // result.
                            return result.Success;
                        }
                        catch (InvalidSessionException expiredSessionEx)
                        {
                            _ = expiredSessionEx;
                            // An InvalidSessionException from the refresh call itself ends renewal
                            // and raises SessionExpiredEvent here.
                            if (SessionExpiredEvent != null)
                                await SessionExpiredEvent();
                            return false;
                        }
                        catch (ResponseException responseEx)
                        {
                            // Of the ResponseException codes, only 302 and 503 raise
                            // SessionExpiredEvent here. A 500, for example, returns false
                            // silently, though DoRequest<T> still raises the event for calls with
                            // a result.
                            switch (responseEx.ResponseCode)
                            {
                                case 302:
                                case 503:
                                    if (SessionExpiredEvent != null)
                                        await SessionExpiredEvent();
                                    return false;
                                default:
                                    return false;
                            }
                        }

                    }
                // Any code other than 401, such as 403, is not treated as renewable. False is
                // returned, and for calls with a result DoRequest<T> then raises
                // SessionExpiredEvent.
                default:
                    return false;
            }
        }

        public void SetRefreshToken(string token)
        {
            // The token is stored only in impl; this class keeps no copy of it.
            impl.SetRefreshToken(token);
        }

        /// <summary>
        /// Overload that takes the record as a string. It goes through the same wrapper as the
        /// RecordType overload above.
        /// </summary>
        public Task<RecordType> SoftRemoveRecord(string vaultUUId, string record, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.SoftRemoveRecord(vaultUUId, record, token);
            });
        }

        /// <summary>
        /// Takes an array but returns a single RecordType, which is whatever impl returns, or null
        /// after a failed renewal.
        /// </summary>
        public Task<RecordType> MassSoftRemoveRecord(string vaultUUId, VaultRecord[]  records, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.MassSoftRemoveRecord(vaultUUId, records, token);
            });
        }

        public Task<RecordType> MassHardRemoveRecord(string vaultUUId, VaultRecord[] records, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.MassHardRemoveRecord(vaultUUId, records, token);
            });
        }

        /// <summary>
        /// String-record overload of HardRemoveRecord, wrapped the same way as its RecordType
        /// counterpart.
        /// </summary>
        public Task<RecordType> HardRemoveRecord(string vaultUUId, string record, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.HardRemoveRecord(vaultUUId, record, token);
            });
        }

        /// <summary>
        /// Lets other code raise SessionExpiredEvent with the same null check used inside this
        /// class. With no subscribers, it completes at once.
        /// </summary>
        public async Task InvokeSessionExpiredEvent()
        {
            if (SessionExpiredEvent != null)
                await SessionExpiredEvent();
        }

        /// <summary>
        /// The team and family calls below follow the same wrapper pattern, and each returns null
        /// or false after a failed renewal.
        /// </summary>
        public Task<SummaryResponse> GetTeamsSummary(CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.GetTeamsSummary(token);
            });
        }

        public Task<MainTeamDataResponce> GetTeamsStatus(CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.GetTeamsStatus(token);
            });
        }

        public Task<ListAllInvites[]> ListFamilyInvitesForMaster(CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.ListFamilyInvitesForMaster(token);
            });
        }

        /// <summary>
        /// The invites array is forwarded as given, and the raw JObject response is returned
        /// without interpretation.
        /// </summary>
        public Task<JObject> InviteNewMembersFamily(string[] invites, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.InviteNewMembersFamily(invites, token);
            });
        }

        public Task<ListRecomendedUsersForMaster> ListRecomendedUsersForMaster(CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.ListRecomendedUsersForMaster(token);
            });
        }

        /// <summary>
        /// A false result may mean the server declined or that the session could not be renewed.
        /// </summary>
        public Task<bool> ResendSingleInvite(string inviteUuid, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.ResendSingleInvite(inviteUuid, token);
            });
        }

        public Task<bool> DeleteSingleInviteByMaster(string inviteUuid, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.DeleteSingleInviteByMaster(inviteUuid, token);
            });
        }

        public Task<bool> AcceptInviteBySlave(string inviteUuid, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.AcceptInviteBySlave(inviteUuid, token);
            });
        }

        public Task<bool> DeclineInviteBySlave(string inviteUuid, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.DeclineInviteBySlave(inviteUuid, token);
            });
        }

        public Task<ListAllMembers[]> ListAllMembersForMaster(CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.ListAllMembersForMaster(token);
            });
        }

        /// <summary>
        /// memberUserId is an int id forwarded unchanged, unlike the string UUIDs used by the
        /// invite calls above.
        /// </summary>
        public Task<bool> DeleteSingleMember(int memberUserId, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.DeleteSingleMember(memberUserId, token);
            });
        }

        public Task<GetTrialResponce> GetTrial(string plan, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.GetTrial(plan, token);
            });
        }

        /// <summary>
        /// A 401 here with no stored refresh token returns null and raises SessionExpiredEvent.
        /// </summary>
        public Task<ResponseUserStatus> CheckUserStatusAsync(string login, CancellationToken token = default)
        {
            return DoRequest(async () => {
                return await impl.CheckUserStatusAsync(login, token);
            });
        }

        /// <summary>
        /// Unlike LoginPlainAsync, this passwordless step goes through DoRequest and so gets the
        /// renewal and the retry.
        /// </summary>
        public Task<IResponse> LoginWithoutPasswordPlainAsync(string login, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            return DoRequest(async () =>
           {
               return await impl.LoginWithoutPasswordPlainAsync(login, TFAType, TFAKeys, token);
           });
        }

        /// <summary>
        /// Also wrapped. TFAType -1 and TFAKeys null are the same pass-through defaults as in the
        /// plain login.
        /// </summary>
        public Task<IResponseLogin> ConfirmOneTimePasswordRequet(string login, string key, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.ConfirmOneTimePasswordRequet(login, key, TFAType, TFAKeys, token);
            });
        }

        /// <summary>
        /// Result-less, so on a failed renewal it completes as if registration went through. Only
        /// an exception from impl, or a failure on the second attempt, tells the caller otherwise.
        /// </summary>
        public Task RegisterAccountAsync(string login, string password, string firstName, string lastName, string secretQuestion, string secretAnswer, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.RegisterAccountAsync(login, password, firstName, lastName, secretQuestion, secretAnswer, isAgreeTermsConditions, doReceiveEmails, token);
            });
        }

        /// <summary>
        /// Same parameters and wrapper as RegisterAccountAsync, but forwards to
        /// RegisterFastAccountAsync on impl.
        /// </summary>
        public Task RegisterFastAccountAsync(string login, string password, string firstName, string lastName, string secretQuestion, string secretAnswer, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default(CancellationToken))
        {
            return DoRequest(async () =>
            {
                await impl.RegisterFastAccountAsync(login, password, firstName, lastName, secretQuestion, secretAnswer, isAgreeTermsConditions, doReceiveEmails, token);
            });
        }



        /// <summary>
        /// A false result covers both a server refusal and a failed renewal.
        /// </summary>
        public Task<bool> CreateGuestAccount(string login, string pass, CancellationToken token = default)
        {
            return DoRequest(async () =>
            {
                return await impl.CreateGuestAccount(login, pass, token);
            });
        }

        /// <summary>
        /// The terms and email flags arrive here as ints, unlike the bool flags of
        /// RegisterAccountAsync, and are forwarded as ints.
        /// </summary>
        public Task<IResponseLogin> RegisterAccountFromGuest(string login, string guestLogin, int isAgreeTermsAndCpnditions, int doReceiveEmails, CancellationToken token = default)
        {

            return DoRequest(async () =>
            {
                return await impl.RegisterAccountFromGuest(login, guestLogin, isAgreeTermsAndCpnditions, doReceiveEmails, token);
            });
        }

    }


}
