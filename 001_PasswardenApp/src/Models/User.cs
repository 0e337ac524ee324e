using System;
using System.Threading;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models
{
    /// <summary>
    /// A member or invitee of a vault: address, role, invite state, the flags the view shows
    /// while a request for this user runs, and the timer that allows the invite to be sent again.
    /// </summary>
    public class User : PropertyChangedBase
    {
        private Timer resendTimer;
        private TimeSpan resendTimerInterval = TimeSpan.FromMinutes(1);

        public User()
        {
        }

        /// <summary>
        /// A partner of the vault: someone who has accepted and holds the role of its mask.
        /// </summary>
        public User(Partner partner)
        {
            Email = partner.Username;
            UserInviteID = partner.Id;
            AccessType = PermissionMaskHelper.GetAccessTypeFromMask(partner.PermissionMask);
            PrevAccessType = AccessType;
            InviteStatusId = InviteStatus.Confirmed;
        }

        private string email;
        public string Email
        {
            get { return email; }
            set { Set(ref email, value); }
        }

        private int userInviteID;
        public int UserInviteID
        {
            get { return userInviteID; }
            set { Set(ref userInviteID, value); }
        }

        private AccessType accessType;
        public AccessType AccessType
        {
            get => accessType;
            set => Set(ref accessType, value);
        }

        /// <summary>
        /// The role before the last change, put back when a change fails.
        /// </summary>
        public AccessType PrevAccessType { get; set; }

        private InviteStatus inviteStatusId = InviteStatus.None;
        public InviteStatus InviteStatusId
        {
            get { return inviteStatusId; }
            set { Set(ref inviteStatusId, value); }
        }

        private bool isRequesting;
        public bool IsRequesting
        {
            get { return isRequesting; }
            set { Set(ref isRequesting, value); }
        }

        private bool isDeleting;
        public bool IsDeleting
        {
            get { return isDeleting; }
            set { Set(ref isDeleting, value); }
        }

        private bool isRoleChanging;
        public bool IsRoleChanging
        {
            get { return isRoleChanging; }
            set { Set(ref isRoleChanging, value); }
        }

        private bool isResendInviteEnabled;
        public bool IsResendInviteEnabled
        {
            get { return isResendInviteEnabled; }
            set { Set(ref isResendInviteEnabled, value); }
        }

        /// <summary>
        /// Sets the wait of the next StartResendTimer only; later starts wait a full minute again.
        /// </summary>
        public void SetResendTimerInterval(TimeSpan interval)
        {
            resendTimerInterval = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
        }

        /// <summary>
        /// Disables resending until the interval has passed.
        /// </summary>
        public void StartResendTimer()
        {
            IsResendInviteEnabled = false;
            resendTimer?.Dispose();
            resendTimer = new Timer(_ => IsResendInviteEnabled = true, null, resendTimerInterval, Timeout.InfiniteTimeSpan);
            resendTimerInterval = TimeSpan.FromMinutes(1);
        }

        public override void Clear()
        {
            resendTimer?.Dispose();
            resendTimer = null;
        }
    }
}
