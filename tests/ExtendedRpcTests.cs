using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Passwarden.App.AppServices;
using Passwarden.Stubs.Server;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The vault, keychain, family and account jobs through RpcServiceDecorator as App() registers it
    /// (one instance per account), against the server stand-in; the event stream read as SSEService reads it.
    /// </summary>
    public class ExtendedRpcTests : ServerTestBase
    {
        /// <summary>Masks as the app's PermissionMaskHelper makes them: viewer, editor.</summary>
        internal const ulong Viewer = 2, Editor = 31;

        /// <summary>One signed-up account: its client and the keychain and key pair it made.</summary>
        internal class User
        {
            public IRpcServiceExtended Rpc;
            public string Login, KeyChain, Revision, KeyPair;
        }

        internal static string NewUuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Registers and logs in, then makes a keychain and its service key pair as CryptoService
        /// does (the key blobs are opaque to the server).
        /// </summary>
        internal async Task<User> SignUp(string login, IRpcServiceExtended rpc = null)
        {
            rpc = rpc ?? SimpleIoc.Default.GetInstance<IRpcServiceExtended>(login);
            await AccountRpcTests.Register(rpc, server, login);
            await rpc.LoginPlainAsync(login, AccountRpcTests.Password);
            var user = new User { Rpc = rpc, Login = login, KeyChain = NewUuid(), Revision = NewUuid(), KeyPair = NewUuid() };
            Assert.True((await rpc.CreateKeyChain(new CreteRpcKeyPairRequest
            {
                ClientSalt = "salt", RevisionUUID = user.Revision, KeychainUUID = user.KeyChain, UsageType = 1,
                EncKeyPair = new RpcKeyPair { PublicKey = "kc-enc-pub", PrivateKey = "kc-enc-priv" },
                SignKeyPair = new RpcKeyPair { PublicKey = "kc-sign-pub", PrivateKey = "kc-sign-priv" },
            })).Success);
            Assert.True((await rpc.GenerateKeyPair(new RpcPasswardenKeyPair
            {
                ClientMetadata = "{}", ClientSalt = "salt", KeychainUUID = user.KeyChain, KeypairUUID = user.KeyPair,
                KeychainRevisionUUID = user.Revision, EncryptedKey = "service-key", TypeId = 1,
                EncKeyPair = new RpcKeyPair { PublicKey = "pub-" + login, PrivateKey = "priv" },
                SignKeyPair = new RpcKeyPair { PublicKey = "sign-pub", PrivateKey = "sign-priv" },
            })).Success);
            return user;
        }

        /// <summary>The access-token header is process-wide: each call goes with its user's token.</summary>
        internal static IRpcServiceExtended As(User user)
        {
            ClientRpcModule.AddHeaderItem("X-KS-ACCESS-TOKEN", user.Rpc.CurrentAccessToken);
            return user.Rpc;
        }

        /// <summary>A vault as SyncService makes one: client-made uuid, encrypted name and key.</summary>
        internal static async Task<RpcVault> NewVault(User owner)
        {
            return await As(owner).EditVault(new RpcVault
            {
                VaultUUID = NewUuid(), RpcName = "encrypted name", IsPersonal = true,
                AccountVault = new AccountVault { EcryptedKey = "vault key", KeyPairUUID = owner.KeyPair },
            });
        }

        internal static RecordType NewRecord(string vault, string payload = "encrypted payload")
        {
            return new RecordType { RpcRecord = new VaultRecord { RecordUUID = NewUuid(), VaultUUID = vault, PayLoad = payload } };
        }

        /// <summary>
        /// VaultsService's share: invite, then the vault key for the invitee's public key; the
        /// invitee confirms with the token of its invite.confirmation notification.
        /// </summary>
        private static async Task<VaultInviteData> Invite(User owner, User invitee, string vault, ulong mask)
        {
            var invite = (await As(owner).EditVaultInvites(new[] { new VaultInviteData { InviteeEmail = invitee.Login, PermissionMask = mask } }, vault)).Data[0];
            var key = await As(owner).GetKeyPairForInvite(invite.ID.ToString());
            await As(owner).ConnectVault(new ConnectVaultData
            {
                EncryptedKey = "vault key for " + key.InvitePublicKey.PublicKey, InviteId = invite.ID, KeyPairID = key.InvitePublicKey.UUID
            }, vault);
            return invite;
        }

        internal static async Task Share(User owner, User invitee, string vault, ulong mask)
        {
            await Invite(owner, invitee, vault, mask);
            var notice = (await As(invitee).GetAllNotification()).Last(n => n.RpcType == "invite.confirmation");
            await As(invitee).ConfirmVaultInvite((string)notice.Data["confirmtoken"]);
        }

        /// <summary>The HTTP status of a refused call (GET and PUT keep it in the inner Flurl error).</summary>
        private static int Status(Exception e)
        {
            return e is ResponseException r && r.ResponseCode != 0
                ? r.ResponseCode : (int)((FlurlHttpException)e.InnerException).Call.HttpStatus;
        }

        /// <summary>The event stream as SSEService reads it: HttpWebRequest, "data: " lines.</summary>
        private sealed class EventReader : IDisposable
        {
            private readonly WebResponse response;
            private readonly StreamReader reader;

            public EventReader(BackendServer server, string keyChain, string accessToken)
            {
                var request = WebRequest.CreateHttp(new RestClientBaseUrlProvider(server.Url).GetBaseUrl(BaseUrlKey.SSE) + $"?kc_uuid={keyChain}");
                request.Headers.Add("X-KS-ACCESS-TOKEN", accessToken);
                response = request.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
            }

            /// <summary>The next event of this type; others are passed over.</summary>
            public async Task<RpcNotificationBase> Next(string type)
            {
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (true)
                {
                    var read = reader.ReadLineAsync();
                    if (await Task.WhenAny(read, Task.Delay(TimeSpan.FromTicks(Math.Max(0, (deadline - DateTime.UtcNow).Ticks)))) != read)
                    {
                        throw new TimeoutException("no " + type + " event");
                    }
                    var line = await read ?? throw new EndOfStreamException();
                    if (line.StartsWith("d") && JsonConvert.DeserializeObject<RpcNotificationBase>(line.Substring(5)) is { } e && e.Type == type)
                    {
                        return e;
                    }
                }
            }

            public void Dispose()
            {
                reader.Dispose();
                response.Dispose();
            }
        }

        [Fact]
        public async Task A_shared_vault_reaches_the_invitee_through_its_stream_and_the_owners_record_change_follows()
        {
            var ann = await SignUp("ann@example.org");
            var bob = await SignUp("bob@example.org");
            var vault = await NewVault(ann);
            var record = await As(ann).EditVaultSingleRecord(vault.VaultUUID, NewRecord(vault.VaultUUID));

            using (var stream = new EventReader(server, bob.KeyChain, bob.Rpc.CurrentAccessToken))
            {
                var invite = await Invite(ann, bob, vault.VaultUUID, Editor);
                Assert.Equal(ann.Login, (string)(await stream.Next("has.new.invite")).Data["username"]);
                var token = (string)(await stream.Next("invite.confirmation")).Data["confirmtoken"];
                var confirmed = await As(bob).ConfirmVaultInvite(token);

                var seen = Assert.Single((await As(bob).GetVaults(bob.KeyPair, true)).Vaults);
                Assert.Equal(vault.VaultUUID, confirmed.VaultUUID);
                Assert.Equal("vault key for pub-" + bob.Login, seen.AccountVault.EcryptedKey);
                Assert.Equal(Editor, seen.PermissiomMask);
                Assert.Equal("encrypted payload", Assert.Single(seen.VaultRecords).PayLoad);

                record.RpcRecord.PayLoad = "changed payload";
                await As(ann).EditVaultSingleRecord(vault.VaultUUID, record);
                var change = await stream.Next("records.batch.updated");
                Assert.Equal(record.RecordUUID, (string)change.Data["records_uuid_list"]["updated"][0]["uuid"]);
                Assert.Equal(record.RpcRecord.RevisionID, (ulong)change.Data["records_uuid_list"]["updated"][0]["revision_id"]);
            }
        }

        [Fact]
        public async Task A_vault_goes_to_the_trash_and_back_and_the_vault_passed_in_takes_the_servers_state()
        {
            var ann = await SignUp("ann@example.org");
            var vault = await NewVault(ann);

            // The vault passed in takes the server's state, as VaultsService reads it after the call.
            await As(ann).SoftRemoveVault(vault);
            Assert.Equal(1, vault.Removed);
            await As(ann).RestoreSingleVault(vault);
            Assert.Equal(0, vault.Removed);
        }

        [Fact]
        public async Task A_vault_deleted_for_good_reads_as_removed_2_to_a_partner_leaves_its_list_and_refuses_its_upload()
        {
            // On vault.deleted.hard the partner's SyncService reads the vault before it drops it; a
            // vault missing from the list would go up again as the partner's own at its next merge.
            var ann = await SignUp("ann@example.org");
            var bob = await SignUp("bob@example.org");
            var vault = await NewVault(ann);
            await Share(ann, bob, vault.VaultUUID, Editor);

            await As(ann).HardRemoveVault(vault);
            var read = await As(bob).GetSingleVault(vault.VaultUUID);
            var upload = await Assert.ThrowsAsync<ResponseException>(() => As(bob).EditVault(read));

            Assert.Equal(2, read.Removed);
            Assert.Empty((await As(bob).GetVaults(bob.KeyPair, false)).Vaults);
            Assert.Equal(410, Status(upload));
        }

        [Fact]
        public async Task Records_come_in_pages_by_limit_and_offset_in_the_order_made()
        {
            var ann = await SignUp("ann@example.org");
            var vault = await NewVault(ann);
            var records = Enumerable.Range(0, 5).Select(i => NewRecord(vault.VaultUUID, "payload " + i)).ToArray();
            await As(ann).EditVaultRecords(vault.VaultUUID, records, false);

            var pages = new List<VaultRecord[]>();
            for (var offset = 0; offset < 6; offset += 2)
            {
                pages.Add((await As(ann).GetVaultRecords(vault.VaultUUID, new Dictionary<string, int> { ["limit"] = 2, ["offset"] = offset })).VaultRecords);
            }

            Assert.Equal(new[] { 2, 2, 1 }, pages.Select(p => p.Length));
            Assert.Equal(records.Select(r => r.RecordUUID), pages.SelectMany(p => p).Select(r => r.RecordUUID));
        }

        [Fact]
        public async Task Inviting_an_invited_email_again_fails_that_invite_alone_with_1022()
        {
            var ann = await SignUp("ann@example.org");
            var vault = await NewVault(ann);
            await As(ann).EditVaultInvites(new[] { new VaultInviteData { InviteeEmail = "carl@example.org", PermissionMask = Viewer } }, vault.VaultUUID);

            var replies = (await As(ann).EditVaultInvites(new[]
            {
                new VaultInviteData { InviteeEmail = "carl@example.org", PermissionMask = Viewer },
                new VaultInviteData { InviteeEmail = "dora@example.org", PermissionMask = Viewer },
            }, vault.VaultUUID)).Data;

            Assert.Equal(1022, replies[0].Errors.Single().Code);
            Assert.True(replies[1].Success);
            Assert.Equal(1, replies[1].InviteStatusId); // no account yet: nothing to share the key to
        }

        [Fact]
        public async Task A_partner_who_leaves_no_longer_sees_the_vault_and_the_owner_cannot_leave()
        {
            var ann = await SignUp("ann@example.org");
            var bob = await SignUp("bob@example.org");
            var vault = await NewVault(ann);
            await Share(ann, bob, vault.VaultUUID, Editor);

            Assert.True(await As(bob).LeaveVault(vault.VaultUUID));
            var owner = await Assert.ThrowsAsync<ResponseException>(() => As(ann).LeaveVault(vault.VaultUUID));

            Assert.Empty((await As(bob).GetVaults(bob.KeyPair, false)).Vaults);
            Assert.Equal(409, owner.ResponseCode);
            Assert.Single((await As(ann).GetSingleVault(vault.VaultUUID)).Partners);
        }

        [Fact]
        public async Task A_free_account_holds_one_vault_and_a_plan_set_by_the_test_allows_more_and_moving_records_between_them()
        {
            var ann = await SignUp("ann@example.org");
            var first = await NewVault(ann);
            var record = await As(ann).EditVaultSingleRecord(first.VaultUUID, NewRecord(first.VaultUUID));

            Assert.False((await As(ann).GetAccountStatusAsync(false)).CanCreateVaults);
            Assert.Equal(403, Status(await Assert.ThrowsAsync<ResponseException>(() => NewVault(ann))));
            server.SetPlan(ann.Login, "personal", DateTime.UtcNow.AddDays(30));
            var second = await NewVault(ann);
            var moved = await As(ann).MoveVaultRecord(new RecordTyteMoveRequest
            {
                RecordUUID = record.RecordUUID, VaultUUID = first.VaultUUID, NewRecordUUID = NewUuid(), NewVaultUUID = second.VaultUUID, Payload = "re-encrypted"
            });

            Assert.True((await As(ann).GetAccountStatusAsync(false)).IsPaidUser);
            Assert.Empty((await As(ann).GetVaultRecords(first.VaultUUID, new Dictionary<string, int>())).VaultRecords);
            Assert.Equal("re-encrypted", Assert.Single((await As(ann).GetVaultRecords(second.VaultUUID, new Dictionary<string, int>())).VaultRecords).PayLoad);
            Assert.Equal(second.VaultUUID, moved.VaultUUID);
        }

        [Fact]
        public async Task Family_invites_need_the_paid_family_plan_and_the_invitee_joins_through_its_notification()
        {
            // The owner invites through ManageFamilyService as App() registers it (ManageFamilyViewModel's
            // invite command calls InviteNewMembers); the invitee accepts as NotificationToFamilyViewModel does.
            // The owner signs up last, so the process-wide access token is hers when the service calls.
            var bob = await SignUp("bob@example.org");
            var ann = await SignUp("ann@example.org", SimpleIoc.Default.GetInstance<IRpcServiceExtended>());
            AccountSideTests.RegisterAccountServices();
            SimpleIoc.Default.Register<IManageFamilyService, ManageFamilyService>();
            var family = SimpleIoc.Default.GetInstance<IManageFamilyService>();
            var free = await Assert.ThrowsAsync<ResponseException>(() => family.InviteNewMembers(new[] { bob.Login }));
            server.SetPlan(ann.Login, "family", DateTime.UtcNow.AddDays(30));

            var sent = await family.InviteNewMembers(new[] { bob.Login, ann.Login });
            var notice = (await As(bob).GetAllNotification()).Single(n => n.RpcType == "teams.slave.new_invite");
            Assert.True((await As(bob).GetAccountStatusAsync(false)).HasTeamsInvites);
            Assert.True(await As(bob).AcceptInviteBySlave((string)notice.Data["invite_uuid"]));

            Assert.Equal(403, free.ResponseCode);
            Assert.Equal(new (string, int?)[] { (bob.Login, null), (ann.Login, 1035) }, sent);
            var status = await As(bob).GetAccountStatusAsync(false);
            Assert.Equal(("family", true, 2), (status.Plan, status.IsPaidUser, status.TeamMemberType));
            Assert.Equal(ann.Login, (await As(bob).GetTeamsStatus()).AdminUsername);
            Assert.Empty(await As(bob).GetAllNotification());
        }

        [Fact]
        public async Task A_password_change_adds_a_keychain_revision_and_rebinds_the_key_pair_to_it()
        {
            var ann = await SignUp("ann@example.org");
            var edit = new RpcKeyChainEdit
            {
                KeychainUUIDForRequest = ann.KeyChain, ParentUUID = ann.Revision, RevisionUUID = NewUuid(), ClientSalt = "new salt",
                EncryptedKey = "old key under new", EncKeyPair = new RpcKeyPair { PublicKey = "p2" }, SignKeyPair = new RpcKeyPair { PublicKey = "s2" },
            };

            var keychain = await As(ann).EditKeyChain(edit, "");
            var keyPair = await As(ann).EditServiceKeyChain(new RpcPasswardenKeyPairEdit { EncryptedKey = "service key 2", KeychainRevisionUUID = edit.RevisionUUID }, ann.KeyChain, "");
            await As(ann).SendDeleteToKeyChain(ann.KeyChain, ann.Revision);
            var stale = await Assert.ThrowsAsync<ResponseException>(() => As(ann).EditKeyChain(edit, ""));

            Assert.Equal(edit.RevisionUUID, keychain.CurrentKeyPair.RevisionUUID);
            Assert.Equal(("old key under new", edit.RevisionUUID), (keychain.OldKeyPairs.Single().EncryptedKey, keychain.OldKeyPairs.Single().ReplacedUUID));
            Assert.Equal((ann.KeyPair, edit.RevisionUUID), (keyPair.KeypairUUID, keyPair.KeychainRevisionUUID));
            Assert.Empty((await As(ann).GetAllKeyChains()).Data.Single().OldKeyPairs);
            Assert.Equal(409, Status(stale));
        }
    }
}
