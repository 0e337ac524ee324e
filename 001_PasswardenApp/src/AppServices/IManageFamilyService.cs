using System.Threading.Tasks;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// The master methods act on the team as its owner, and the slave methods act on an invite
    /// received by the current user.
    /// </summary>
    public interface IManageFamilyService
    {
        bool IsTeamOwner { get; }

        Task<SummaryResponse> GetTeamsSummary();

        Task<MainTeamDataResponce> GetTeamsStatusNew();

        /// <summary>
        /// Invites are identified by a string uuid, while members are identified by an int user id
        /// in DeleteSingleMember.
        /// </summary>
        Task<bool> ResendSingleInvite(string inviteUuid);

        Task<bool> DeleteSingleInviteByMaster(string inviteUuid);

        Task AcceptInviteSlave(string inviteUuid);

        Task DeclineInviteBySlave(string inviteUuid);

        Task<ListAllMembers[]> ListAllMembersForMaster();

        Task<bool> DeleteSingleMember(int memberUserId);

        Task<string> GetTeamAdmin();

        Task<bool> LeaveFamily();

        /// <summary>
        /// Returns one tuple per email with the server's code for it. The code is nullable, so an
        /// entry can carry none; check HasValue before use.
        /// </summary>
        Task<(string email, int? code)[]> InviteNewMembers(string[] emails);
    }
}
