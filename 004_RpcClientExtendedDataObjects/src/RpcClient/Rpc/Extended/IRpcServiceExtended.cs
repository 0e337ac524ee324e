using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;

namespace RpcClient.Rpc.Extended
{
    /// <summary>
    /// Contract that adds vault, record, key pair, keychain, invite, family team, notification,
    /// trial and update calls on top of IRpcService. Every call takes an optional cancellation
    /// token that defaults to none, so callers that pass nothing cannot cancel the request.
    /// </summary>
    public interface IRpcServiceExtended : IRpcService
    {


        /// <summary>
        /// Gets current access token for the logged in user
        /// </summary>
        string CurrentAccessToken { get; }


        /// <summary>
        /// Gets refresh token for the logged in user
        /// </summary>
        string RefreshToken { get; }


        /// <summary>
        /// Gets or sets current keyPair for the logged in user
        /// </summary>
        string CurrentKeyPairUUID { get; set; }


        /// <summary>
        /// Get possible devices from service
        /// </summary>
        /// <param name="service">service from which to get Devices</param>
        /// <param name="token">cancellation token</param>
        Task<DeviceResponse> GetDevices(string service, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets account status for currently logged in user
        /// </summary>
        /// <param name="showKeys">indicates if system should show public/private keys</param>
        /// <param name="token">cancellation token</param>
        Task<IAccountStatus> GetAccountStatusAsync(bool showKeys, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets list of key pairs for logged in user
        /// </summary>
        /// <param name="keyChainFilter">filter string if any</param>
        /// <param name="token">cancellation token</param>
        Task<KeyPairsResponse> GetKeyPairs(string keyChainFilter = null, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets list of vaults 
        /// </summary>
        /// <param name="withRecords">indicates if records are needed in response</param>
        /// <param name="lastRevisionId">last revision that user has. If it's new - just skip it</param>
        /// <param name="token">cancellation token</param>
        Task<VaultsResponse> GetVaults(string keyPairId, bool withRecords, int lastRevisionId = 0,
            CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Creates a new vault
        /// </summary>
        /// <param name="vault">data about vault that needs to be created</param>
        /// <param name="token">cancellation token</param>
        Task<VaultSingleResponse> CreateVault(RpcVault vault, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets vault records
        /// </summary>
        /// <param name="vaultId">vault id from which we need to get records</param>
        /// <param name="additional_params">additional iteration parameters</param>
        /// <param name="token">cancellation token</param>
        Task<VaultRecordsResponse> GetVaultRecords(string vaultId, Dictionary<string, int> additional_params, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits vault records
        /// </summary>
        /// <param name="vaultId">vault id in which edit will happen</param>
        /// <param name="vaultRecord">data from the server about editing <see cref="VaultRecord"/></param>
        /// <param name="token">cancellation token</param>
        Task<RecordType[]> EditVaultRecords(string vaultId, RecordType[] vaultRecord, bool isImport, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits vault records
        /// </summary>
        /// <param name="vaultId">vault id in which edit will happen</param>
        /// <param name="vaultRecord">data from the server about editing <see cref="VaultRecord"/></param>
        /// <param name="token">cancellation token</param>
        Task<List<RecordType>> EditVaultRecords(string vaultId, List<RecordType> vaultRecord, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits single vault record
        /// </summary>
        /// <param name="vaultId">vault id in which edit will happen</param>
        /// <param name="vaultRecord">data from the server about editing <see cref="VaultRecord"/></param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> EditVaultSingleRecord(string vaultId, RecordType vaultRecord, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Moves a single vault record to another Vault
        /// </summary>
        /// <param name="record">data from the server</param>
        /// <param name="token">cancellation token</param>
        Task<VaultRecord> MoveVaultRecord(RecordTyteMoveRequest record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets public key for the invite base on the invite id
        /// </summary>
        /// <param name="inviteId">invite id of the person we invited</param>
        /// <param name="token">cancellation token</param>
        Task<InvitePublicKeyResponse> GetKeyPairForInvite(string inviteId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Sends command to the server to change the permission for the invited user to the vault
        /// </summary>
        /// <param name="inviteId">invite to which permission change should happen</param>
        /// <param name="newPermission">new permissions</param>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<VaultInviteData> ChangePermissionForInvite(string inviteId, ulong newPermission, string vaultUUId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Request an invite for the vault
        /// </summary>
        /// <param name="vaultId">vault to which we need to know the invite info</param>
        /// <param name="inviteId">id of the invite (from the base64 encoded string in email)</param>
        /// <param name="token">cancellation token</param>
        Task<VaultSignleInviteInfo> GetVaultInvite(string vaultId, string inviteId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets the latest UITYpes for the system
        /// </summary>
        /// <param name="version">current app version</param>
        /// <param name="token">cancellation token</param>
        Task<UITypesSerializer> GetUITypes(string version, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Generates a new Key pair from service
        /// </summary>
        /// <param name="kp">already prepared key pair (just for the title/salt), we get the data from it - <see cref="RpcPasswardenKeyPair"/> </param>
        /// <param name="token">cancellation token</param>
        Task<RpcPasswardenKeyPair> GenerateKeyPair(RpcPasswardenKeyPair kp, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits a vault
        /// </summary>
        /// <param name="vault">vault to be changed - already prepared <see cref="RpcVault"/></param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> EditVault(RpcVault vault, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Soft removes a vault 
        /// </summary>
        /// <param name="vault">vault to be changed - already prepared <see cref="RpcVault"/></param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> SoftRemoveVault(RpcVault vault, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Hard removes a vault 
        /// </summary>
        /// <param name="vault">vault to be changed - already prepared <see cref="RpcVault"/></param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> HardRemoveVault(RpcVault vault, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Soft removes a record from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="record">Record that needs to be removed</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> SoftRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Soft removes a record from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="record">Record that needs to be removed</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> SoftRemoveRecord(string vaultUUId, string record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Hard removes a record from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="record">Record that needs to be removed</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> HardRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Hard removes a record from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="record">Record that needs to be removed</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> HardRemoveRecord(string vaultUUId, string record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Leaves a vault (for the invited user)
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<bool> LeaveVault(string vaultUUId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Restores (undoes) a record from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="record">Record that needs to be restored</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType> RestoreRecord(string vaultUUId, RecordType record, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Restores (undoes) a records in vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="records">Records that needs to be restored</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType[]> RestoreMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Soft removes records from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="records">Records that needs to be removed</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType[]> SoftRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Hard removes records from vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="records">Records that needs to be deleted</param>
        /// <param name="token">cancellation token</param>
        Task<RecordType[]> HardRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Moves a mass vault records to another Vault
        /// </summary>
        /// <param name="records">data from the server - array of records that needs to be moved</param>
        /// <param name="token">cancellation token</param>
        Task<VaultRecord[]> MoveMassRecordToVault(RecordTyteMoveRequest[] records, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets information about all invited users for this vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<VaultMassInviteInfo> GetVaultInvites(string vaultUUId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits information about all invited users for this vault
        /// </summary>
        /// <param name="inviteData">new Invite details for each invite</param>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<VaultMassInviteInfo> EditVaultInvites(VaultInviteData[] inviteData, string vaultUUId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Resends the invite to a given user
        /// </summary>
        /// <param name="inviteId">Id of the invite to resend</param>
        /// <param name="vaultUUID">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<VaultInviteData> ResendInviteToUser(string inviteId, string vaultUUID, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Restored single vault
        /// </summary>
        /// <param name="vault">Vault to be restored</param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> RestoreSingleVault(RpcVault vault, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Sends vault invite confirmation to the system
        /// </summary>
        /// <param name="inviteToken">Full token (invite id + data)</param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> ConfirmVaultInvite(string inviteToken, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Sends vault invite decline to the system
        /// </summary>
        /// <param name="inviteToken">Full token (invite id + data)</param>
        /// <param name="token">cancellation token</param>
        Task<bool> DeclineVaultInvite(string inviteToken, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Removes vault  invite for user
        /// </summary>
        /// <param name="InviteId">Invite for which to delete</param>
        /// <param name="vaultUUID">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<bool> RemoveVaultInviteFroUser(string InviteId, string vaultUUID, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Connects a vault with a partner
        /// </summary>
        /// <param name="data">connection data</param>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="token">cancellation token</param>
        Task<VaultSingleResponse> ConnectVault(ConnectVaultData data, string vaultUUId, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets a vault (with or withOut records)
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="withRecords">indication if records are needed</param>
        /// <param name="lastRevisionId">last revision id in the vault</param>
        /// <param name="token">cancellation token</param>
        Task<RpcVault> GetSingleVault(string vaultUUId, bool withRecords = false, int lastRevisionId = 0, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets a recrd from a vault
        /// </summary>
        /// <param name="vaultUUId">Unique ID of the vault</param>
        /// <param name="recordUUID">Unique ID of the Record</param>
        /// <param name="lastRevisionId">last revision id in the vault</param>
        Task<VaultRecord> GetSingleRpcRecord(string vaultUUId, string recordUUID, int lastRevisionId = 0, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits a vail record
        /// </summary>
        /// <param name="rec">Record for which to apply edit</param>
        /// <param name="token">cancellation token</param>
        Task<VaultRecord> EditSingleRpcRecord(VaultRecord rec, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Edits mass records in a vail record
        /// </summary>
        /// <param name="rec">Records for which to apply edit</param>
        /// <param name="token">cancellation token</param>
        Task<VaultRecord[]> EditMassRpcRecords(VaultRecord[] rec, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets all keychains for user
        /// </summary>
        /// <param name="token">cancellation token</param>
        Task<KeyChainsResponse> GetAllKeyChains(CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Creates a keychain
        /// </summary>
        /// <param name="kc">keychain data <see cref="CreteRpcKeyPairRequest"/></param>
        /// <param name="token">cancellation token</param>
        Task<RpcKeyChain> CreateKeyChain(CreteRpcKeyPairRequest kc, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Gets crypto params - as JSON because can be null
        /// </summary>
        /// <param name="token">cancellation token</param>
        Task<GetResponseBaseSingle<JObject>> GetCryptoParams(CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Checks for updates for the current application
        /// According to the response - basically user gets the reply.
        /// For maintenance/lock errors - user is locked out of the app
        /// </summary>
        /// <param name="appVersion">Current version of the app</param>
        /// <param name="token">cancellation token</param>
        Task<IAppUpdateInfo> CheckForUpdate(string appVersion, CancellationToken token = default(CancellationToken));



        /// <summary>
        /// Get all user unereased Notification
        /// </summary>
        /// <param name="token">cancellation token</param>
        Task<RpcNotification[]> GetAllNotification(CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Mass delete notification for user
        /// </summary>
        /// <param name="idArray">id of the notification</param>
        /// <param name="token">cancellation token</param>
        Task<RpcNotificationStatus[]> DeleteMassNotification(int[] idArray, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Mass acknowledge notification for user
        /// </summary>
        /// <param name="idArray">id of the notification</param>
        /// <param name="token">cancellation token</param>
        Task<RpcNotificationStatus[]> AcknowledgeMassNotification(int[] idArray, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Deletes partner from vault
        /// </summary>
        /// <param name="vault">Vault from which to delete the partner</param>
        /// <param name="partnerId">Id of the partner to delete</param>
        /// <param name="toke">cancellation token</param>
        Task<RpcVault> DeletePartnerFromVault(RpcVault vault, int partnerId, CancellationToken toke = default(CancellationToken));


        /// <summary>
        /// Changes what a partner may do in the vault. The permission is a ulong, the same type
        /// ChangePermissionForInvite takes, so both calls accept one range of values. The token
        /// parameter is named toke, so callers that pass it by name must write toke.
        /// </summary>
        Task<RpcVault> ChangePermissionToUserFromVault(RpcVault vault, int partnerId, ulong newPermission, CancellationToken toke = default(CancellationToken));

        /// <summary>
        /// Edits a keychain. The signHeader string is passed in next to the request body rather
        /// than built here, so the caller must compute it for this exact request before the call.
        /// </summary>
        Task<RpcKeyChain> EditKeyChain(RpcKeyChainEdit rpcKcRequest, string signHeader, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Edits a service key pair that sits under the keychain given by kcUUID. As with
        /// EditKeyChain, the caller must supply signHeader for this request.
        /// </summary>
        Task<RpcPasswardenKeyPair> EditServiceKeyChain(RpcPasswardenKeyPairEdit rpcSkcRequest, string kcUUID, string signHeader, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Replaces the refresh token that the read-only RefreshToken property returns. This is the
        /// only member in the contract that writes that value.
        /// </summary>
        void SetRefreshToken(string token);

        /// <summary>
        /// Connects a vault to key pairs that the same user owns. The whole array goes in one call
        /// and the result is a single bool, so the caller cannot tell which entries failed.
        /// </summary>
        Task<bool> ShareVaultToKeypair(ConnectVaultToOwnKeypairsRequest[] connectVaultToOwnKeypairsRequest, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Reports use of the keychain with the given uuid at the given revision. The task returns
        /// no value, so the caller learns nothing beyond whether the call completed.
        /// </summary>
        Task SendUsageToKeyChain(string uuid, string revision, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Reports deletion of the keychain with the given uuid at the given revision. Like
        /// SendUsageToKeyChain, the task returns no value.
        /// </summary>
        Task SendDeleteToKeyChain(string uuid, string revision, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Gets the summary of the team the user belongs to.
        /// </summary>
        Task<SummaryResponse> GetTeamsSummary(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Gets the team status for the user.
        /// </summary>
        Task<MainTeamDataResponce> GetTeamsStatus(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lists the family invites sent by the master account.
        /// </summary>
        Task<ListAllInvites[]> ListFamilyInvitesForMaster(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Sends family invites, one per string in the array. The reply comes back as raw JObject,
        /// so the caller must read its shape itself.
        /// </summary>
        Task<JObject> InviteNewMembersFamily(string[] invites, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lists the users suggested to the master account as possible family members.
        /// </summary>
        Task<ListRecomendedUsersForMaster> ListRecomendedUsersForMaster(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Resends the family invite whose uuid is given.
        /// </summary>
        Task<bool> ResendSingleInvite(string inviteUuid, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lets the master account delete the pending family invite whose uuid is given.
        /// </summary>
        Task<bool> DeleteSingleInviteByMaster(string inviteUuid, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lets the invited slave account accept the family invite with the given uuid. This is the
        /// counterpart of DeclineInviteBySlave.
        /// </summary>
        Task<bool> AcceptInviteBySlave(string inviteUuid, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lets the invited slave account decline the family invite with the given uuid.
        /// </summary>
        Task<bool> DeclineInviteBySlave(string inviteUuid, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Lists every member of the family for the master account.
        /// </summary>
        Task<ListAllMembers[]> ListAllMembersForMaster(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Removes one member from the family. The member is picked by int user id, while
        /// IAccountStatus.UserId is a ulong, so that value must be narrowed to int before it can be
        /// passed here.
        /// </summary>
        Task<bool> DeleteSingleMember(int memberUserId, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Makes the current user leave their family team.
        /// </summary>
        Task<bool> LeaveFamily(CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Gets the trial details for the named plan.
        /// </summary>
        Task<GetTrialResponce> GetTrial(string plan, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Starts trial version
        /// </summary>
        Task<bool> StartTrialRequest(bool showKeys, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Checks if the account is compromized within HaveIBeenPwned service
        /// </summary>
        /// <param name="email">email this the service</param>
        /// <param name="token">cancellation token</param>
        Task<HaveIBeenPwnedInfo[]> CompromizedAccount(string email, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Edits several records in one vault. The name and signature look like EditMassRpcRecords,
        /// but this call takes a vault UUID and returns a single VaultRecord instead of an array.
        /// </summary>
        Task<VaultRecord> EditMassRpcRecord(VaultRecord[] rec, string vaultUUID, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Soft-removes several records from one vault. Unlike SoftRemoveMassRecords, it takes
        /// VaultRecord items and returns a single RecordType.
        /// </summary>
        Task<RecordType> MassSoftRemoveRecord(string vaultUUId, VaultRecord[] records, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Hard-removes several records from one vault. Unlike HardRemoveMassRecords, it takes
        /// VaultRecord items and returns a single RecordType.
        /// </summary>
        Task<RecordType> MassHardRemoveRecord(string vaultUUId, VaultRecord[] records, CancellationToken token = default(CancellationToken));
    }
}
