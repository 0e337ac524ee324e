using Passwarden.App.Models.Import.OnePassword;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    /// <summary>
    /// Converts an imported social security number as the .1pif converter does: the item's section fields
    /// carry the same ids.
    /// </summary>
    class OnePasswordPUXSocialSecurityNumber : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            var ssn = VaultItem.GetSecureContents().ToObject<OnePasswordSsnUSTypeName>();
            RecordType = ssn.Convert(vault);
            IsFieldLengthExceeded = ssn.IsFieldLengthExceeded;
            SetTitle(VaultItem.Overview?.Title);
            return RecordType;
        }
    }
}
