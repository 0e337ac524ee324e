/*
 * Turns raw server notifications into typed event objects. GetInnerInfoFromString parses the JSON
 * envelope into RpcNotificationBase. GetInnerInfo takes the type string from that envelope,
 * chooses the event class listed for it and parses the notification's Data into that class. Type
 * strings that are not listed give null, so callers must handle a null event; several strings
 * share one class.
 */
using System;

namespace Passwarden.App.Helpers
{
    public class NotificationGenerator
    {
        public static IEvent GetInnerInfoFromString(string data)
        {
            // The same JSON helper is used twice: once for the envelope, then again inside
            // GetInnerInfo for the payload.
            return GetInnerInfo(ConverEventDataToObject<RpcClientExtended.DataObjects.RpcNotificationBase>(data));
        }

        public static IEvent GetInnerInfo(RpcClientExtended.DataObjects.RpcNotificationBase notification)
        {
            // RpcNotification carries its type in RpcType, and any other RpcNotificationBase uses
            // Type. A null notification fails the is-test and throws when Type is read.
            string notificationType = null;
            if (notification is RpcClientExtended.DataObjects.RpcNotification)
            {
                notificationType = (notification as RpcClientExtended.DataObjects.RpcNotification).RpcType;
            }
            else
            {
                notificationType = notification.Type;
            }
            // Matching is exact and case-sensitive, because C# compares switch strings ordinally,
            // and a null type matches no case. Example: "vault.deleted.soft" gives a
            // VaultSoftDeleteEvent, whose IsForUI is true.
            switch (notificationType)
            {
                case "account.keypair.change":
                // Data is turned back into JSON text with ToString and parsed again into the
                // chosen class. Only keys named by that class's JsonProperty attributes are
                // filled; other keys are ignored and missing ones keep their default values.
                case "account.paranoid_mode.change_status": return ConverEventDataToObject<AccountParanoidChangeEvent>(notification.Data.ToString());
                case "user.logout": return ConverEventDataToObject<UserLogoutEvent>(notification.Data.ToString());
                case "gdpr.user.deleted": return ConverEventDataToObject<GDPRUserDeletedEvent>(notification.Data.ToString());

                case "vault.created": return ConverEventDataToObject<VaultCreatedEvent>(notification.Data.ToString());
                case "vault.updated": return ConverEventDataToObject<VaultUpdatedEvent>(notification.Data.ToString());
                case "vault.deleted.soft": return ConverEventDataToObject<VaultSoftDeleteEvent>(notification.Data.ToString());
                case "vault.deleted.hard": return ConverEventDataToObject<VaultHardDeleteEvent>(notification.Data.ToString());
                case "vault.left": return ConverEventDataToObject<VaultLeftEvent>(notification.Data.ToString());
                case "vault.restored": return ConverEventDataToObject<VaultRestoredEvent>(notification.Data.ToString());

                case "records.batch.updated": return ConverEventDataToObject<RecordsListChangedEvent>(notification.Data.ToString());
                case "records.deleted.soft": return ConverEventDataToObject<RecordsListSoftDeletedEvent>(notification.Data.ToString());
                case "records.deleted.hard": return ConverEventDataToObject<RecordsListHardDeletedEvent>(notification.Data.ToString());
                case "records.restored": return ConverEventDataToObject<RecordsListRestoredEvent>(notification.Data.ToString());


                case "invite.confirmation": return ConverEventDataToObject<InviteConfirmationEvent>(notification.Data.ToString());
                case "invite.confirmed": return ConverEventDataToObject<InviteConfirmedEvent>(notification.Data.ToString());
                case "invite.declined": return ConverEventDataToObject<InviteDeclinedEvent>(notification.Data.ToString());
                case "invite.confirmed.me": return ConverEventDataToObject<InviteConfirmedMeEvent>(notification.Data.ToString());
                case "invite.declined.me": return ConverEventDataToObject<InviteDeclinedMeEvent>(notification.Data.ToString());
                case "partner.removed": return ConverEventDataToObject<PartnerRemovedEvent>(notification.Data.ToString());
                case "partner.updated": return ConverEventDataToObject<PartnerUpdatedEvent>(notification.Data.ToString());
                // "vault.leave" maps to VaultLeaveEvent, a different class from the VaultLeftEvent
                // used for "vault.left".
                case "vault.leave": return ConverEventDataToObject<VaultLeaveEvent>(notification.Data.ToString());
                case "invite.removed": return ConverEventDataToObject<InviteRemovedEvent>(notification.Data.ToString());

                // The "account."-prefixed names and the plain names give the same class, for both
                // keychain and keypair updates.
                case "account.keychain.updated":
                case "keychain.updated": return ConverEventDataToObject<KeyChainUpdatedEvent>(notification.Data.ToString());
                case "account.keypair.updated":
                case "keypair.updated": return ConverEventDataToObject<KeyPairUpdatedEvent>(notification.Data.ToString());

                case "has.new.invite": return ConverEventDataToObject<HasNewInviteEvent>(notification.Data.ToString());
                case "invite.updated": return ConverEventDataToObject<InviteUpdatedEvent>(notification.Data.ToString());
                case "subscription.updated": return ConverEventDataToObject<SubscriptionUpdated>(notification.Data.ToString());

                case "teams.master.team_created": return ConverEventDataToObject<TeamMasterTeamCreated>(notification.Data.ToString());
                case "teams.slave.new_invite": return ConverEventDataToObject<TeamSlaveNewInviteEvent>(notification.Data.ToString());
                case "teams.slave.invited": return ConverEventDataToObject<TeamSlaveInvitedEvent>(notification.Data.ToString());
                case "teams.master.invite_accepted": return ConverEventDataToObject<TeamMasterInviteAcceptedEvent>(notification.Data.ToString());
                case "teams.master.invite_declined": return ConverEventDataToObject<TeamMasterInviteDeclinedEvent>(notification.Data.ToString());
                case "teams.slave.invite_declined": return ConverEventDataToObject<TeamSlaveInviteDeclinedEvent>(notification.Data.ToString());
                case "teams.slave.removed": return ConverEventDataToObject<TeamSlaveRemovedEvent>(notification.Data.ToString());
                case "teams.master.slave_leaved": return ConverEventDataToObject<TeamMasterSlaveLeavedEvent>(notification.Data.ToString());



                case "subscription.expired": return ConverEventDataToObject<SubscriptionExpired>(notification.Data.ToString());
            }
            return null;
        }

        /// <summary>
        /// Uses JsonConvert's default settings; the JSON text "null" gives default(T), which is
        /// null for these classes.
        /// </summary>
        public static T ConverEventDataToObject<T>(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
        }
    }
}
