using System.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    /// <summary>
    /// Imports an SSH key as a secure note: key type, public key, fingerprint and private key
    /// become labelled lines before the item's notes.
    /// </summary>
    class OnePasswordPUXSHHKey : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            var key = VaultItem.Details?.Sections?.SelectMany(cur => cur.Fields).Select(cur => cur["value"]?["sshKey"]).FirstOrDefault(cur => cur != null);
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
            SetTitle(VaultItem.Overview?.Title);
            PutNotes(("Key type", (string)key?["metadata"]?["keyType"]),
                     ("Public key", (string)key?["metadata"]?["publicKey"]),
                     ("Fingerprint", (string)key?["metadata"]?["fingerprint"]),
                     ("Private key", (string)key?["privateKey"]),
                     ("Notes", VaultItem.Details?.NotesPlain));
            return RecordType;
        }
    }
}
