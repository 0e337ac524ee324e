/*
 * Grouping modes for listed items: vaults with records, records alone, or none. None is listed
 * last, so it is not zero.
 */
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Controls
{
    public enum GroupType
    {
        VaultsAndRecords,
        OnlyRecords,
        None
    }
}
