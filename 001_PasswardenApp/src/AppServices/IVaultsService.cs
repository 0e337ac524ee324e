/*
 * Vault and record operations. It holds the loaded Vaults list, the current vault and an
 * all-vaults flag. Queries build InternalNavigation item lists, and async calls create, soft
 * delete, restore and hard delete vaults and records, singly or in bulk. Sharing covers invites,
 * access changes and removing users. Most of the async calls return Task<bool>.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    public interface IVaultsService
    {
        List<Models.Vault> Vaults { get; }

        Vault CurrentVault { get; set; }

        bool IsAllVaultSelected { get; set; }

        /// <summary>
        /// GetProblemsByType and GetAllVaultsTagCollection are synchronous, unlike the category and
        /// trash queries, which return tasks.
        /// </summary>
        List<InternalNavigationVRItem> GetProblemsByType(List<string> keys);

        Vault Get(string vaultName);

        List<Vault> GetAll();

        List<InternalNavigationVRItem> GetAllVaultsTagCollection(string Tag);

        Task<IEnumerable<InternalNavigationVRItem>> GetCategoryTypeCollection(CategoryType categoryType);

        Task<IEnumerable<InternalNavigationVRItem>> GetTrashCollection();

        Task<IEnumerable<InternalNavigationVRItem>> GetAllVaultsCategoryTypeCollection(CategoryType categoryType);

        /// <summary>
        /// keyPair defaults to null and isDefault to false, so a plain call passes only the name.
        /// </summary>
        Task<bool> CreateVault(string name, RpcPasswardenKeyPair keyPair = null, bool isDefault = false);

        Task<bool> SoftDeleteVault(Vault vault);

        Task<bool> RestoreVault(Vault vault);

        Task<bool> HardDeleteVault(Vault vault);

        Task<bool> LeaveVault(Vault vault);

        Task<bool> ChangeVaultName(Vault vault, string newName);

        /// <summary>
        /// Two overloads: one takes a Vault object, the other a vault UUID string.
        /// </summary>
        Task InitVaultInvites(Vault vault);

        Task InitVaultInvites(string vaultUUUID);

        Task<bool> CreateRecord(Vault vault, RecordType newRecordType);

        Task<bool> ImportRecords(Vault vault, RecordType[] newRecordType);

        /// <summary>
        /// oldVault is an optional string that is null by default.
        /// </summary>
        Task<bool> EditRecord(InternalNavigationRecordItem recordItem, RecordType editedRecordType, string oldVault = null);

        /// <summary>
        /// Edits several records in one call; newVault defaults to null.
        /// </summary>
        Task<bool> EditMassRecordsRecord(RecordType[] editedRecordTypes, Vault newVault = null);

        void ClearData();

        /// <summary>
        /// Soft delete, restore and hard delete of one record each have two overloads: by
        /// navigation item, or by RecordType plus Vault.
        /// </summary>
        Task<bool> SoftDeleteRecord(InternalNavigationRecordItem recordItem);

        Task<bool> SoftDeleteRecord(RecordType recordType, Vault vault);

        Task<bool> RestoreRecord(InternalNavigationRecordItem recordItem);

        Task<bool> RestoreMassRecord(RecordType[] recordItem);

        Task<bool> RestoreRecord(RecordType recordType, Vault vault);

        Task<bool> HardDeleteRecord(InternalNavigationRecordItem recordItem);

        Task<bool> HardDeleteMassRecords(RecordType[] recordItem);

        Task<bool> HardDeleteRecord(RecordType recordType, Vault vault);

        /// <summary>
        /// Takes pairs of username and access level and returns a VaultInviteData array.
        /// </summary>
        Task<VaultInviteData[]> SendInvitesToUsersFromVault((string Username, AccessType accessType)[] data, Vault vault);

        /// <summary>
        /// Besides the invite id, it takes either an access type and Vault, or only a vault UUID.
        /// </summary>
        Task ConnectSharedVault(int userInviteID, AccessType accessType, Vault vault);

        Task ConnectSharedVault(int userInviteID, string vaultUUID);

        Task<bool> DeleteUserFromVault(User user, Vault vault);

        Task<bool> CancelInviteForUser(User user, string vaultUUID);

        Task<VaultInviteData> ResendInviteToUser(User user, string vaultUUID);

        /// <summary>
        /// Two permission changes exist, one named for vault users and one for invites; both take a
        /// User and a Vault.
        /// </summary>
        Task<bool> ChangePermissionForVaultUser(User user, Vault vault);

        Task<bool> ChangePermissionForVaultInvite(User user, Vault vault);

        /// <summary>
        /// Synchronous lookup keyed by invite id and vault UUID.
        /// </summary>
        string GetUserNameForInvite(int inviteId, string vaultUUID);
    }
}
