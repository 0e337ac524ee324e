/*
 * Exposes the app version as FileVersionInfo, checks asynchronously for an update and shows its
 * dialog.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    public interface IUpdateService
    {
        FileVersionInfo AppVersion { get; }

        Task<bool> CheckIsUpdateExist();

        Task ShowUpdateDialog();
    }
}
