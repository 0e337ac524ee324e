using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The record jobs' rules that load under Mono. The grids, PayloadGenerator.GeneratePayload and
    /// ExternalNavigationViewModel name WPF types, so their own code is not run here: saving and
    /// moving a record build its payload through PayloadGenerator, and a restore ends in a SendEx
    /// message.
    /// </summary>
    public class RecordJobTests
    {
        /// <summary>
        /// A record trashed as VaultsService.SoftDeleteRecord trashes it, through SyncService as App()
        /// registers it: the server keeps it in the vault's trash and the record takes the server's
        /// trashed copy.
        /// </summary>
        [Fact]
        public async Task A_saved_record_trashed_through_SyncService_is_in_the_servers_trash_and_takes_its_revision()
        {
            using (var host = new ExtendedRpcTests())
            {
                VaultJobTests.RegisterSyncService();
                var rpc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                var vault = await ExtendedRpcTests.NewVault(await host.SignUp("ann@example.org", rpc));
                var record = await rpc.EditVaultSingleRecord(vault.VaultUUID, ExtendedRpcTests.NewRecord(vault.VaultUUID));
                var created = record.RpcRecord.RevisionID;

                await SimpleIoc.Default.GetInstance<SyncService>().SoftRemoveRecord(record, vault.VaultUUID);

                var trashed = (await rpc.GetVaultRecords(vault.VaultUUID, new Dictionary<string, int>())).VaultRecords.Single();
                Assert.Equal(1, trashed.Removed);
                Assert.True(trashed.RevisionID > created);
                Assert.Equal(trashed.RevisionID, record.RpcRecord.RevisionID);
            }
        }

        /// <summary>
        /// The edit grid is built on RecordType.Copy: it reads the record's payload and identity, and
        /// what is written to it (the typed values, a decrypted payload) leaves the record as it was.
        /// </summary>
        [Fact]
        public void The_edit_copy_reads_the_record_and_leaves_it_alone()
        {
            var record = new RecordType { ID = RecordType.Login, RecordComponents = new[] { new RecordComponent { Field = "title", Value = "Mail" } },
                RpcRecord = new VaultRecord { RecordUUID = "record-1", VaultUUID = "vault-1", PayLoad = "sealed" } };

            var copy = record.Copy();
            Assert.Equal(new[] { "record-1", "vault-1", "sealed" }, new[] { copy.RecordUUID, copy.RpcRecord.VaultUUID, copy.Payload });
            copy.RecordComponents[0].Value = "Typed";
            copy.RpcRecord.PayLoad = "{}";

            Assert.Equal(new[] { "Mail", "sealed" }, new[] { record.RecordComponents[0].Value, record.Payload });
        }
    }
}
