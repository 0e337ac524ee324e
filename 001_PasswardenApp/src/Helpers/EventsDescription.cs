/*
 * Typed payloads for server notifications, filled from JSON whose keys are named by the
 * JsonProperty attributes. EventBase carries the IsForUI flag and exposes the whole object,
 * converted back to JSON, as a JObject through Data. Types built with base(true) override the text
 * and title methods to return localized strings, and the text includes the payload's Username.
 * Types built with base(false) keep the base methods, which throw when called.
 * RecordsListChangedEvent reads its created and updated ids from a nested RecordChangeEvent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Passwarden.App.Helpers
{
    public class EventBase : IEvent
    {
        public EventBase(bool ui)
        {
            IsForUI = ui;
        }

        /// <summary>
        /// Each subclass sets this in its parameterless constructor, which is the one JSON
        /// deserialization uses. The setter is public and the property is not ignored, so a JSON
        /// key matching IsForUI would overwrite the constructor value.
        /// </summary>
        public bool IsForUI { get; set; }

        [JsonIgnore]
        public JObject Data => JObject.FromObject(this);

        /// <summary>
        /// Returns null for UI events that do not override it and throws for non-UI events, so
        /// callers must check IsForUI before asking for text.
        /// </summary>
        public virtual string GetNotificationText()
        {
            if (IsForUI)
            {
                return null;
            }
            throw new Exception("Notification is not for UI");
        }

        /// <summary>
        /// Same rule as GetNotificationText: null for UI events without an override, an exception
        /// for non-UI events.
        /// </summary>
        public virtual string GetNotificationTitle()
        {
            if (IsForUI)
            {
                return null;
            }
            throw new Exception("Notification is not for UI");
        }
    }


    /// <summary>
    /// NotificationGenerator builds this one class for both "account.keypair.change" and
    /// "account.paranoid_mode.change_status".
    /// </summary>
    public class AccountParanoidChangeEvent : EventBase
    {
        public AccountParanoidChangeEvent() : base(false)
        {
        }

        [JsonProperty("current_keypair_uuid")]
        public string CurrentUUID { get; set; }
    }

    public class UserLogoutEvent : EventBase
    {
        public UserLogoutEvent() : base(false)
        {
        }

        [JsonProperty("user_id")]
        public int UserId { get; set; }
    }

    public class GDPRUserDeletedEvent : EventBase
    {
        public GDPRUserDeletedEvent() : base(false)
        {
        }

        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }
    }

    public class VaultCreatedEvent : EventBase
    {
        public VaultCreatedEvent() : base(false)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
    }

    public class VaultUpdatedEvent : EventBase
    {
        public VaultUpdatedEvent() : base(false)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("revision_id")]
        public int RevisionId { get; set; }
    }

    public class SubscriptionUpdated : EventBase
    {
        public SubscriptionUpdated() : base(false)
        {
        }
    }

    public class VaultSoftDeleteEvent : EventBase
    {
        public VaultSoftDeleteEvent() : base(true)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("revision_id")]
        public int RevisionId { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }

        public override string GetNotificationText()
        {
            // Username is passed as the argument of the localized text; a payload without
            // "username" leaves it null.
            return "NOTIFICATION_VAULT_DELETED_SOFT_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_VAULT_DELETED_SOFT_TITLE".GetLocalizedString();
        }
    }

    public class VaultHardDeleteEvent : EventBase
    {
        public VaultHardDeleteEvent() : base(true)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("revision_id")]
        public int RevisionId { get; set; }


        [JsonProperty("username")]
        public string Username { get; set; }
        public override string GetNotificationText()
        {
            return "NOTIFICATION_VAULT_DELETED_HARD_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_VAULT_DELETED_HARD_TITLE".GetLocalizedString();
        }
    }

    public class VaultLeftEvent : EventBase
    {
        public VaultLeftEvent() : base(true)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }

        public override string GetNotificationText()
        {
            return "NOTIFICATION_VAULT_LEFT_TEXT".GetLocalizedStringWithArg(Username);
        }

        public override string GetNotificationTitle()
        {
            return "NOTIFICATION_VAULT_LEFT_TITLE".GetLocalizedString();
        }
    }

    public class VaultRestoredEvent : EventBase
    {
        public VaultRestoredEvent() : base(false)
        {
        }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }
        [JsonProperty("revision_id")]
        public int RevisionId { get; set; }
    }

    public class RecordsListChangedEvent : EventBase
    {
        public RecordsListChangedEvent() : base(false)
        {
        }

        /// <summary>
        /// The "records_uuid_list" key holds an object, not a list, and that object is mapped onto
        /// RecordChangeEvent.
        /// </summary>
        [JsonProperty("records_uuid_list")]
        public RecordChangeEvent Base { get; set; }

        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }


        /// <summary>
        /// Both id properties read through Base, so they throw NullReferenceException when the
        /// payload had no "records_uuid_list" key. JsonIgnore keeps them out of Data.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> UpdatedIds => Base.UpdatedUUID;

        [JsonIgnore]
        public IEnumerable<string> CreatedIds => Base.CreatedUUID;
    }

}
