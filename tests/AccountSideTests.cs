using System;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.Stubs.Server;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The app's account-side services, registered in SimpleIoc as App() registers them, against
    /// the server stand-in reached through the ServerUrl root.
    /// </summary>
    public class AccountSideTests : ServerTestBase
    {
        public AccountSideTests()
        {
            RegisterAccountServices();
        }

        /// <summary>The account services and what they resolve, as App() registers them, over the registered RPC.</summary>
        internal static void RegisterAccountServices()
        {
            SimpleIoc.Default.Register<IUpdateService, UpdateService>();
            SimpleIoc.Default.Register<ISettings, Settings>();
            SimpleIoc.Default.GetInstance<ISettings>().LoadCommon();
            SimpleIoc.Default.Register<AesEncoder>();
            SimpleIoc.Default.Register<StorageService>();
            SimpleIoc.Default.Register<AccountService>();
        }

        private async Task SignIn(string login)
        {
            var rpc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            await AccountRpcTests.Register(rpc, server, login);
            await rpc.LoginPlainAsync(login, AccountRpcTests.Password);
        }

        [Fact]
        public async Task The_update_check_finds_a_release_newer_than_the_running_file_version_and_not_the_same_one()
        {
            await SignIn("ann@example.org");
            var updates = SimpleIoc.Default.GetInstance<IUpdateService>();
            var running = Version.Parse(updates.AppVersion.FileVersion);

            server.Data.Release = new Release { Version = new Version(running.Major, running.Minor + 1).ToString(), Url = "http://localhost/setup.exe" };
            Assert.True(await updates.CheckIsUpdateExist());
            server.Data.Release.Version = running.ToString();
            Assert.False(await updates.CheckIsUpdateExist());
        }

        [Fact]
        public async Task An_update_check_that_cannot_reach_the_server_answers_no_update()
        {
            // The shell runs the check in a finally block: a failure must not replace the sign-in's.
            await SignIn("ann@example.org");
            server.Data.Release = new Release { Version = "999.0", Url = "http://localhost/setup.exe" };
            server.Stop();

            Assert.False(await SimpleIoc.Default.GetInstance<IUpdateService>().CheckIsUpdateExist());
        }

        [Fact]
        public async Task The_trial_page_offers_carry_their_buy_address_and_the_account_stays_unpaid()
        {
            await SignIn("ann@example.org");
            SimpleIoc.Default.Register<PurchasesService>();
            SimpleIoc.Default.Register<IDeviceInfo, DeviceInfoProvider>();
            SimpleIoc.Default.Register<IApplicationInfo, ApplicationInfoProvider>();
            SimpleIoc.Default.Register<IAesEncoder>(() => SimpleIoc.Default.GetInstance<AesEncoder>());
            SimpleIoc.Default.Register<IMailingService, MailingService>();
            // TrialService's constructor takes the WPF-typed navigation service; the load uses none of it.
            SimpleIoc.Default.Register<ITrialService>(() => (TrialService)FormatterServices.GetUninitializedObject(typeof(TrialService)));
            SimpleIoc.Default.Register<IRequestUIService, RequestUIService>();
            SimpleIoc.Default.Register<IBlurRequestUIService, BlurRequestUIService>();

            // The constructor starts the load; a button hands its offer's URL to the browser.
            var trial = new TrialPageViewModel();
            for (int i = 0; i < 200 && trial.PurchaseLoaderStatus == PurchaseLoaderStatus.Loading; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal((server.Url + "/buy/4", server.Url + "/buy/5"), (trial.ItemSource.URL, trial.FamilyItemSource.URL));
            await new WebClient().DownloadStringTaskAsync(trial.ItemSource.URL);
            Assert.False((await SimpleIoc.Default.GetInstance<IRpcServiceExtended>().GetAccountStatusAsync(false)).IsPaidUser);
        }

        [Fact]
        public void A_store_price_changed_by_an_amount_keeps_its_currency_sign_in_a_region_whose_code_names_no_language()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal("$10.00", "$9.99".ModifyFormattedPrice(1, StringExtensions.Operations.Plus));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task A_wrong_password_on_the_sign_in_page_gives_302_with_the_text_its_dialog_shows_and_signs_nobody_in()
        {
            // AuthService.LoginCallback calls this and hands the exception to SendResponseExceptionToUI,
            // which shows the message when the server sent no title or description. (AuthService does
            // not load under Mono, and a sign-in that succeeds ends in MessengerExtensions.SendEx,
            // whose await of DispatcherHelper.RunAsync has no DispatcherOperation.GetAwaiter there.)
            const string login = "ann@example.org";
            await AccountRpcTests.Register(SimpleIoc.Default.GetInstance<IRpcServiceExtended>(), server, login);
            var accounts = SimpleIoc.Default.GetInstance<AccountService>();

            var ex = await Assert.ThrowsAsync<ResponseException>(() => accounts.LoginAsync(login, "wrong", true));

            Assert.Equal(302, ex.ResponseCode);
            Assert.Equal("Invalid user name or password", ex.Message);
            Assert.Null(ex.CustomErrorTitle);
            Assert.Null(ex.CustomErrorDesc);
            Assert.False(accounts.IsLogged);
        }
    }
}
