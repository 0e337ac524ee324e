using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers.DashBoard;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// Auto-lock, the recovery key and the security dashboard, with the services registered in
    /// SimpleIoc as App() registers them, on the server stand-in.
    /// </summary>
    public class LockAndDashboardTests : ServerTestBase
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public LockAndDashboardTests()
        {
            AccountSideTests.RegisterAccountServices();
        }

        [Fact]
        public async Task The_lock_settings_a_sign_up_leaves_start_the_idle_timer()
        {
            // A machine with no lock settings or remembered sign-in yet, where a new account (no
            // key pair: its master setup comes next) signs in. What the sign-in throws after the
            // settings are in place (under Mono the status load's SendEx: no
            // DispatcherOperation.GetAwaiter) is let be.
            const string login = "new.user@example.org";
            var settings = SimpleIoc.Default.GetInstance<ISettings>();
            const string path = @"Software\ZalsaTor Inc.\Passwarden";
            var names = new[] { "lockTime", "lockState", "lockOnSleep", "LoginSettings", "token" };
            Dictionary<string, (object, RegistryValueKind)> kept;
            using (var key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                kept = names.Where(name => key.GetValue(name) != null).ToDictionary(name => name, name => (key.GetValue(name), key.GetValueKind(name)));
                foreach (var name in names)
                {
                    key.DeleteValue(name, false);
                }
            }
            try
            {
                settings.LoadCommon();
                await AccountRpcTests.Register(SimpleIoc.Default.GetInstance<IRpcServiceExtended>(), server, login);
                await Record.ExceptionAsync(() => SimpleIoc.Default.GetInstance<AccountService>().LoginAsync(login, AccountRpcTests.Password, true));

                // OSActionInterceptor's constructor hooks WPF window input, which Mono lacks: its
                // lock-state step runs on an instance made without it.
                var interceptor = FormatterServices.GetUninitializedObject(typeof(OSActionInterceptor));
                var timer = new DispatcherTimer();
                typeof(OSActionInterceptor).GetField("settings", Private).SetValue(interceptor, settings);
                typeof(OSActionInterceptor).GetField("_timer", Private).SetValue(interceptor, timer);
                typeof(OSActionInterceptor).GetMethod("OnLockStateChanged", Private).Invoke(interceptor, null);

                Assert.True(timer.IsEnabled);
                Assert.Equal(TimeSpan.FromMinutes(5), timer.Interval);
                timer.Stop();
            }
            finally
            {
                // The values this machine had before, back in place (the sign-in's own, its
                // remembered login and token among them, removed).
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    foreach (var name in names)
                    {
                        if (kept.TryGetValue(name, out var value))
                        {
                            key.SetValue(name, value.Item1, value.Item2);
                        }
                        else
                        {
                            key.DeleteValue(name, false);
                        }
                    }
                }
            }
        }

        private readonly CryptoModule module = CryptoModuleTests.Module();
        private KeyChain mainKeyChain, duressKeyChain;
        private ServiceKeyChain serviceKeyChain;
        private VaultData vault;
        private string record;

        /// <summary>
        /// The account's main and duress keychains on the server, as StartCreateMaster sends them;
        /// the main password's session has its service keychain and a vault open in the module of
        /// a CryptoService made without its constructor (which does not run under Mono).
        /// </summary>
        private async Task<CryptoService> OpenSession()
        {
            var rpc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            await AccountRpcTests.Register(rpc, server, "ann@example.org");
            await rpc.LoginPlainAsync("ann@example.org", AccountRpcTests.Password);
            mainKeyChain = module.createKeyChain(CryptoModuleTests.Password("master pass"), true).output;
            duressKeyChain = module.createKeyChain(CryptoModuleTests.Password("duress pass"), false).output;
            foreach (var kc in new[] { mainKeyChain, duressKeyChain })
            {
                Assert.True((await rpc.CreateKeyChain(new CreteRpcKeyPairRequest
                {
                    ClientSalt = kc.client_salt.get(), RevisionUUID = kc.revision_uuid.get(), KeychainUUID = kc.uuid.get(),
                    EncKeyPair = new RpcKeyPair { PrivateKey = kc.keypair_encrypt.privkey.get(), PublicKey = kc.keypair_encrypt.pubkey.get() },
                    SignKeyPair = new RpcKeyPair { PrivateKey = kc.keypair_sign.privkey.get(), PublicKey = kc.keypair_sign.pubkey.get() },
                })).Success);
            }
            serviceKeyChain = module.createServiceKeyChain(mainKeyChain.uuid, true).output;
            vault = module.createVault(new ServiceKeyChainUUID_t(serviceKeyChain.uuid.get())).output;
            record = module.encryptRecord(new VaultUUID_t(vault.uuid.get()), new PlaintextData_t("hidden note")).output.get();

            var crypto = FormatterServices.GetUninitializedObject(typeof(CryptoService));
            typeof(CryptoService).GetField("rpcService", Private).SetValue(crypto, rpc);
            typeof(CryptoService).GetField("storageService", Private).SetValue(crypto, SimpleIoc.Default.GetInstance<StorageService>());
            typeof(CryptoService).GetField("_cryptoModule", Private).SetValue(crypto, module);
            typeof(CryptoService).GetField("lastKeyPairs", Private).SetValue(crypto, new KeyPairsResponse());
            return (CryptoService)crypto;
        }

        [Fact]
        public async Task Showing_the_recovery_key_refreshes_the_keychains_into_the_open_session_which_still_opens_its_vault()
        {
            var crypto = await OpenSession();
            typeof(CryptoService).GetField("currentUUIDString", Private).SetValue(crypto, mainKeyChain.uuid.get());
            // Another device changed the master password: its new revision is on the server alone.
            var device = CryptoModuleTests.Reload(mainKeyChain);
            device.addServiceKeyChain(CryptoModuleTests.Stored(serviceKeyChain));
            var change = device.changePassword(mainKeyChain.uuid, CryptoModuleTests.Password("master pass"), CryptoModuleTests.Password("new master pass")).output;
            Assert.True((await SimpleIoc.Default.GetInstance<IRpcServiceExtended>().EditKeyChain(new RpcKeyChainEdit
            {
                ClientSalt = change.new_keychain.client_salt.get(), ParentUUID = change.old_keychain.revision_uuid.get(), RevisionUUID = change.new_keychain.revision_uuid.get(),
                EncryptedKey = change.old_keychain.encrypted_key.get(), KeychainUUIDForRequest = mainKeyChain.uuid.get(),
                EncKeyPair = new RpcKeyPair { PrivateKey = change.new_keychain.keypair_encrypt.privkey.get(), PublicKey = change.new_keychain.keypair_encrypt.pubkey.get() },
                SignKeyPair = new RpcKeyPair { PrivateKey = change.new_keychain.keypair_sign.privkey.get(), PublicKey = change.new_keychain.keypair_sign.pubkey.get() },
            }, "")).Success);

            // GetRecoveryKeyFromMaster: the keychains the server keeps, then the password's check.
            await crypto.UpdateKeyChainTask();
            Assert.NotEmpty(crypto.GetRecoveryKeyFromMaster(Chars("new master pass")));

            Assert.Equal("hidden note", crypto.DecryptEncodedString(record, vault.uuid.get()));
        }

        [Fact]
        public async Task An_unlock_with_the_duress_password_reads_no_vault_that_was_not_shared_to_it()
        {
            var crypto = await OpenSession();

            // The lock screen's unlock. StartProcessingMaster's open is done on the module: its
            // keychain message is a SendEx.
            await crypto.UpdateKeyChainTask(true);
            Assert.Equal(StatusCode.ok, module.tryOpenKeyChain(CryptoModuleTests.Password("duress pass"), true).status);
            // The account's service keychains and vaults come back as after every unlock.
            module.addServiceKeyChain(serviceKeyChain);
            module.addVaults(new VaultDataVector_t
            {
                new VaultData { key = new VaultKey_t(vault.key.get()), uuid = new VaultUUID_t(vault.uuid.get()), kc_uuid = new ServiceKeyChainUUID_t(serviceKeyChain.uuid.get()) }
            });

            Assert.NotEqual(StatusCode.ok, module.decryptRecord(new VaultUUID_t(vault.uuid.get()), new EncryptedData_t(record)).status);
        }

        [Fact]
        public async Task A_duress_unlock_after_a_password_change_lists_the_vault_shared_to_the_duress_key_pair_through_a_refresh_and_makes_no_key_pair()
        {
            var crypto = await OpenSession();
            VaultJobTests.RegisterSyncService();
            var rpc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            // Each keychain's service key pair on the server, as StartCreateMaster leaves them, and a vault shared to the duress one.
            var duress = module.createServiceKeyChain(duressKeyChain.uuid, false).output;
            foreach (var (skc, kc, type) in new[] { (serviceKeyChain, mainKeyChain, 1), (duress, duressKeyChain, 2) })
            {
                Assert.True((await rpc.GenerateKeyPair(new RpcPasswardenKeyPair
                {
                    ClientMetadata = "{}", ClientSalt = skc.client_salt.get(), KeychainUUID = kc.uuid.get(), KeypairUUID = skc.uuid.get(),
                    KeychainRevisionUUID = kc.revision_uuid.get(), EncryptedKey = skc.encrypted_key.get(), TypeId = type,
                    EncKeyPair = new RpcKeyPair { PrivateKey = skc.keypair_encrypt.privkey.get(), PublicKey = skc.keypair_encrypt.pubkey.get() },
                    SignKeyPair = new RpcKeyPair { PrivateKey = skc.keypair_sign.privkey.get(), PublicKey = skc.keypair_sign.pubkey.get() },
                })).Success);
            }
            await rpc.EditVault(new RpcVault
            {
                VaultUUID = vault.uuid.get(), RpcName = "name", IsPersonal = true,
                AccountVault = new AccountVault { EcryptedKey = vault.key.get(), KeyPairUUID = serviceKeyChain.uuid.get() },
            });
            await rpc.ShareVaultToKeypair(new[]
            {
                new ConnectVaultToOwnKeypairsRequest
                {
                    VaultUUID = vault.uuid.get(), AccountVault = new AccountVault(),
                    NewAccountVault = new AccountVault { KeyPairUUID = duress.uuid.get(), EcryptedKey = "vault key for duress", PermissonMask = 2047 },
                },
            });

            await Unlock(crypto, "master pass", mainKeyChain);
            Assert.True(await crypto.ChangeMasterPassword(Chars("new master pass"), Chars("master pass")));
            await Unlock(crypto, "duress pass", duressKeyChain);

            await rpc.GetVaults(null, false);
            // SSEService (after a 401 on the stream) and the overflow page's Reload refresh and leave X-PW-SIGN as it was.
            await rpc.LoginWithRefreshToken(rpc.RefreshToken);

            var seen = Assert.Single((await rpc.GetVaults(null, false)).Vaults);
            Assert.Equal((vault.uuid.get(), "vault key for duress"), (seen.VaultUUID, seen.AccountVault.EcryptedKey));
            Assert.Equal(2, (await rpc.GetAccountStatusAsync(true)).AllKeyPairs.Length);
        }

        private static UnsignedCharVector_t Chars(string text)
        {
            return new UnsignedCharVector_t(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The lock screen's unlock, as MasterPassEnterViewModel.InternalEnterMasterPassCommand runs it. The
        /// keychain setter announces a new keychain with SendEx, which fails under Mono: it holds the one opened already.
        /// </summary>
        private static async Task Unlock(CryptoService crypto, string password, KeyChain opened)
        {
            var chars = Chars(password);
            typeof(CryptoService).GetField("currentUUIDString", Private).SetValue(crypto, opened.uuid.get());
            await crypto.UpdateKeyChainTask(true);
            crypto.StartProcessingMaster(ref chars);
            await crypto.UpdateServiceKeyChain();
        }

        [Fact]
        public async Task A_paid_account_gets_the_breaches_of_a_saved_email_and_a_login_at_a_breached_site_is_vulnerable()
        {
            // The sign-in and its status load end in SendEx messages, which fail under Mono: the
            // account signs in through the client, and its login and paid status are set as
            // ProcessLoginResponse and the status load set them.
            const string login = "old.user@example.org";
            var rpc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
            await AccountRpcTests.Register(rpc, server, login);
            await rpc.LoginPlainAsync(login, AccountRpcTests.Password);
            typeof(AccountService).GetProperty("Login").SetValue(accountService, login);
            server.SetPlan(login, "personal", DateTime.UtcNow.AddDays(30));
            typeof(AccountService).GetProperty("AccountStatus").SetValue(accountService, await rpc.GetAccountStatusAsync(false));

            var dashBoard = DashBoardService.GetDashBoard();
            dashBoard.Refresh();
            dashBoard.LoginEmailRecords.Add(new LoginEmailRecord(new VaultRecord { RecordUUID = "forum" }, "breached@example.com", "forum.example.org", new List<string>()));
            dashBoard.LoginEmailRecords.Add(new LoginEmailRecord(new VaultRecord { RecordUUID = "safe" }, "nobody@example.org", "shop.example.net", new List<string>()));
            try
            {
                dashBoard.DashBoardServiceEnabledChanged(true);
                for (int i = 0; i < 200 && !dashBoard.CompromisedProblems.ContainsKey("forum"); i++)
                {
                    await Task.Delay(50);
                }

                Assert.Equal(new[] { "forum" }, dashBoard.VulnerableProblems.Keys);
                Assert.Equal("shop.example.net", dashBoard.CompromisedProblems["forum"].breaches.Single().Name);
                Assert.DoesNotContain("safe", dashBoard.CompromisedProblems.Keys);
            }
            finally
            {
                dashBoard.DashBoardServiceEnabledChanged(false);
                SimpleIoc.Default.GetInstance<StorageService>().ClearCache(login);
            }
        }

        [Fact]
        public void A_free_account_signed_in_after_a_paid_one_gets_no_breach_check_and_keeps_none_of_its_results()
        {
            // The dashboard lives as long as the process, and a paid account switched extended
            // protection on and left a breach result of each kind. The account now in the app has
            // no paid plan; its records are checked.
            var dashBoard = DashBoardService.GetDashBoard();
            dashBoard.DashBoardServiceEnabledChanged(true);
            var login = new LoginEmailRecord(new VaultRecord { RecordUUID = "forum" }, "breached@example.com", "forum.example.org", new List<string>());
            typeof(DashBoardService).GetProperty("VulnerableProblems").SetValue(dashBoard, new Dictionary<string, LoginEmailRecord> { ["forum"] = login });
            typeof(DashBoardService).GetProperty("CompromisedProblems").SetValue(dashBoard,
                new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)> { ["forum"] = (login, new List<HaveIBeenPwnedInfo> { new HaveIBeenPwnedInfo { Name = "Shop" } }) });
            try
            {
                dashBoard.UpdateAll();

                Assert.False(dashBoard.CompromisedProgress);
                Assert.Equal(0, dashBoard.VulnerableProblemsCount);
                Assert.Equal(0, dashBoard.CompromisedProblemsCount);
            }
            finally
            {
                dashBoard.DashBoardServiceEnabledChanged(false);
            }
        }
    }
}
