using Passwarden.App.Models.Import.OnePassword;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    /// <summary>
    /// Converts an imported software licence as the .1pif converter does: the item's section fields
    /// carry the same ids.
    /// </summary>
    class OnePasswordPUXSoftwareLicence : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            var licence = VaultItem.GetSecureContents().ToObject<OnePasswordLicenseTypeName>();
            RecordType = licence.Convert(vault);
            IsFieldLengthExceeded = licence.IsFieldLengthExceeded;
            SetTitle(VaultItem.Overview?.Title);
            return RecordType;
        }
    }
}
