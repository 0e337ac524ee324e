/*
 * Vault sharing, partner and key event payloads mapped from JSON by property name. Most invite
 * events pass true to EventBase and build their notification texts from localization keys, filling
 * in the username from the payload. InviteUpdatedEvent has no username field and resolves one
 * through IVaultsService the first time its text is needed. Partner, invite-removed and key events
 * pass false and carry only identifiers, while VaultLeaveEvent passes false yet still overrides
 * both texts.
 */
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Carries a confirmtoken alongside the username and vault uuid, but only Username is used in
    /// the text.
    /// </summary>
    public class InviteConfirmationEvent : EventBase
    {
        public InviteConfirmationEvent() : base(true) { }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("confirmtoken")]
        public string ConfirmationToken { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }

        public override string GetNotificationText()
        {
            return "NOTIFICATION_INVITE_CONFIRMATION_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_CONFIRMATION_TITLE".GetLocalizedString();
        }
    }

    /// <summary>
    /// Username is inserted into the confirmed text, and vault_uuid identifies the vault.
    /// </summary>
    public class InviteConfirmedEvent : EventBase
    {
        public InviteConfirmedEvent() : base(true) { }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }

        public override string GetNotificationText()
        {
            return "NOTIFICATION_INVITE_CONFIRMED_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_CONFIRMED_TITLE".GetLocalizedString();
        }
    }

    /// <summary>
    /// Same payload as InviteConfirmedEvent, using the ME variants of the keys.
    /// </summary>
    public class InviteConfirmedMeEvent : EventBase
    {
        public InviteConfirmedMeEvent() : base(true) { }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_INVITE_CONFIRMED_ME_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_CONFIRMED_ME_TITLE".GetLocalizedString();
        }
    }

    /// <summary>
    /// Username is inserted into the declined text.
    /// </summary>
    public class InviteDeclinedEvent : EventBase
    {
        public InviteDeclinedEvent() : base(true) { }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_INVITE_DECLINED_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_DECLINED_TITLE".GetLocalizedString();
        }
    }

    /// <summary>
    /// Uses its own ME text key but shares the declined title key with InviteDeclinedEvent.
    /// </summary>
    public class InviteDeclinedMeEvent : EventBase
    {
        public InviteDeclinedMeEvent() : base(true) { }

        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        
        public override string GetNotificationText()
        {
            return "NOTIFICATION_INVITE_DECLINED_ME_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_DECLINED_TITLE".GetLocalizedString();
        }
    }

    /// <summary>
    /// Identifies the partner by the integer user_id, mapped to PartnerId, and the vault by its
    /// uuid, with no notification overrides.
    /// </summary>
    public class PartnerRemovedEvent : EventBase
    {
        public PartnerRemovedEvent() : base(false) { }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        [JsonProperty("user_id")]
        public int PartnerId { get;  set; }
    }

    /// <summary>
    /// Same payload as PartnerRemovedEvent under a separate type.
    /// </summary>
    public class PartnerUpdatedEvent : EventBase
    {
        public PartnerUpdatedEvent() : base(false) { }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        [JsonProperty("user_id")]
        public int PartnerId { get;  set; }
    }

    /// <summary>
    /// Passes false to EventBase yet overrides both texts. The text is the literal "Leave", and the
    /// title reuses the invite-declined key.
    /// </summary>
    public class VaultLeaveEvent : EventBase
    {
        public VaultLeaveEvent() : base(false) { }

        [JsonProperty("username")]
        public string Username { get;  set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        
        public override string GetNotificationText()
        {
            return "Leave";
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_DECLINED_TITLE".GetLocalizedString();
        }
    }
    /// <summary>
    /// Carries only the vault uuid.
    /// </summary>
    public class InviteRemovedEvent : EventBase
{
    public InviteRemovedEvent() : base(false) { }

    [JsonProperty("vault_uuid")]
    public string VaultUUID { get; set; }
}
    /// <summary>
    /// Carries only keypair_uuid.
    /// </summary>
    public class KeyPairUpdatedEvent : EventBase
    {
        public KeyPairUpdatedEvent() : base(false) { }

        [JsonProperty("keypair_uuid")]
        public string KeypairUUID { get;  set; }
    }
    /// <summary>
    /// Carries only keychain_uuid.
    /// </summary>
    public class KeyChainUpdatedEvent : EventBase
    {
        public KeyChainUpdatedEvent() : base(false) { }

        [JsonProperty("keychain_uuid")]
        public string KeychainUUID { get;  set; }
    }
    /// <summary>
    /// The payload has an invite id and a vault uuid but no username, so the name for the text is
    /// looked up on demand.
    /// </summary>
    public class InviteUpdatedEvent : EventBase
    {
        public InviteUpdatedEvent() : base(true) { }

        [JsonProperty("invite_id")]
        public int InviteId { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get;  set; }
        /// <summary>
        /// Cache of the resolved user name. It is not serialized because it is private and has no
        /// JsonProperty.
        /// </summary>
        private string user;
        

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_UPDATED_TITLE".GetLocalizedString();
        }

        public override string GetNotificationText()
        {
            // Resolves the name through the SimpleIoc default container on the first call and
            // caches it. A null or empty result is looked up again on the next call.
            // IVaultsService must be registered in the container before the text is requested.
            if (string.IsNullOrEmpty(user))
            {
                user = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Passwarden.App.AppServices.IVaultsService>().GetUserNameForInvite(InviteId,VaultUUID);
            }
            return "NOTIFICATION_INVITE_UPDATED_TEXT".GetLocalizedStringWithArg(user);
        }
    }
    /// <summary>
    /// The username property is spelled UserName here, and the title reuses the invite-confirmation
    /// key.
    /// </summary>
    public class HasNewInviteEvent : EventBase
    {
        public HasNewInviteEvent() : base(true) { }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("username")]
        public string UserName { get; set; }
        public override string GetNotificationText()
        {
            return "NOTIFICATION_HAS_NEW_INVITE_TEXT".GetLocalizedStringWithArg(UserName);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_INVITE_CONFIRMATION_TITLE".GetLocalizedString();
        }
    }
}
