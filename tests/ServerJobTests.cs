using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.Stubs.Server;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;
using Xunit;
using static Passwarden.Tests.ExtendedRpcTests;

namespace Passwarden.Tests
{
    /// <summary>
    /// The server stand-in's answers that the app's jobs stop on (duress sharing and the duress
    /// list, the merge after a move, the family owner and a late invitee, the purchases page, the
    /// second factor), through the client as the ExtendedRpcTests host it.
    /// </summary>
    public class ServerJobTests : IDisposable
    {
        private readonly ExtendedRpcTests host = new ExtendedRpcTests();

        public void Dispose()
        {
            host.Dispose();
        }

        [Fact]
        public async Task Vaults_shared_to_the_callers_duress_key_pair_answer_true_and_are_read_through_it()
        {
            var ann = await host.SignUp("ann@example.org");
            var vault = await NewVault(ann);
            var duress = NewUuid();
            await As(ann).GenerateKeyPair(new RpcPasswardenKeyPair
            {
                KeychainUUID = ann.KeyChain, KeypairUUID = duress, KeychainRevisionUUID = ann.Revision, EncryptedKey = "duress key", TypeId = 2,
            });

            Assert.True(await As(ann).ShareVaultToKeypair(new[]
            {
                new ConnectVaultToOwnKeypairsRequest
                {
                    VaultUUID = vault.VaultUUID, AccountVault = new AccountVault(),
                    NewAccountVault = new AccountVault { KeyPairUUID = duress, EcryptedKey = "vault key for duress", PermissonMask = 2047 },
                },
            }));
            Assert.Equal("vault key for duress", Assert.Single((await As(ann).GetVaults(duress, false)).Vaults).AccountVault.EcryptedKey);
        }

        [Fact]
        public async Task Vaults_loaded_with_no_key_pair_filter_are_those_of_the_key_pair_that_signed_the_session()
        {
            // As after an unlock with the duress password: CryptoService signs the access token with the
            // duress service key pair (X-PW-SIGN) and SyncService.LoadAllVaults(null) reads the list.
            var ann = await host.SignUp("ann@example.org");
            host.server.SetPlan(ann.Login, "personal", DateTime.UtcNow.AddDays(30));
            await NewVault(ann);
            var shared = await NewVault(ann);
            var module = CryptoModuleTests.Module();
            var duress = module.createServiceKeyChain(module.createKeyChain(CryptoModuleTests.Password("duress"), true).output.uuid, true).output;
            await As(ann).GenerateKeyPair(new RpcPasswardenKeyPair
            {
                KeychainUUID = ann.KeyChain, KeypairUUID = duress.uuid.get(), KeychainRevisionUUID = ann.Revision, EncryptedKey = "duress key", TypeId = 2,
                SignKeyPair = new RpcKeyPair { PublicKey = duress.keypair_sign.pubkey.get() },
            });
            await As(ann).ShareVaultToKeypair(new[]
            {
                new ConnectVaultToOwnKeypairsRequest
                {
                    VaultUUID = shared.VaultUUID, AccountVault = new AccountVault(),
                    NewAccountVault = new AccountVault { KeyPairUUID = duress.uuid.get(), EcryptedKey = "vault key for duress", PermissonMask = 2047 },
                },
            });

            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignPWKey, module.signData(duress.uuid, new PlaintextData_t(ann.Rpc.CurrentAccessToken)).output.get());
            var seen = Assert.Single((await As(ann).GetVaults(null, false)).Vaults);

            Assert.Equal((shared.VaultUUID, "vault key for duress"), (seen.VaultUUID, seen.AccountVault.EcryptedKey));
        }

        [Fact]
        public async Task An_address_invited_to_a_family_before_it_registers_finds_the_invite_notification_and_joins_through_it()
        {
            // Its status says invites, so AccountService opens NotificationToFamilyPage, which acts on that notification.
            var ann = await host.SignUp("ann@example.org");
            host.server.SetPlan(ann.Login, "family", DateTime.UtcNow.AddDays(30));
            await As(ann).InviteNewMembersFamily(new[] { "carol@example.org" });

            var carol = await host.SignUp("carol@example.org");
            var notice = Assert.Single(await As(carol).GetAllNotification());

            Assert.True((await As(carol).GetAccountStatusAsync(false)).HasTeamsInvites);
            Assert.Equal("teams.slave.new_invite", notice.RpcType);
            Assert.True(await As(carol).AcceptInviteBySlave((string)notice.Data["invite_uuid"]));
        }

        [Fact]
        public async Task After_a_move_every_vault_reread_without_a_key_pair_holds_its_records_under_a_higher_revision()
        {
            var ann = await host.SignUp("ann@example.org");
            host.server.SetPlan(ann.Login, "personal", DateTime.UtcNow.AddDays(30));
            var from = await NewVault(ann);
            var to = await NewVault(ann);
            var record = await As(ann).EditVaultSingleRecord(from.VaultUUID, NewRecord(from.VaultUUID));
            var before = (await As(ann).GetVaults("", true)).Vaults.ToDictionary(v => v.VaultUUID, v => v.RevisionID);

            await As(ann).MoveVaultRecord(new RecordTyteMoveRequest
            {
                RecordUUID = record.RecordUUID, VaultUUID = from.VaultUUID, NewRecordUUID = NewUuid(), NewVaultUUID = to.VaultUUID, Payload = "re-encrypted"
            });
            var after = (await As(ann).GetVaults("", true)).Vaults;

            Assert.Empty(after.Single(v => v.VaultUUID == from.VaultUUID).VaultRecords);
            Assert.Equal("re-encrypted", Assert.Single(after.Single(v => v.VaultUUID == to.VaultUUID).VaultRecords).PayLoad);
            Assert.All(after, v => Assert.True(v.RevisionID > before[v.VaultUUID]));
        }

        [Fact]
        public async Task The_holder_of_a_new_family_plan_is_its_owner_before_any_invite()
        {
            var ann = await host.SignUp("ann@example.org");
            host.server.SetPlan(ann.Login, "family", DateTime.UtcNow.AddDays(30));

            Assert.Equal(1, (await As(ann).GetAccountStatusAsync(false)).TeamMemberType);
            Assert.Equal(ann.Login, (await As(ann).GetTeamsStatus()).AdminUsername);
            Assert.Empty((await As(ann).GetTeamsSummary()).Invites);
        }

        [Fact]
        public async Task The_purchases_page_loads_the_plans_and_tells_the_family_plan_apart()
        {
            // As PurchasesViewModel.GetPurchases loads them, through PurchasesService as App() registers it.
            var ann = await host.SignUp("ann@example.org");
            AccountSideTests.RegisterAccountServices();
            SimpleIoc.Default.Register<PurchasesService>();
            var purchases = SimpleIoc.Default.GetInstance<PurchasesService>();
            As(ann);

            await purchases.LoadAsync("com.zalsator.passwarden", "passwarden");

            Assert.True(purchases.isPurchasesAvailable);
            Assert.Contains(purchases.Subscriptions, s => s.IsFamilySubscription);
            Assert.Contains(purchases.Subscriptions, s => !s.IsFamilySubscription);
        }

        [Fact]
        public async Task With_the_second_factor_on_sign_in_asks_for_the_mailed_code_refuses_a_wrong_one_and_takes_the_right_one()
        {
            var ann = await host.SignUp("ann@example.org");
            host.server.SetSecondFactor(ann.Login);

            var challenge = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password);
            var wrong = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password, 3, "000000");
            var right = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password, 3, host.server.Accounts.Mailed[(ann.Login, Mail.TfaCode)]);

            Assert.Equal((true, 3), (challenge.TFARequired, challenge.TFAType));
            Assert.True(wrong.TFARequired);
            Assert.False(right.TFARequired);
            Assert.NotEmpty(right.AccessToken);
        }
    }
}
