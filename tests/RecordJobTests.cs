using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The record jobs' rules that load under Mono. The grids, PayloadGenerator.GeneratePayload and
    /// ExternalNavigationViewModel name WPF types, so their own code is not run here.
    /// </summary>
    public class RecordJobTests
    {
        /// <summary>
        /// The edit grid is built on RecordType.Copy: it reads the record's payload and identity, and
        /// what is written to it (the typed values, a decrypted payload) leaves the record as it was.
        /// </summary>
        [Fact]
        public void EditCopyReadsTheRecordAndLeavesItAlone()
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
