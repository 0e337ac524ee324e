using System.Linq;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.AppServices;
using Passwarden.App.Views;
using Flurl.Http;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Threading.Tasks;
using RpcClient.Rpc.Extended;

namespace Passwarden.App.ViewModels
{
    public class NotificationSBGridViewModel : ViewModelBase
    {
        public InternalNavigationNotificationSBItem SBItem { get; private set; }
        private static IRpcServiceExtended rpcServiceExtended;
        private static IExternalNavigationService externalNavigationService;
        private static AccountService accountService;
        private static ISimpleCategoryService simpleCategoryService;

        /// <summary>
        /// Runs once for the type, before the first instance or static member use.
        /// </summary>
        static NotificationSBGridViewModel()
        {
            rpcServiceExtended              = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            externalNavigationService       = SimpleIoc.Default.GetInstance<IExternalNavigationService>();
            accountService                  = SimpleIoc.Default.GetInstance<AccountService>();
            simpleCategoryService           = SimpleIoc.Default.GetInstance<ISimpleCategoryService>();
        }

        public NotificationSBGridViewModel(InternalNavigationNotificationSBItem salesBannerItem)
        {
            SBItem = salesBannerItem;
        }

        public async Task ProcessUrl(string url)
        {
            if (url.StartsWith("passwarden://purchases/?bundle_id=")) {
                externalNavigationService.Navigate<PurchasesViewModel>(url.Substring("passwarden://purchases/?bundle_id=".Length));
            } else if (url.StartsWith("passwarden://office")) {
                await ProcessRedirectToOfficePage(url.Substring("passwarden://office".Length));
            } else if (url.StartsWith("passwarden://site")) {
                await ProcessRedirectToSitePage(url.Substring("passwarden://site".Length));
            } else {
                await SwitchToAppTab(url.Substring("passwarden://".Length));
            }

            // The click status is sent after routing for every link, including paths
            // SwitchToAppTab does not recognize. An exception thrown during routing skips it.
            await rpcServiceExtended.SendSalesBannerClickedStatus(SBItem.GetNotificationId().ToString());
        }

        private async Task SwitchToAppTab(string tabPath)
        {
            // Order matters: settings/security and settings/account must be tested before the bare
            // settings prefix, which would also match them. Paths that match nothing do nothing.
            if (tabPath.StartsWith("new_security_notes")) {
                // Picks the category page whose SimpleCategoryViewModel has
                // CategoryType.SecureNotes. If none matches, the default from FirstOrDefault is
                // passed on.
                SimpleCategoryPage secNotesPage = simpleCategoryService.SimpleCategoryPages.FirstOrDefault(cur => (cur.DataContext as SimpleCategoryViewModel).CategoryType == CategoryType.SecureNotes);
                externalNavigationService.Navigate(secNotesPage, "new_security_notes");
            } else if (tabPath.StartsWith("settings/security")) {
                externalNavigationService.Navigate<SettingsViewModel>("security");
            } else if (tabPath.StartsWith("settings/account")) {
                externalNavigationService.Navigate<SettingsViewModel>("account");
            } else if (tabPath.StartsWith("settings")) {
                externalNavigationService.Navigate<SettingsViewModel>(null);
            } else if (tabPath.StartsWith("purchases")) {
                externalNavigationService.Navigate<PurchasesViewModel>(null);
            } else if (tabPath.StartsWith("msstore")) {
                await OpenStringUrlAsync("ms-windows-store://pdp/?ProductId=9PF0ZF86W5HK");
            }
        }

        private async Task ProcessRedirectToOfficePage(string path)
        {
            var autoLoginUrl = accountService.AutoLoginUrl;
            if (string.IsNullOrEmpty(autoLoginUrl))
                return;

            // Replaces /auth with the banner path, or keeps it when the path is empty, then
            // appends tracking parameters. For example, /auth/a/b/c with path /billing becomes
            // /billing/a/b/c?utm_source=win_client&utm_medium=sales_banner. Replace affects every
            // /auth occurrence.
            var officeUrl = autoLoginUrl.Replace("/auth", string.IsNullOrEmpty(path) ? "/auth" : path) + "?utm_source=win_client&utm_medium=sales_banner";
            await OpenStringUrlAsync(officeUrl);
        }

        private async Task ProcessRedirectToSitePage(string path)
        {
            var autoLoginUrl = accountService.AutoLoginUrl;
            if (string.IsNullOrEmpty(autoLoginUrl))
                return;
            
            // Keeps the text from the first /auth onward, dropping the scheme and host.
            autoLoginUrl = autoLoginUrl.Substring(autoLoginUrl.IndexOf("/auth"));

            string sess = "";
            string usr = "";
            string sig = "";

            // Splitting "/auth/S/U/G" on '/' and dropping empty parts gives [auth, S, U, G], so
            // index 1 is the session, 2 the user and 3 the signature. sess needs at least 3 parts,
            // while usr and sig need at least 4. So [auth, S, U] yields only sess, and the user is
            // left empty.
            var autoLoginUrlParts = autoLoginUrl.Split('/').Where(i => !string.IsNullOrEmpty(i)).ToArray();
            if (autoLoginUrlParts.Length > 2) sess = autoLoginUrlParts[1];
            if (autoLoginUrlParts.Length > 3) usr = autoLoginUrlParts[2];
            if (autoLoginUrlParts.Length >= 4) sig = autoLoginUrlParts[3];
            
            // Parts that were not found are sent as empty query values.
            string siteUrl = "https://www.zalsator.com/passwarden" + path + "?sess=" + sess +
                                        "&usr=" + usr +
                                        "&sig=" + sig +
                                        "&utm_source=win_store_client&utm_medium=sales_banner";
            
            await OpenStringUrlAsync(siteUrl);
        }

        /// <summary>
        /// Launches the URL through Process.Start and swallows any launch failure, so callers never
        /// see an error. There is no await, so the task completes synchronously.
        /// </summary>
        private async Task OpenStringUrlAsync(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
            }
            catch (System.Exception)
            {
            }
        }

        private RelayCommand reloadSalesBannerCommand;
        public RelayCommand ReloadSalesBannerCommand
        {
            // Unlike the other commands in these view models, this one is created on first read
            // and cached, so every read returns the same instance.
            get => reloadSalesBannerCommand ?? (reloadSalesBannerCommand = new RelayCommand
            (
                async () =>
                {
                    try
                    {
                        // Loading is set before the request. On success SBItem.Update decides the
                        // resulting state, and any failure drops the state to NotLoaded.
                        SBItem.SalesBannerState = SalesBannerState.Loading;

                        var response = await rpcServiceExtended.GetSalesBanner();
                        SBItem.Update(response);
                    }
                    catch (System.Exception exc)
                    {
                        SBItem.SalesBannerState = SalesBannerState.NotLoaded;
                    }
                },
                false
            ));
            
        }
    }
}
