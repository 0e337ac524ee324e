/*
 * Pairs each AccessType with a localized description for a picker list, exposed as one shared
 * static List holding ADMIN, EDITOR and VIEWER in that order.
 */
using System.Collections.Generic;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class AccessTypeComboItem
    {
        /// <summary>
        /// Descriptions are looked up once, when the type is first used, so they stay in the
        /// language that was active at that moment.
        /// </summary>
        public static List<AccessTypeComboItem> List { get; set; } = new List<AccessTypeComboItem>()
        {
            new AccessTypeComboItem()
            {
                AccessType = AccessType.ADMIN,
                Description = "CAN_INVITE_AND_REMOVE_MEMBERS".GetLocalizedString(),
            },
            new AccessTypeComboItem()
            {
                AccessType = AccessType.EDITOR,
                Description = "CAN_ADD_AND_EDIT_RECORDS".GetLocalizedString(),
            },
            new AccessTypeComboItem()
            {
                AccessType = AccessType.VIEWER,
                Description = "CAN_ONLY_VIEW_RECORDS".GetLocalizedString(),
            },
        };

        public AccessType AccessType { get; set; }
        public string Description { get; set; }
    }
}
