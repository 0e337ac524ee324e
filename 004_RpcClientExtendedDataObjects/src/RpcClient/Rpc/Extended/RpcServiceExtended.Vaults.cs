using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;

namespace RpcClient.Rpc.Extended
{
    /// <summary>
    /// Vaults, records and vault invites. The server never sees RecordType: its RpcRecord goes out,
    /// and the reply is copied back into the same RpcRecord (a vault's into the same RpcVault), so
    /// callers keep their own objects.
    /// </summary>
    public partial class RpcServiceExtended
    {
        public async Task<VaultsResponse> GetVaults(string keyPairId, bool withRecords, int lastRevisionId = 0, CancellationToken token = default)
        {
            return Ok(new VaultsResponse { Vaults = await Get<RpcVault[]>(S, "vaults", token,
                new { keypair_uuid = keyPairId, with_records = Flag(withRecords), last_revision_id = lastRevisionId }) });
        }

        public Task<RpcVault> GetSingleVault(string vaultUUId, bool withRecords = false, int lastRevisionId = 0, CancellationToken token = default)
        {
            return Get<RpcVault>(S, $"vaults/{vaultUUId}", token, new { with_records = Flag(withRecords), last_revision_id = lastRevisionId });
        }

        public Task<VaultSingleResponse> CreateVault(RpcVault vault, CancellationToken token = default)
        {
            return Post<VaultSingleResponse>(S, "vaults", vault, token);
        }

        public async Task<RpcVault> EditVault(RpcVault vault, CancellationToken token = default)
        {
            return Wrap(vault, await Put<RpcVault>(S, $"vaults/{vault.VaultUUID}", vault, token));
        }

        public async Task<RpcVault> SoftRemoveVault(RpcVault vault, CancellationToken token = default)
        {
            return Wrap(vault, await Patch<RpcVault>($"vaults/{vault.VaultUUID}", new { removed = 1 }, token));
        }

        public async Task<RpcVault> HardRemoveVault(RpcVault vault, CancellationToken token = default)
        {
            return Wrap(vault, await Patch<RpcVault>($"vaults/{vault.VaultUUID}", new { removed = 2 }, token));
        }

        public async Task<RpcVault> RestoreSingleVault(RpcVault vault, CancellationToken token = default)
        {
            return Wrap(vault, await Patch<RpcVault>($"vaults/{vault.VaultUUID}", new { removed = 0 }, token));
        }

        public Task<VaultSingleResponse[]> HardRemoveMassVaults(RpcVault[] rpcVaults, CancellationToken token = default)
        {
            return Patch<VaultSingleResponse[]>("vaults", rpcVaults.Select(i => new { vault_uuid = i.VaultUUID, removed = 2 }).ToArray(), token);
        }

        public Task<bool> LeaveVault(string vaultUUId, CancellationToken token = default)
        {
            return Post<bool>(S, $"vaults/{vaultUUId}/leave", new { }, token);
        }

        public Task<VaultSingleResponse> ConnectVault(ConnectVaultData data, string vaultUUId, CancellationToken token = default)
        {
            return Post<VaultSingleResponse>(S, $"vaults/{vaultUUId}/partners", data, token);
        }

        public async Task<RpcVault> ChangePermissionToUserFromVault(RpcVault vault, int partnerId, ulong newPermission, CancellationToken toke = default)
        {
            return Wrap(vault, await Patch<RpcVault>($"vaults/{vault.VaultUUID}/partners/{partnerId}", new { permission_mask = newPermission }, toke));
        }

        public async Task<RpcVault> DeletePartnerFromVault(RpcVault vault, int partnerId, CancellationToken toke = default)
        {
            return Wrap(vault, await Delete<RpcVault>(S, $"vaults/{vault.VaultUUID}/partners/{partnerId}", toke));
        }

        public async Task<VaultRecordsResponse> GetVaultRecords(string vaultId, Dictionary<string, int> additional_params, CancellationToken token = default)
        {
            return Ok(new VaultRecordsResponse { VaultRecords = await Get<VaultRecord[]>(S, $"vaults/{vaultId}/records", token, additional_params) });
        }

        public Task<VaultRecord> GetSingleRpcRecord(string vaultUUId, string recordUUID, int lastRevisionId = 0, CancellationToken token = default)
        {
            return Get<VaultRecord>(S, $"vaults/{vaultUUId}/records/{recordUUID}", token, new { last_revision_id = lastRevisionId });
        }

        public Task<VaultRecord> EditSingleRpcRecord(VaultRecord rec, CancellationToken token = default)
        {
            return Put<VaultRecord>(S, $"vaults/{rec.VaultUUID}/records/{rec.RecordUUID}", rec, token);
        }

        public async Task<RecordType> EditVaultSingleRecord(string vaultId, RecordType vaultRecord, CancellationToken token = default)
        {
            return Wrap(vaultRecord, await Put<VaultRecord>(S, $"vaults/{vaultId}/records/{vaultRecord.RecordUUID}", vaultRecord.RpcRecord, token));
        }

        public async Task<RecordType[]> EditVaultRecords(string vaultId, RecordType[] vaultRecord, bool isImport, CancellationToken token = default)
        {
            return Wrap(vaultRecord, await EditRecords(vaultId, vaultRecord.Select(i => i.RpcRecord).ToArray(), token, isImport));
        }

        public async Task<List<RecordType>> EditVaultRecords(string vaultId, List<RecordType> vaultRecord, CancellationToken token = default)
        {
            return (await EditVaultRecords(vaultId, vaultRecord.ToArray(), false, token)).ToList();
        }

        public async Task<VaultRecord> EditMassRpcRecord(VaultRecord[] rec, string vaultUUID, CancellationToken token = default)
        {
            return (await EditRecords(vaultUUID, rec, token))?.FirstOrDefault();
        }

        /// <summary>
        /// The records may span vaults: one request goes out per vault, and the replies come back
        /// grouped by vault.
        /// </summary>
        public async Task<VaultRecord[]> EditMassRpcRecords(VaultRecord[] rec, CancellationToken token = default)
        {
            var result = new List<VaultRecord>();
            foreach (var vault in rec.GroupBy(i => i.VaultUUID))
            {
                result.AddRange(await EditRecords(vault.Key, vault.ToArray(), token));
            }
            return result.ToArray();
        }

        public Task<RecordType> SoftRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, record, 1, token);
        }

        public Task<RecordType> HardRemoveRecord(string vaultUUId, RecordType record, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, record, 2, token);
        }

        public Task<RecordType> RestoreRecord(string vaultUUId, RecordType record, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, record, 0, token);
        }

        public async Task<RecordType> SoftRemoveRecord(string vaultUUId, string record, CancellationToken token = default)
        {
            return new RecordType { RpcRecord = await SetRemoved(vaultUUId, record, 1, token) };
        }

        public async Task<RecordType> HardRemoveRecord(string vaultUUId, string record, CancellationToken token = default)
        {
            return new RecordType { RpcRecord = await SetRemoved(vaultUUId, record, 2, token) };
        }

        public Task<RecordType[]> SoftRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, records, 1, token);
        }

        public Task<RecordType[]> HardRemoveMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, records, 2, token);
        }

        public Task<RecordType[]> RestoreMassRecords(string vaultUUId, RecordType[] records, CancellationToken token = default)
        {
            return SetRemoved(vaultUUId, records, 0, token);
        }

        public async Task<RecordType> MassSoftRemoveRecord(string vaultUUId, VaultRecord[] records, CancellationToken token = default)
        {
            return new RecordType { RpcRecord = (await SetRemoved(vaultUUId, records.Select(i => i.RecordUUID), 1, token))?.FirstOrDefault() };
        }

        public async Task<RecordType> MassHardRemoveRecord(string vaultUUId, VaultRecord[] records, CancellationToken token = default)
        {
            return new RecordType { RpcRecord = (await SetRemoved(vaultUUId, records.Select(i => i.RecordUUID), 2, token))?.FirstOrDefault() };
        }

        public async Task<VaultRecord> MoveVaultRecord(RecordTyteMoveRequest record, CancellationToken token = default)
        {
            return (await MoveMassRecordToVault(new[] { record }, token))?.FirstOrDefault();
        }

        public Task<VaultRecord[]> MoveMassRecordToVault(RecordTyteMoveRequest[] records, CancellationToken token = default)
        {
            return Post<VaultRecord[]>(S, "records/move", records, token);
        }

        public async Task<VaultMassInviteInfo> GetVaultInvites(string vaultUUId, CancellationToken token = default)
        {
            return Ok(new VaultMassInviteInfo { Data = await Get<VaultInviteData[]>(S, $"vaults/{vaultUUId}/invites", token) });
        }

        public async Task<VaultMassInviteInfo> EditVaultInvites(VaultInviteData[] inviteData, string vaultUUId, CancellationToken token = default)
        {
            return Ok(new VaultMassInviteInfo { Data = await Post<VaultInviteData[]>(S, $"vaults/{vaultUUId}/invites", inviteData, token) });
        }

        public Task<VaultSignleInviteInfo> GetVaultInvite(string vaultId, string inviteId, CancellationToken token = default)
        {
            return Get<VaultSignleInviteInfo>(S, $"vaults/{vaultId}/invites/{inviteId}", token);
        }

        public Task<VaultInviteData> ChangePermissionForInvite(string inviteId, ulong newPermission, string vaultUUId, CancellationToken token = default)
        {
            return Patch<VaultInviteData>($"vaults/{vaultUUId}/invites/{inviteId}", new { permission_mask = newPermission }, token);
        }

        public Task<VaultInviteData> ResendInviteToUser(string inviteId, string vaultUUID, CancellationToken token = default)
        {
            return Post<VaultInviteData>(S, $"vaults/{vaultUUID}/invites/{inviteId}/resend", new { }, token);
        }

        public Task<bool> RemoveVaultInviteFroUser(string InviteId, string vaultUUID, CancellationToken token = default)
        {
            return Delete<bool>(S, $"vaults/{vaultUUID}/invites/{InviteId}", token);
        }

        public async Task<InvitePublicKeyResponse> GetKeyPairForInvite(string inviteId, CancellationToken token = default)
        {
            return Ok(new InvitePublicKeyResponse { InvitePublicKey = await Get<InvitePublicKeyInfo>(S, $"invites/{inviteId}/public-key", token) });
        }

        public Task<RpcVault> ConfirmVaultInvite(string inviteToken, CancellationToken token = default)
        {
            return Post<RpcVault>(S, "invites/confirm", new { token = inviteToken }, token);
        }

        public Task<bool> DeclineVaultInvite(string inviteToken, CancellationToken token = default)
        {
            return Post<bool>(S, "invites/decline", new { token = inviteToken }, token);
        }

        Task<VaultRecord[]> EditRecords(string vaultUUID, VaultRecord[] records, CancellationToken token, bool isImport = false)
        {
            return Put<VaultRecord[]>(S, $"vaults/{vaultUUID}/records", records, token, Header(ClientRpcModule.PasswardenEnablingWorkers, isImport ? "1" : null));
        }

        Task<VaultRecord> SetRemoved(string vaultUUID, string recordUUID, int removed, CancellationToken token)
        {
            return Patch<VaultRecord>($"vaults/{vaultUUID}/records/{recordUUID}", new { removed }, token);
        }

        Task<VaultRecord[]> SetRemoved(string vaultUUID, IEnumerable<string> recordUUIDs, int removed, CancellationToken token)
        {
            return Patch<VaultRecord[]>($"vaults/{vaultUUID}/records", recordUUIDs.Select(i => new { record_uuid = i, removed }).ToArray(), token);
        }

        async Task<RecordType> SetRemoved(string vaultUUID, RecordType record, int removed, CancellationToken token)
        {
            return Wrap(record, await SetRemoved(vaultUUID, record.RecordUUID, removed, token));
        }

        async Task<RecordType[]> SetRemoved(string vaultUUID, RecordType[] records, int removed, CancellationToken token)
        {
            return Wrap(records, await SetRemoved(vaultUUID, records.Select(i => i.RecordUUID), removed, token));
        }

        /// <summary>
        /// Copies the server's record into the caller's RpcRecord, keeping its success flag.
        /// </summary>
        static RecordType Wrap(RecordType record, VaultRecord reply)
        {
            if (record.RpcRecord == null)
            {
                record.RpcRecord = reply;
            }
            else if (reply != null)
            {
                record.RpcRecord.MemberClone(reply);
                record.RpcRecord.InnerStatus = reply.Success;
            }
            return record;
        }

        /// <summary>
        /// Copies the server's vault into the caller's vault, which is then synced.
        /// </summary>
        static RpcVault Wrap(RpcVault vault, RpcVault reply)
        {
            if (reply != null)
            {
                vault.MemberClone(reply);
                vault.InnerStatus = reply.Success;
                vault.IsSynced = reply.Success;
            }
            return vault;
        }

        /// <summary>
        /// The reply holds one record per record sent, in the order sent.
        /// </summary>
        static RecordType[] Wrap(RecordType[] records, VaultRecord[] replies)
        {
            for (int i = 0; i < records.Length; i++)
            {
                Wrap(records[i], replies[i]);
            }
            return records;
        }
    }
}
