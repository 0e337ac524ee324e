using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MetroLog;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Asks the server whether a release newer than this executable's file version is out.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        private static ILogger Logger
        {
            get { return LogManagerFactory.DefaultLogManager.GetLogger<UpdateService>(); }
        }
        private readonly IRpcServiceExtended rpcService;

        public FileVersionInfo AppVersion { get; } = FileVersionInfo.GetVersionInfo(typeof(UpdateService).Assembly.Location);

        private IAppUpdateInfo update;

        public UpdateService(IRpcServiceExtended rpcService)
        {
            this.rpcService = rpcService;
        }

        /// <summary>
        /// False when no update is out or the server can't be asked: the shell calls this in a
        /// finally block, where a failure must not replace the sign-in's own.
        /// </summary>
        public async Task<bool> CheckIsUpdateExist()
        {
            try
            {
                var info = await rpcService.CheckForUpdate(AppVersion.FileVersion);
                if (info?.UpdateAvailable == true)
                {
                    Logger.Info($"Update {info.UpdateVersion} is out: {info.UpdateUrl}");
                    update = info;
                }
                return info?.UpdateAvailable == true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Update check failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Tells the user of the update the last check found; OK opens its address. Like the check,
        /// it runs in the shell's finally block, so a failure is only logged.
        /// </summary>
        public async Task ShowUpdateDialog()
        {
            try
            {
                var dialog = new ModalDialog("UPDATE_AVAILABLE_TITLE".GetLocalizedString(), "UPDATE_AVAILABLE_TEXT".GetLocalizedStringWithArg(update.UpdateVersion), showClose: true);
                await dialog.ShowAsync();
                if (dialog.ResultObject?.Result == true)
                {
                    Process.Start(new ProcessStartInfo(update.UpdateUrl));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Update not shown", ex);
            }
        }
    }
}
