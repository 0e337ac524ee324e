/*
 * Wraps the extended RPC service for family (team) management: team status and summary, invites
 * and members. Most methods await one RPC call and return its result unchanged. GetTeamAdmin also
 * refreshes IsTeamOwner from the cached account status. LeaveFamily broadcasts a message on
 * success and then refreshes the account status. When a Login message arrives, the service
 * requests the invite list if the account has a team subscription.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    public class ManageFamilyService : IManageFamilyService
    {
        private readonly IRpcServiceExtended rpcServiceExtended;
        private readonly IMessenger messenger;
        private readonly AccountService accountService;

        /// <summary>
        /// Only GetTeamAdmin sets this, so it stays false until that method has run at least once.
        /// </summary>
        public bool IsTeamOwner { get; private set; }

        public ManageFamilyService(IRpcServiceExtended rpcServiceExtended, AccountService accountService, IMessenger messenger)
        {
            this.rpcServiceExtended = rpcServiceExtended;
            this.messenger = messenger;
            this.accountService = accountService;


            // Because the subscription is made in the constructor, the Login handler is active as
            // soon as the service is created.
            messenger.Subscribe(AppMessages.Login, this, () => OnLoginMessage(), true);
        }

        public async Task<string> GetTeamAdmin()
        {
            var data = await this.rpcServiceExtended.GetTeamsStatus();
            // Ownership is taken from accountService.AccountStatus, not from the RPC response;
            // IsTeamOwner is true only for member type 1.
            IsTeamOwner = accountService.AccountStatus.TeamMemberType == 1;
            return data.AdminUsername;
        }

        public async Task<SummaryResponse> GetTeamsSummary()
        {
            return await rpcServiceExtended.GetTeamsSummary();
        }

        public async Task<MainTeamDataResponce> GetTeamsStatusNew()
        {
            return await rpcServiceExtended.GetTeamsStatus();
        }

        public async Task<ListAllInvites[]> ListAllInvitesForMaster()
        {
            return await this.rpcServiceExtended.ListFamilyInvitesForMaster();
        }

        /// <summary>
        /// Returns one (email, code) pair for each input email that appears under
        /// data.invites_success in the RPC reply.
        /// </summary>
        public async Task<(string email, int? code)[]> InviteNewMembers(string[] emails)
        {
            var res = new List<(string email, int? code)>();
            var base_obj = await this.rpcServiceExtended.InviteNewMembersFamily(emails);
            // If data is missing, this line throws out of the method. If invites_success is
            // missing, obj is null, every lookup below fails and is skipped, and the result is an
            // empty array.
            var obj = base_obj["data"]["invites_success"];

            foreach (var email in emails)
            {
                try
                {
                    // An email absent from invites_success yields a null token, so the Value call
                    // throws and the catch drops that email. Emails that are present keep their
                    // input order: [a, b] with only a succeeding gives [(a, code)].
                    res.Add((email, obj[email].Value<int?>("code")));
                }
                catch
                {

                }
            }

            return res.ToArray();
        }

        public async Task<ListRecomendedUsersForMaster> ListRecomendedUsersforMaster()
        {
            return await rpcServiceExtended.ListRecomendedUsersForMaster();
        }

        public async Task<bool> ResendSingleInvite(string inviteUUID)
        {
            return await rpcServiceExtended.ResendSingleInvite(inviteUUID);
        }

        public async Task<bool> DeleteSingleInviteByMaster(string inviteUuid)
        {
            return await rpcServiceExtended.DeleteSingleInviteByMaster(inviteUuid);
        }

        public Task AcceptInviteSlave(string inviteUuid)
        {
            return null;
        }

        public Task DeclineInviteBySlave(string inviteUuid)
        {
            return null;
        }

        public async Task<ListAllMembers[]> ListAllMembersForMaster()
        {
            return await this.rpcServiceExtended.ListAllMembersForMaster();
        }

        public async Task<bool> DeleteSingleMember(int memberUserId)
        {
            return await this.rpcServiceExtended.DeleteSingleMember(memberUserId);
        }

        public async Task<bool> LeaveFamily()
        {
            var res = await this.rpcServiceExtended.LeaveFamily();

            // FamilyLeaved is sent only when the server reports success, and it goes out before
            // the account status is refreshed.
            if (res)
                messenger.SendEx(AppMessages.FamilyLeaved);

            // The account status is refreshed whether or not leaving succeeded, so cached
            // membership data matches the server afterwards.
            await accountService.UpdateAccountStatusAsync();
            return res;
        }

        private async void OnLoginMessage()
        {
            if (accountService.IsTeamSubscription)
            {
                // The call is not awaited and its result is discarded, so the login handling does
                // not wait for the invite list.
                this.ListAllInvitesForMaster();
            }
        }
    }
}
