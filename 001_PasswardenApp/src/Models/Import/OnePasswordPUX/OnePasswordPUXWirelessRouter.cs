using Passwarden.App.Models.Import.OnePassword;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    /// <summary>
    /// Converts an imported wireless router as the .1pif converter does: the item's section fields
    /// carry the same ids.
    /// </summary>
    class OnePasswordPUXWirelessRouter : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            var router = VaultItem.GetSecureContents().ToObject<OnePasswordRouterTypeName>();
            RecordType = router.Convert(vault);
            IsFieldLengthExceeded = router.IsFieldLengthExceeded;
            SetTitle(VaultItem.Overview?.Title);
            return RecordType;
        }
    }
}
