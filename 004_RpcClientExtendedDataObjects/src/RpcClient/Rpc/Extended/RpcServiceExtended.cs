// Wire format of IRpcServiceExtended: plain REST, defined here and served as such by the server stand-in.
// Hosts: S = BaseUrlKey.Services, K = BaseUrlKey.KCA (base URLs end in /api/v1). Every call carries X-KS-ACCESS-TOKEN.
// Reply: HTTP 200 {"data": <column data>}. Failure: HTTP 4xx/5xx {"response": <that status>, "error": "<text>"};
//   401 = no or expired token: the client logs in again with its refresh token and retries once.
// An object in data that failed carries "errors": [{"code", "title", "long_desc"}] (e.g. 1022 already invited); any
//   other object reads as a success. JSON names are the [JsonProperty] names of the 004 data objects. Flags in a
//   query are 0/1. true = {"data": true}. Lists come back one item per sent item, in the order sent.
// Request bodies may carry the reply fields response/error/success/errors of the data objects: ignore them.
// removed: 0 live, 1 in the trash, 2 deleted for good; vaults and records change it only by PATCH (single, or mass for records).
// last_revision_id is a hint only: list every vault or record the caller may see whose removed is 0 or 1. Null query values are left out.
// method                                  | verb  host path                                  | body                                 | data
// GetAccountStatusAsync(showKeys)         | GET   S account/status?show_keys=0/1             | -                                    | AccountStatusData
// GetDevices(service)                     | GET   S devices?service=                         | -                                    | [DeviceInfo]
// GetCryptoParams                         | GET   S crypto-params                            | -                                    | {crypto params} or null
// GetUITypes(version)                     | GET   S ui-types?version=                        | -                                    | UITypesSerializer, null = keep local
// CheckForUpdate(appVersion)              | GET   S app/update?version=                      | -                                    | AppUpdateInfo
// CompromizedAccount(email)               | GET   S breaches?email=                          | -                                    | [HaveIBeenPwnedInfo]
// GetTrial(plan), StartTrialRequest       | POST  S trial                                    | {"plan"} ({} = default plan)         | {}
// GetKeyPairs(filter)                     | GET   S keypairs?keychain_uuid=                  | -                                    | [RpcPasswardenKeyPair] (not served: the app calls it nowhere)
// GenerateKeyPair(kp)                     | POST  S keypairs                                 | RpcPasswardenKeyPair                 | RpcPasswardenKeyPair
// EditServiceKeyChain(edit, kc, sign)     | PUT   S keychains/{kc}/keypair  + X-KC-SIGN      | RpcPasswardenKeyPairEdit             | RpcPasswardenKeyPair
// ShareVaultToKeypair(requests)           | POST  S vaults/own-keypairs                      | [ConnectVaultToOwnKeypairsRequest]   | true
// GetAllKeyChains                         | GET   K keychains                                | -                                    | [RpcKeyChain]
// CreateKeyChain(kc)                      | POST  K keychains                                | CreteRpcKeyPairRequest               | RpcKeyChain
// EditKeyChain(edit, sign)                | PUT   K keychains/{KeychainUUIDForRequest} + X-KC-SIGN | RpcKeyChainEdit                | RpcKeyChain
// SendUsageToKeyChain(uuid, revision)     | POST  K keychains/{uuid}/usage                   | {"revision_uuid"}                    | true
// SendDeleteToKeyChain(uuid, revision)    | DELETE K keychains/{uuid}/revisions/{revision}   | -                                    | true
// GetVaults(keyPairId, withRecords, rev)  | GET   S vaults?keypair_uuid=&with_records=&last_revision_id= | -                     | [RpcVault]
// GetSingleVault(uuid, withRecords, rev)  | GET   S vaults/{uuid}?with_records=&last_revision_id= | -                               | RpcVault
// CreateVault(vault)                      | POST  S vaults                                   | RpcVault                             | RpcVault
// EditVault(vault) (creates when new)     | PUT   S vaults/{uuid}                            | RpcVault ("records" ignored)         | RpcVault
// SoftRemove/HardRemove/RestoreSingleVault| PATCH S vaults/{uuid}                            | {"removed": 1/2/0}                   | RpcVault
// HardRemoveMassVaults(vaults)            | PATCH S vaults                                   | [{"vault_uuid", "removed": 2}]       | [RpcVault] (not served: the app calls it nowhere)
// LeaveVault(uuid)                        | POST  S vaults/{uuid}/leave                      | {}                                   | true
// ConnectVault(data, uuid)                | POST  S vaults/{uuid}/partners                   | ConnectVaultData                     | RpcVault
// ChangePermissionToUserFromVault(v,p,m)  | PATCH S vaults/{uuid}/partners/{p}               | {"permission_mask"}                  | RpcVault
// DeletePartnerFromVault(vault, p)        | DELETE S vaults/{uuid}/partners/{p}              | -                                    | RpcVault
// GetVaultRecords(uuid, {limit, offset})  | GET   S vaults/{uuid}/records?limit=&offset=     | -                                    | [VaultRecord]
// GetSingleRpcRecord(v, r, rev)           | GET   S vaults/{v}/records/{r}?last_revision_id= | -                                    | VaultRecord
// EditVaultSingleRecord, EditSingleRpcRecord | PUT S vaults/{v}/records/{r} (creates when new) | VaultRecord                       | VaultRecord
// EditVaultRecords, EditMassRpcRecord(s)  | PUT   S vaults/{v}/records  (+ X-KS-ALLOW-DEFERRED-RECORDS-PROCESSING: 1 on import) | [VaultRecord] | [VaultRecord]
// Soft/HardRemoveRecord, RestoreRecord    | PATCH S vaults/{v}/records/{r}                   | {"removed": 1/2/0}                   | VaultRecord
// mass Soft/Hard remove and restore       | PATCH S vaults/{v}/records                       | [{"record_uuid", "removed"}]         | [VaultRecord]
// MoveVaultRecord, MoveMassRecordToVault  | POST  S records/move                             | [RecordTyteMoveRequest]              | [VaultRecord] (the new records)
// GetVaultInvites(v)                      | GET   S vaults/{v}/invites                       | -                                    | [VaultInviteData]
// EditVaultInvites(invites, v)            | POST  S vaults/{v}/invites                       | [VaultInviteData]                    | [VaultInviteData]
// GetVaultInvite(v, id)                   | GET   S vaults/{v}/invites/{id}                  | -                                    | VaultInviteData (not served: the app calls it nowhere)
// ChangePermissionForInvite(id, mask, v)  | PATCH S vaults/{v}/invites/{id}                  | {"permission_mask"}                  | VaultInviteData
// ResendInviteToUser(id, v)               | POST  S vaults/{v}/invites/{id}/resend           | {}                                   | VaultInviteData
// RemoveVaultInviteFroUser(id, v)         | DELETE S vaults/{v}/invites/{id}                 | -                                    | true
// GetKeyPairForInvite(id)                 | GET   S invites/{id}/public-key                  | -                                    | InvitePublicKeyInfo
// ConfirmVaultInvite(token)               | POST  S invites/confirm                          | {"token"}                            | RpcVault
// DeclineVaultInvite(token)               | POST  S invites/decline                          | {"token"}                            | true
// GetTeamsSummary                         | GET   S teams/summary                            | -                                    | SummaryResponse
// GetTeamsStatus                          | GET   S teams/status                             | -                                    | MainTeamDataResponce
// ListFamilyInvitesForMaster              | GET   S teams/invites                            | -                                    | [ListAllInvites]
// InviteNewMembersFamily(emails)          | POST  S teams/invites                            | {"emails": []}                       | {"invites_success": {"<email>": {"code"}}}
// ListRecomendedUsersForMaster            | GET   S teams/recommended                        | -                                    | {}
// ResendSingleInvite(uuid)                | POST  S teams/invites/{uuid}/resend              | {}                                   | true
// DeleteSingleInviteByMaster(uuid)        | DELETE S teams/invites/{uuid}                    | -                                    | true
// AcceptInviteBySlave / DeclineInviteBySlave | POST S teams/invites/{uuid}/accept, .../decline | {}                             | true
// ListAllMembersForMaster                 | GET   S teams/members                            | -                                    | [ListAllMembers]
// DeleteSingleMember(userId)              | DELETE S teams/members/{userId}                  | -                                    | true
// LeaveFamily                             | POST  S teams/leave                              | {}                                   | true
// GetAllNotification                      | GET   S notifications                            | -                                    | [RpcNotification]
// AcknowledgeMassNotification(ids)        | PATCH S notifications                            | {"ids": [], "is_processed": true}    | [{} per id]
// DeleteMassNotification(ids)             | DELETE S notifications/{id}, once per id         | -                                    | {}
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RpcClient.DataObjects;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;

namespace RpcClient.Rpc.Extended
{
    /// <summary>
    /// RpcService plus the REST calls of IRpcServiceExtended (route table above). After a password,
    /// social or refresh login it sends the access token as X-KS-ACCESS-TOKEN; logout drops it.
    /// </summary>
    public partial class RpcServiceExtended : RpcService, IRpcServiceExtended
    {
        const BaseUrlKey S = BaseUrlKey.Services, K = BaseUrlKey.KCA;

        /// <summary>
        /// The reply envelope {"data": T}. With no "response" field the code reads 0, which is
        /// success here.
        /// </summary>
        public class Reply<T> : GetResponseBaseSingle<T> { }

        public RpcServiceExtended(IRequestBuilder requestBuilder, RpcBase.Client.IRestClient restClient, IRpcServiceLocalizer localizer)
            : base(requestBuilder, restClient, localizer) { }

        public string CurrentAccessToken
        {
            get { return AccessToken; }
        }
        public new string RefreshToken
        {
            get { return base.RefreshToken; }
        }
        public string CurrentKeyPairUUID { get; set; }
        public void SetRefreshToken(string token)
        {
            base.RefreshToken = token;
        }

        public override async Task<IResponseLogin> LoginPlainAsync(string login, string password, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            return Authorized(await base.LoginPlainAsync(login, password, TFAType, TFAKeys, token));
        }

        public override async Task<IResponseLogin> LoginWithRefreshToken(string refreshToken, CancellationToken token = default)
        {
            return Authorized(await base.LoginWithRefreshToken(refreshToken, token));
        }

        public override async Task<IResponseLogin> LoginSocialAsync(SocialLoginArgs socialLoginArgs, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            return Authorized(await base.LoginSocialAsync(socialLoginArgs, TFAType, TFAKeys, token));
        }

        public override async Task<IResponseLogin> RegisterSocialAccountAsync(SocialLoginArgs socialLoginArgs, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            return Authorized(await base.RegisterSocialAccountAsync(socialLoginArgs, isAgreeTermsConditions, doReceiveEmails, token));
        }

        /// <summary>
        /// The tokens and the access-token header go even when the logout request fails.
        /// </summary>
        public override async Task LogoutAsync(CancellationToken token = default)
        {
            try { await base.LogoutAsync(token); }
            finally { AccessToken = base.RefreshToken = null; ClientRpcModule.RemoveHeaderItem(headerOAuthKey); }
        }

        IResponseLogin Authorized(IResponseLogin result)
        {
            if (result?.Success == true)
            {
                ClientRpcModule.AddHeaderItem(headerOAuthKey, AccessToken);
            }
            return result;
        }

        public async Task<IAccountStatus> GetAccountStatusAsync(bool showKeys, CancellationToken token = default)
        {
            return await Get<AccountStatusData>(S, "account/status", token, new { show_keys = Flag(showKeys) });
        }

        public async Task<DeviceResponse> GetDevices(string service, CancellationToken token = default)
        {
            return Ok(new DeviceResponse { Devices = await Get<DeviceInfo[]>(S, "devices", token, new { service }) });
        }

        public async Task<GetResponseBaseSingle<JObject>> GetCryptoParams(CancellationToken token = default)
        {
            return ProcessResult(await GetRequest<Reply<JObject>>(S, "crypto-params", token), messagesGeneral);
        }

        public Task<UITypesSerializer> GetUITypes(string version, CancellationToken token = default)
        {
            return Get<UITypesSerializer>(S, "ui-types", token, new { version });
        }

        public async Task<IAppUpdateInfo> CheckForUpdate(string appVersion, CancellationToken token = default)
        {
            return await Get<AppUpdateInfo>(S, "app/update", token, new { version = appVersion });
        }

        public Task<HaveIBeenPwnedInfo[]> CompromizedAccount(string email, CancellationToken token = default)
        {
            return Get<HaveIBeenPwnedInfo[]>(S, "breaches", token, new { email });
        }

        public Task<GetTrialResponce> GetTrial(string plan, CancellationToken token = default)
        {
            return Post<GetTrialResponce>(S, "trial", new { plan }, token);
        }

        public async Task<bool> StartTrialRequest(bool showKeys, CancellationToken token = default)
        {
            return (await Post<GetTrialResponce>(S, "trial", new { }, token)).Success;
        }

        public async Task<KeyPairsResponse> GetKeyPairs(string keyChainFilter = null, CancellationToken token = default)
        {
            return Ok(new KeyPairsResponse { Data = await Get<RpcPasswardenKeyPair[]>(S, "keypairs", token, new { keychain_uuid = keyChainFilter }) });
        }

        public Task<RpcPasswardenKeyPair> GenerateKeyPair(RpcPasswardenKeyPair kp, CancellationToken token = default)
        {
            return Post<RpcPasswardenKeyPair>(S, "keypairs", kp, token);
        }

        public Task<RpcPasswardenKeyPair> EditServiceKeyChain(RpcPasswardenKeyPairEdit rpcSkcRequest, string kcUUID, string signHeader, CancellationToken token = default)
        {
            return Put<RpcPasswardenKeyPair>(S, $"keychains/{kcUUID}/keypair", rpcSkcRequest, token,
                Header(ClientRpcModule.SignKCKey, signHeader));
        }

        public Task<bool> ShareVaultToKeypair(ConnectVaultToOwnKeypairsRequest[] connectVaultToOwnKeypairsRequest, CancellationToken token = default)
        {
            return Post<bool>(S, "vaults/own-keypairs", connectVaultToOwnKeypairsRequest, token);
        }

        public async Task<KeyChainsResponse> GetAllKeyChains(CancellationToken token = default)
        {
            return Ok(new KeyChainsResponse { Data = await Get<RpcKeyChain[]>(K, "keychains", token) });
        }

        public Task<RpcKeyChain> CreateKeyChain(CreteRpcKeyPairRequest kc, CancellationToken token = default)
        {
            return Post<RpcKeyChain>(K, "keychains", kc, token);
        }

        public Task<RpcKeyChain> EditKeyChain(RpcKeyChainEdit rpcKcRequest, string signHeader, CancellationToken token = default)
        {
            return Put<RpcKeyChain>(K, $"keychains/{rpcKcRequest.KeychainUUIDForRequest}", rpcKcRequest, token,
                Header(ClientRpcModule.SignKCKey, signHeader));
        }

        public Task SendUsageToKeyChain(string uuid, string revision, CancellationToken token = default)
        {
            return Post<bool>(K, $"keychains/{uuid}/usage", new { revision_uuid = revision }, token);
        }

        public Task SendDeleteToKeyChain(string uuid, string revision, CancellationToken token = default)
        {
            return Delete<bool>(K, $"keychains/{uuid}/revisions/{revision}", token);
        }

        public Task<SummaryResponse> GetTeamsSummary(CancellationToken token = default)
        {
            return Get<SummaryResponse>(S, "teams/summary", token);
        }

        public Task<MainTeamDataResponce> GetTeamsStatus(CancellationToken token = default)
        {
            return Get<MainTeamDataResponce>(S, "teams/status", token);
        }

        public Task<ListAllInvites[]> ListFamilyInvitesForMaster(CancellationToken token = default)
        {
            return Get<ListAllInvites[]>(S, "teams/invites", token);
        }

        /// <summary>
        /// Returned as {"data": ...}, the shape ManageFamilyService reads data.invites_success from.
        /// </summary>
        public async Task<JObject> InviteNewMembersFamily(string[] invites, CancellationToken token = default)
        {
            return new JObject { ["data"] = await Post<JObject>(S, "teams/invites", new { emails = invites }, token) };
        }

        public Task<ListRecomendedUsersForMaster> ListRecomendedUsersForMaster(CancellationToken token = default)
        {
            return Get<ListRecomendedUsersForMaster>(S, "teams/recommended", token);
        }

        public Task<bool> ResendSingleInvite(string inviteUuid, CancellationToken token = default)
        {
            return Post<bool>(S, $"teams/invites/{inviteUuid}/resend", new { }, token);
        }

        public Task<bool> DeleteSingleInviteByMaster(string inviteUuid, CancellationToken token = default)
        {
            return Delete<bool>(S, $"teams/invites/{inviteUuid}", token);
        }

        public Task<bool> AcceptInviteBySlave(string inviteUuid, CancellationToken token = default)
        {
            return Post<bool>(S, $"teams/invites/{inviteUuid}/accept", new { }, token);
        }

        public Task<bool> DeclineInviteBySlave(string inviteUuid, CancellationToken token = default)
        {
            return Post<bool>(S, $"teams/invites/{inviteUuid}/decline", new { }, token);
        }

        public Task<ListAllMembers[]> ListAllMembersForMaster(CancellationToken token = default)
        {
            return Get<ListAllMembers[]>(S, "teams/members", token);
        }

        public Task<bool> DeleteSingleMember(int memberUserId, CancellationToken token = default)
        {
            return Delete<bool>(S, $"teams/members/{memberUserId}", token);
        }

        public Task<bool> LeaveFamily(CancellationToken token = default)
        {
            return Post<bool>(S, "teams/leave", new { }, token);
        }

        public Task<RpcNotification[]> GetAllNotification(CancellationToken token = default)
        {
            return Get<RpcNotification[]>(S, "notifications", token);
        }

        public Task<RpcNotificationStatus[]> AcknowledgeMassNotification(int[] idArray, CancellationToken token = default)
        {
            return Patch<RpcNotificationStatus[]>("notifications", new { ids = idArray, is_processed = true }, token);
        }

        public async Task<RpcNotificationStatus[]> DeleteMassNotification(int[] idArray, CancellationToken token = default)
        {
            var result = new RpcNotificationStatus[idArray.Length];
            for (int i = 0; i < idArray.Length; i++)
            {
                result[i] = await Delete<RpcNotificationStatus>(S, $"notifications/{idArray[i]}", token);
            }
            return result;
        }

        Task<T> Get<T>(BaseUrlKey key, string path, CancellationToken token, object query = null)
        {
            return Data(GetRequest<Reply<T>>(key, path, token, query));
        }

        Task<T> Post<T>(BaseUrlKey key, string path, object body, CancellationToken token)
        {
            return Data(PostRequest<Reply<T>>(key, body, path, token));
        }

        Task<T> Put<T>(BaseUrlKey key, string path, object body, CancellationToken token, (string, string)? header = null)
        {
            return Data(PutRequest<Reply<T>>(key, body, token, header, path));
        }

        Task<T> Patch<T>(string path, object body, CancellationToken token)
        {
            return Data(PatchJsonRequest<Reply<T>>(S, body, path, token));
        }

        Task<T> Delete<T>(BaseUrlKey key, string path, CancellationToken token)
        {
            return Data(DeleteRequest<Reply<T>>(key, null, path, token));
        }

        async Task<T> Data<T>(Task<Reply<T>> call)
        {
            return Ok(ProcessResult(await call.ConfigureAwait(false), i => i.Data, messagesGeneral));
        }

        /// <summary>
        /// Marks the reply object, or each item of a reply list, as a success unless it carries
        /// errors, since the data objects count as successful only with a flag the REST reply
        /// leaves out.
        /// </summary>
        static T Ok<T>(T data)
        {
            foreach (var item in data is IEnumerable list ? list.Cast<object>() : new object[] { data })
            {
                if (item is ResponseBase r && r.Response == 0 && !(r.extendedAPIErrors?.Length > 0))
                {
                    r.InnerStatus = true;
                }
            }
            return data;
        }

        static int Flag(bool value)
        {
            return value ? 1 : 0;
        }

        static (string, string)? Header(string key, string value)
        {
            return string.IsNullOrEmpty(value) ? null : (key, value);
        }
    }
}
