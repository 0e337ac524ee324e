using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Helpers;
using RpcClient.Rpc.Extended;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// Session renewal through RpcServiceDecorator as App() registers it, against the server stand-in.
    /// </summary>
    public class SessionRenewalTests : ServerTestBase
    {
        [Fact]
        public async Task An_expired_access_token_with_a_refused_refresh_token_ends_the_session_with_an_empty_result()
        {
            // The renewal that succeeds re-signs the headers through CryptoService, which does not
            // load under Mono (it names the WPF App): only the refused renewal runs here.
            const string login = "ann@example.org";
            var rpc = (RpcServiceDecorator)SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            await AccountRpcTests.Register(rpc, server, login);
            var expired = 0;
            rpc.SessionExpiredEvent += () => { expired++; return Task.CompletedTask; };
            server.Accounts.AccessTokenLifetime = TimeSpan.Zero;
            await rpc.LoginPlainAsync(login, AccountRpcTests.Password);
            rpc.SetRefreshToken("stale");

            Assert.Null(await rpc.GetUserInfo());
            Assert.NotEqual(0, expired);
        }
    }
}
