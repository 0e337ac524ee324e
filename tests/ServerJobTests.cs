using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.Stubs.Server;
using Xunit;
using static Passwarden.Tests.ExtendedRpcTests;

namespace Passwarden.Tests
{
    /// <summary>
    /// The server stand-in's answers that the app's jobs stop on (a late family invitee, the
    /// purchases page, the second factor), through the client as the ExtendedRpcTests host it.
    /// </summary>
    public class ServerJobTests : IDisposable
    {
        private readonly ExtendedRpcTests host = new ExtendedRpcTests();

        public void Dispose()
        {
            host.Dispose();
        }

        [Fact]
        public async Task An_address_invited_to_a_family_before_it_registers_finds_the_invite_notification_and_joins_through_it()
        {
            // Its status says invites, so AccountService opens NotificationToFamilyPage, which acts on that notification.
            var ann = await host.SignUp("ann@example.org");
            host.server.SetPlan(ann.Login, "family", DateTime.UtcNow.AddDays(30));
            await As(ann).InviteNewMembersFamily(new[] { "carol@example.org" });

            var carol = await host.SignUp("carol@example.org");
            var notice = Assert.Single(await As(carol).GetAllNotification());

            Assert.True((await As(carol).GetAccountStatusAsync(false)).HasTeamsInvites);
            Assert.Equal("teams.slave.new_invite", notice.RpcType);
            Assert.True(await As(carol).AcceptInviteBySlave((string)notice.Data["invite_uuid"]));
        }

        [Fact]
        public async Task The_purchases_page_loads_the_plans_and_tells_the_family_plan_apart()
        {
            // As PurchasesViewModel.GetPurchases loads them, through PurchasesService as App() registers it.
            var ann = await host.SignUp("ann@example.org");
            AccountSideTests.RegisterAccountServices();
            SimpleIoc.Default.Register<PurchasesService>();
            var purchases = SimpleIoc.Default.GetInstance<PurchasesService>();
            As(ann);

            await purchases.LoadAsync("com.zalsator.passwarden", "passwarden");

            Assert.True(purchases.isPurchasesAvailable);
            Assert.Contains(purchases.Subscriptions, s => s.IsFamilySubscription);
            Assert.Contains(purchases.Subscriptions, s => !s.IsFamilySubscription);
        }

        [Fact]
        public async Task With_the_second_factor_on_sign_in_asks_for_the_mailed_code_refuses_a_wrong_one_and_takes_the_right_one()
        {
            var ann = await host.SignUp("ann@example.org");
            host.server.SetSecondFactor(ann.Login);

            var challenge = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password);
            var wrong = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password, 3, "000000");
            var right = await ann.Rpc.LoginPlainAsync(ann.Login, AccountRpcTests.Password, 3, host.server.Accounts.Mailed[(ann.Login, Mail.TfaCode)]);

            Assert.Equal((true, 3), (challenge.TFARequired, challenge.TFAType));
            Assert.True(wrong.TFARequired);
            Assert.False(right.TFARequired);
            Assert.NotEmpty(right.AccessToken);
        }
    }
}
