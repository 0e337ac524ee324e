/*
 * Team event payloads mapped from JSON by property name. Each class that passes true to EventBase
 * overrides GetNotificationTitle and GetNotificationText with fixed localization keys. Where the
 * payload carries a master or slave username, that name is passed to GetLocalizedStringWithArg for
 * the text. TeamSlaveInviteDeclinedEvent passes false and carries only an invite uuid.
 */
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Has no payload fields, so both texts come straight from their keys.
    /// </summary>
    public class TeamMasterTeamCreated : EventBase
    {
        public TeamMasterTeamCreated() : base(true)
        {
            
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_MASTER_TEAM_CREATED_TITLE".GetLocalizedString();
        }

        public override string GetNotificationText()
        {
            return "NOTIFICATION_MASTER_TEAM_CREATED_TEXT".GetLocalizedString();
        }
    }


    /// <summary>
    /// Carries the inviting master's name and the invite uuid, but only MasterUsername appears in
    /// the notification text.
    /// </summary>
    public class TeamSlaveNewInviteEvent : EventBase
    {
        public TeamSlaveNewInviteEvent() : base(true)
        {
            
        }
        [JsonProperty("master_username")]
        public string MasterUsername { get; set; }
        [JsonProperty("invite_uuid")]
        public string Invite_uuid { get; set; }
        
        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_SLAVE_NEW_INVITE_TITLE".GetLocalizedString();
        }

        public override string GetNotificationText()
        {
            return "NOTIFICATION_SLAVE_NEW_INVITE_TEXT".GetLocalizedStringWithArg( MasterUsername);
        }
    }
    /// <summary>
    /// Carries slave_username, which is inserted into the leave notification text.
    /// </summary>
    public class TeamMasterSlaveLeavedEvent : EventBase
    {
        public TeamMasterSlaveLeavedEvent() : base(true)
        {
            
        }

        [JsonProperty("slave_username")]
        public string SlaveUsername { get; set; }
        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_MASTER_SLAVE_LEAVED_TITLE".GetLocalizedString();
        }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_MASTER_SLAVE_LEAVED_TEXT".GetLocalizedStringWithArg(SlaveUsername);
        }
    }
    
    /// <summary>
    /// Same payload as the new-invite event without the invite uuid, with its own title and text
    /// keys.
    /// </summary>
    public class TeamSlaveInvitedEvent : EventBase
    {
        public TeamSlaveInvitedEvent() : base(true)
        {
            
        }

        [JsonProperty("master_username")]
        public string MasterUsername { get; set; }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_SLAVE_INVITED_TITLE".GetLocalizedString();
        }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_SLAVE_INVITED_TEXT".GetLocalizedStringWithArg(MasterUsername);
        }
    }
    
    /// <summary>
    /// slave_username is inserted into the accepted-invite text.
    /// </summary>
    public class TeamMasterInviteAcceptedEvent : EventBase
    {
        public TeamMasterInviteAcceptedEvent() : base(true)
        {
            
        }

        [JsonProperty("slave_username")]
        public string SlaveUsername { get; set; }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_MASTER_INVITE_ACCEPTED_TITLE".GetLocalizedString();
        }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_MASTER_INVITE_ACCEPTED_TEXT".GetLocalizedStringWithArg(SlaveUsername);
        }
    }
    
    /// <summary>
    /// Same shape as the accepted event and differs only in the localization keys it uses.
    /// </summary>
    public class TeamMasterInviteDeclinedEvent : EventBase
    {
        public TeamMasterInviteDeclinedEvent() : base(true)
        {
            
        }

        [JsonProperty("slave_username")]
        public string SlaveUsername { get; set; }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_MASTER_INVITE_DECLINED_TITLE".GetLocalizedString();
        }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_MASTER_INVITE_DECLINED_TEXT".GetLocalizedStringWithArg(SlaveUsername);
        }
    }
    
    /// <summary>
    /// Carries master_username, which is inserted into the removal text.
    /// </summary>
    public class TeamSlaveRemovedEvent : EventBase
    {
        public TeamSlaveRemovedEvent() : base(true)
        {
            
        }

        [JsonProperty("master_username")]
        public string MasterUsername { get; set; }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_SLAVE_REMOVED_TITLE".GetLocalizedString();
        }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_SLAVE_REMOVED_TEXT".GetLocalizedStringWithArg(MasterUsername);
        }
    }
    /// <summary>
    /// Passes false to EventBase and defines no notification overrides. The JSON invite_uuid maps
    /// to InviteUuid here, spelled differently from Invite_uuid above.
    /// </summary>
    public class TeamSlaveInviteDeclinedEvent : EventBase
    {
        public TeamSlaveInviteDeclinedEvent() : base(false)
        {
            
        }
        [JsonProperty("invite_uuid")]
        public string InviteUuid { get; set; }
    }
}
