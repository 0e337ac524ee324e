/*
 * Vault permission bit flags stored as long. Each member is one bit, so sets combine with OR:
 * RECORD_VIEW | RECORD_EDIT = 2 + 16 = 18.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Passwarden.App.Helpers
{
    [Flags]
    public enum PermissionVaultType : long
    {
        RECORD_CREATE = 1,
        RECORD_VIEW = 2,
        RECORD_SOFT_DELETE = 4,
        RECORD_DELETE = 8,
        RECORD_EDIT = 16,
        VAULT_EDIT = 32,
        VAULT_SOFT_DELETE = 64,
        VAULT_DELETE = 128,
        VAULT_INVITE = 256,
        VAULT_CHANGE_PERMISSION = 512,
        VAULT_PARTNER_REMOVE = 1024
    }
}
