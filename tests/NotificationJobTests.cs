using System;
using System.Linq;
using System.Threading.Tasks;
using Passwarden.App.Helpers;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The notifications page's list. NotificationService and its entries name WPF types (an entry's
    /// icon), so under Mono its rule is run one level lower: ReinitList shows each notification the
    /// server kept that NotificationGenerator reads as an event for the user.
    /// </summary>
    public class NotificationJobTests : IDisposable
    {
        private readonly ExtendedRpcTests host = new ExtendedRpcTests();

        public void Dispose()
        {
            host.Dispose();
        }

        [Fact]
        public async Task The_invitee_of_a_shared_vault_is_shown_the_invite_with_its_owner_and_vault()
        {
            var ann = await host.SignUp("ann@example.org");
            var bob = await host.SignUp("bob@example.org");
            var vault = await ExtendedRpcTests.NewVault(ann);
            await ExtendedRpcTests.Share(ann, bob, vault.VaultUUID, ExtendedRpcTests.Viewer);

            var shown = (await ExtendedRpcTests.As(bob).GetAllNotification()).Select(NotificationGenerator.GetInnerInfo).Where(e => e?.IsForUI == true);

            var invite = Assert.Single(shown.OfType<InviteConfirmationEvent>());
            Assert.Equal((ann.Login, vault.VaultUUID), (invite.Username, invite.VaultUUID));
        }
    }
}
