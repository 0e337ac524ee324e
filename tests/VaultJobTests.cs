using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The vault jobs of the side menu one level below their view models: 004's vault calls against
    /// the server stand-in, and SyncService as App() registers it over them. (The offline queue is
    /// drained by SyncService.PerformSync, which does not load under Mono: it awaits
    /// DispatcherHelper.RunAsync.)
    /// </summary>
    public class VaultJobTests : IDisposable
    {
        private readonly ExtendedRpcTests rpcTests = new ExtendedRpcTests();

        public VaultJobTests()
        {
            RegisterSyncService();
        }

        /// <summary>SyncService as App() registers it, with no CryptoService or SSEService (neither loads under Mono).</summary>
        internal static void RegisterSyncService()
        {
            AccountSideTests.RegisterAccountServices();
            SimpleIoc.Default.Register<IRequestUIService, RequestUIService>();
            SimpleIoc.Default.Register(() => new SyncService(Messenger.Default, Rpc, null, Get<StorageService>(), null, null));
        }

        private const string Login = "ann@example.org";

        public void Dispose()
        {
            Get<StorageService>().ClearCache(Login);
            rpcTests.Dispose();
        }

        private static T Get<T>()
        {
            return SimpleIoc.Default.GetInstance<T>();
        }

        private static IRpcServiceExtended Rpc
        {
            get
            {
                return Get<IRpcServiceExtended>();
            }
        }

        /// <summary>
        /// Signs up and in through the client, and gives AccountService the login that names the
        /// offline cache, as ProcessLoginResponse does (its status load ends in SendEx messages,
        /// which fail under Mono).
        /// </summary>
        private async Task<ExtendedRpcTests.User> SignIn()
        {
            var user = await rpcTests.SignUp(Login, Rpc);
            typeof(AccountService).GetProperty("Login").SetValue(Get<AccountService>(), Login);
            return user;
        }

        [Fact]
        public async Task A_hard_deleted_vault_leaves_the_offline_cache()
        {
            var vault = await ExtendedRpcTests.NewVault(await SignIn());
            var storage = Get<StorageService>();
            storage.SaveSingleVaultForUser(Login, vault);

            await Get<SyncService>().HardRemoveVault(vault);

            Assert.DoesNotContain(storage.LoadVaultsForUser(Login), i => i.VaultUUID == vault.VaultUUID);
        }

        [Fact]
        public async Task A_change_of_access_and_a_removed_partner_show_in_the_partner_list_of_the_vault_passed_in()
        {
            var ann = await SignIn();
            var vault = await ExtendedRpcTests.NewVault(ann);
            var bob = await rpcTests.SignUp("bob@example.org");
            await ExtendedRpcTests.Share(ann, bob, vault.VaultUUID, ExtendedRpcTests.Viewer);
            var id = (await ExtendedRpcTests.As(ann).GetSingleVault(vault.VaultUUID)).Partners.Single(p => p.Username == bob.Login).Id;

            // VaultsService.ChangePermissionForVaultUser, then DeleteUserFromVault, on the vault its rows are built from.
            await Rpc.ChangePermissionToUserFromVault(vault, id, ExtendedRpcTests.Editor);
            Assert.Equal(ExtendedRpcTests.Editor, vault.Partners.Single(p => p.Id == id).PermissionMask);
            await Get<SyncService>().RemovePartnerFromVault(vault, id);
            Assert.DoesNotContain(vault.Partners, p => p.Id == id);
        }

        [Fact]
        public async Task A_vault_trashed_by_its_owner_is_trashed_in_the_partners_list_and_cache_once_its_sync_service_reads_it()
        {
            var ann = await SignIn();
            var bob = await rpcTests.SignUp("bob@example.org");
            var shared = await ExtendedRpcTests.NewVault(bob);
            await ExtendedRpcTests.Share(bob, ann, shared.VaultUUID, ExtendedRpcTests.Editor);
            var sync = Get<SyncService>();
            var local = await ExtendedRpcTests.As(ann).GetSingleVault(shared.VaultUUID);
            sync.syncedTypes.Add(local, new List<RecordType>());
            Get<StorageService>().SaveSingleVaultForUser(Login, local);

            await ExtendedRpcTests.As(bob).SoftRemoveVault(shared);
            ExtendedRpcTests.As(ann);
            // The vault.updated handler; it stops after the read, at the name's decryption (no CryptoService under Mono).
            await sync.OnUpdateVaultEvent(shared.VaultUUID);

            Assert.Equal(1, local.Removed);
            Assert.Equal(1, Get<StorageService>().LoadVaultsForUser(Login).Single(v => v.VaultUUID == local.VaultUUID).Removed);
        }

        private static RpcVault StoredVault(string uuid, string record, params Partner[] partners)
        {
            return new RpcVault { VaultUUID = uuid, RevisionID = 5, UpdatedAtUnix = 1, AccountVault = new AccountVault { EcryptedKey = "k" }, Partners = partners,
                VaultRecords = new[] { new VaultRecord { RecordUUID = record, VaultUUID = uuid } } };
        }

        [Fact]
        public void The_sync_merge_keeps_local_records_of_a_vault_whose_partners_are_unchanged_and_takes_a_changed_partner_list()
        {
            var ann = new Partner { Id = 1, Username = Login, PermissionMask = 2047 };
            var local = new[] { StoredVault("same", "local-only", ann), StoredVault("shared", "r", ann, new Partner { Id = 2, Username = "bob@example.org", PermissionMask = 1 }) };
            var cloud = new VaultsResponse { Vaults = new[] { StoredVault("same", "on-server", new Partner { Id = 1, Username = Login, PermissionMask = 2047 }),
                StoredVault("shared", "r", new Partner { Id = 1, Username = Login, PermissionMask = 2047 }, new Partner { Id = 2, Username = "bob@example.org", PermissionMask = 3 }) } };
            var args = new object[] { local, cloud };

            typeof(SyncService).GetMethod("processLocalDifference", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<SyncService>(), args);

            var merged = (RpcVault[])args[0];
            Assert.Equal(new[] { "on-server", "local-only" }, merged.Single(v => v.VaultUUID == "same").VaultRecords.Select(r => r.RecordUUID).ToArray());
            Assert.Equal(3ul, merged.Single(v => v.VaultUUID == "shared").Partners.Single(p => p.Id == 2).PermissionMask);
        }

        [Fact]
        public async Task A_trashed_record_whose_resend_fails_stays_stored_with_error()
        {
            await SignIn();
            var record = new VaultRecord { RecordUUID = ExtendedRpcTests.NewUuid(), VaultUUID = "no-such-vault", Removed = 1, StoredWithError = true };
            var resend = (Task<bool>)typeof(SyncService).GetMethod("processLocalChanges", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Get<SyncService>(), new object[] { new[] { new RpcVault { VaultUUID = "no-such-vault", VaultRecords = new[] { record } } } });

            await Assert.ThrowsAnyAsync<Exception>(() => resend);
            Assert.True(record.StoredWithError);
        }
    }
}
