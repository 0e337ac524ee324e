using System;
using System.Threading.Tasks;
using Passwarden.Stubs.Server;
using RpcBase.Client;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.RequestBuilding;
using Xunit;

// ClientRpcModule keeps its headers in static state, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Passwarden.Tests
{
    /// <summary>
    /// The account jobs through RpcService, joined as App() joins it, against the server stand-in
    /// on the loopback address, which the client reaches through the ServerUrl root.
    /// </summary>
    public class AccountRpcTests : IDisposable
    {
        private class NoDecoder : IRotatorDecoder
        {
            public string DecryptString(string inputString, string jsonKeys)
            {
                throw new NotSupportedException();
            }
        }

        private const string Login = "ann@example.org";
        internal const string Password = "correct horse";

        private readonly BackendServer server = new BackendServer();
        private readonly RpcService rpc;

        static AccountRpcTests()
        {
            // As App() does, once a process.
            RestClientErrorHandling.Register();
            ClientRpcModule.AppSecret = "test-secret";
            ClientRpcModule.Register(new RpcLibraryTests.InfoProvider());
        }

        public AccountRpcTests()
        {
            server.Start(LoopbackHttp.FreePort());
            ClientRpcModule.ClearHeadersCache();
            rpc = new RpcService(new RequestBuilder(new RpcLibraryTests.InfoProvider()), ServerClient(server), new RpcLibraryTests.Localizer());
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>The REST client as App() joins it (rotator over the ServerUrl root, decorator), on the server.</summary>
        internal static IRestClient ServerClient(BackendServer server)
        {
            var rotator = new RotatorImpl(new RestClientBaseUrlProvider(server.Url), new NoDecoder(), ("", "", ""));
            return new RestClientDecorator(new RestClient(rotator), rotator);
        }

        /// <summary>Registers the login with Password and, unless told not to, confirms it with the mailed code.</summary>
        internal static async Task Register(IRpcService rpc, BackendServer server, string login, bool confirm = true)
        {
            await rpc.RegisterAccountAsync(login, Password, "Ann", "Lee", null, null, true, false);
            if (confirm)
            {
                await rpc.ConfirmAccountRequet(login, server.Accounts.Mailed[(login, Mail.Confirmation)]);
            }
        }

        private string Mailed(Mail kind)
        {
            return server.Accounts.Mailed[(Login, kind)];
        }

        private Task Register(bool confirm = true)
        {
            return Register(rpc, server, Login, confirm);
        }

        /// <summary>
        /// Password sign-in. RpcService keeps the token but sends it only after a one-time-code
        /// sign-in; the app's RpcService subclass puts it on the header, as done here.
        /// </summary>
        private async Task<IResponseLogin> LogIn()
        {
            var response = await rpc.LoginPlainAsync(Login, Password);
            ClientRpcModule.AddHeaderItem("X-KS-ACCESS-TOKEN", response.AccessToken);
            return response;
        }

        [Fact]
        public async Task User_status_offers_registration_then_the_password_page()
        {
            Assert.Equal(1, (await rpc.CheckUserStatusAsync(Login)).Status);
            await Register();
            Assert.Equal(2, (await rpc.CheckUserStatusAsync(Login)).Status);
        }

        [Fact]
        public async Task A_registered_account_confirmed_with_the_mailed_code_logs_in_and_reads_its_user_info()
        {
            await Register();

            var login = await LogIn();
            var info = await rpc.GetUserInfo();

            Assert.True(login.Confirmed);
            Assert.Equal(Login, login.Username);
            Assert.NotEmpty(login.RefreshToken);
            Assert.True(info.IsConfirmed);
            Assert.False(info.IsNeedConfirmation);
        }

        [Fact]
        public async Task Registering_a_taken_login_gives_310()
        {
            await Register();
            var ex = await Assert.ThrowsAsync<ResponseException>(() => Register());
            Assert.Equal(310, ex.ResponseCode);
        }

        [Fact]
        public async Task A_wrong_confirmation_code_gives_307_and_a_resent_code_confirms()
        {
            await Register(confirm: false);
            var ex = await Assert.ThrowsAsync<ResponseException>(() => rpc.ConfirmAccountRequet(Login, "000"));
            Assert.Equal(307, ex.ResponseCode);

            Assert.True(await rpc.SendMailConfirmation(Login));
            Assert.True((await rpc.ConfirmAccountRequet(Login, Mailed(Mail.Confirmation))).Success);
        }

        [Fact]
        public async Task An_unconfirmed_account_logs_in_but_its_user_info_asks_for_confirmation()
        {
            // The app turns this user info into its 311 "Account is not confirmed" and waits.
            await Register(confirm: false);

            Assert.False((await LogIn()).Confirmed);
            var info = await rpc.GetUserInfo();
            Assert.False(info.IsConfirmed);
            Assert.True(info.IsNeedConfirmation);
        }

        [Fact]
        public async Task The_refresh_token_logs_in_again_and_ends_the_old_session()
        {
            await Register();
            var first = await LogIn();

            var second = await rpc.LoginWithRefreshToken(first.RefreshToken);
            Assert.NotEqual(first.AccessToken, second.AccessToken);

            ClientRpcModule.AddHeaderItem("X-KS-ACCESS-TOKEN", first.AccessToken);
            var ex = await Assert.ThrowsAsync<InvalidSessionException>(() => rpc.GetUserInfo());
            Assert.Equal(401, ex.ResponseCode);
            ClientRpcModule.AddHeaderItem("X-KS-ACCESS-TOKEN", second.AccessToken);
            Assert.True((await rpc.GetUserInfo()).IsConfirmed);
        }

        [Fact]
        public async Task After_logout_the_old_token_gives_401_and_the_refresh_token_the_logout_reply_503()
        {
            await Register();
            var login = await LogIn();
            await rpc.LogoutAsync();

            ClientRpcModule.AddHeaderItem("X-KS-ACCESS-TOKEN", login.AccessToken);
            Assert.Equal(401, (await Assert.ThrowsAsync<InvalidSessionException>(() => rpc.GetUserInfo())).ResponseCode);
            var ex = await Assert.ThrowsAsync<InvalidSessionException>(() => rpc.LoginWithRefreshToken(login.RefreshToken));
            Assert.Equal(503, ex.ResponseCode);
        }

        [Fact]
        public async Task A_fast_account_logs_in_with_the_mailed_one_time_password()
        {
            await rpc.RegisterFastAccountAsync(Login, null, "Ann", "Lee", null, null, true, false);
            Assert.Equal(3, (await rpc.CheckUserStatusAsync(Login)).Status);

            await rpc.LoginWithoutPasswordPlainAsync(Login);
            var ex = await Assert.ThrowsAsync<ResponseException>(() => rpc.ConfirmOneTimePasswordRequet(Login, "000"));
            Assert.Equal(307, ex.ResponseCode);
            Assert.True((await rpc.ConfirmOneTimePasswordRequet(Login, Mailed(Mail.OneTimePassword))).Success);
            Assert.True((await rpc.GetUserInfo()).IsConfirmed);
        }

        [Fact]
        public async Task Password_recovery_mails_a_code_and_an_unknown_login_gives_502()
        {
            await Register();
            await rpc.RecoveryPasswordMailSendAsync(Login);
            Assert.NotEmpty(Mailed(Mail.Recovery));

            var ex = await Assert.ThrowsAsync<ResponseException>(() => rpc.RecoveryPasswordMailSendAsync("bob@example.org"));
            Assert.Equal(502, ex.ResponseCode);
        }
    }
}
