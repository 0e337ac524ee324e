using System;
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

        /// <summary>Signs up, then signs in through AccountService, whose login names the offline cache.</summary>
        private async Task<RpcVault> SignInWithVault()
        {
            var user = await rpcTests.SignUp(Login, Rpc);
            // The sign-in ends in a SendEx message, which fails under Mono once the account is set.
            await Assert.ThrowsAnyAsync<Exception>(() => Get<AccountService>().LoginAsync(Login, AccountRpcTests.Password, true));
            return await ExtendedRpcTests.NewVault(user);
        }

        [Fact]
        public async Task A_vault_trashed_and_restored_through_the_client_carries_the_servers_state_in_the_vault_passed_in()
        {
            var vault = await SignInWithVault();
            vault.IsSynced = false;

            await Rpc.SoftRemoveVault(vault);
            Assert.Equal(1, vault.Removed);
            Assert.True(vault.IsSynced);
            await Rpc.RestoreSingleVault(vault);
            Assert.Equal(0, vault.Removed);
        }

        [Fact]
        public async Task A_hard_deleted_vault_leaves_the_offline_cache()
        {
            var vault = await SignInWithVault();
            var storage = Get<StorageService>();
            storage.SaveSingleVaultForUser(Login, vault);

            await Get<SyncService>().HardRemoveVault(vault);

            Assert.DoesNotContain(storage.LoadVaultsForUser(Login), i => i.VaultUUID == vault.VaultUUID);
        }
    }
}
