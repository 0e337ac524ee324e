/*
 * Converts between vault permission bitmasks, lists of PermissionVaultType values and the four
 * AccessType levels. A mask is built by summing enum values and decoded by testing each enum
 * value's bits. So a list turned into a mask and back keeps the same set, as long as each member
 * is a distinct single bit. GetPermissionMaskFromAccessType chains the access-to-list and
 * list-to-mask steps. GetAccessTypeFromMask goes the other way, through the list decoder and fixed
 * permission thresholds.
 */
using Passwarden.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public class PermissionMaskHelper
    {
        /// <summary>
        /// Sums every PermissionVaultType member, giving the mask that grants all of them; the sum
        /// equals a bitwise OR only while each member is a separate bit.
        /// </summary>
        public static ulong GetMaskForAllPermissions()
        {
            ulong mask = 0;
            var permissions = (PermissionVaultType[])Enum.GetValues(typeof(PermissionVaultType));

            foreach (var item in permissions)
            {
                mask += (ulong)item;
            }

            return mask;
        }

        public static List<PermissionVaultType> GetListOfPermissionFromMask(long mask)
        {
            List<PermissionVaultType> permissions = new List<PermissionVaultType>();
            var PERMISSIONS = (PermissionVaultType[])Enum.GetValues(typeof(PermissionVaultType));

            foreach (var item in PERMISSIONS)
            {
                // A member matches only when all of its bits are set in the mask; a member whose
                // value is 0 would match any mask.
                if ((mask & (long)item) == (long)item)
                {
                    permissions.Add(item);
                }
            }
            return permissions;
        }

        /// <summary>
        /// Adds each listed value once per occurrence, so the list must hold no duplicates for the
        /// sum to equal the combined bits.
        /// </summary>
        public static ulong GetMaskForSelectedPermissions(List<PermissionVaultType> permissions)
        {
            ulong mask = 0;

            foreach (var item in permissions)
            {
                mask += (ulong)item;
            }

            return mask;
        }

        /// <summary>
        /// Check permission mask to get access type.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        public static AccessType GetAccessTypeFromMask(ulong mask)
        {
            // Access is decided by thresholds: EDITOR needs all five record permissions, ADMIN
            // additionally needs the five vault management permissions, and OWNER also needs
            // VAULT_DELETE.
            var listOfPermmisions = GetListOfPermissionFromMask((long)mask);

            // Viewer is the fallback: a mask lacking any one of the five record permissions
            // returns it, even if vault permissions are present.
            AccessType accessType = AccessType.VIEWER;

            // CHECK PERMISSIONS FOR EDITOR
            if (listOfPermmisions.Contains(PermissionVaultType.RECORD_CREATE) &&
                listOfPermmisions.Contains(PermissionVaultType.RECORD_DELETE) &&
                listOfPermmisions.Contains(PermissionVaultType.RECORD_EDIT) &&
                listOfPermmisions.Contains(PermissionVaultType.RECORD_SOFT_DELETE) &&
                listOfPermmisions.Contains(PermissionVaultType.RECORD_VIEW))
            {
                accessType = AccessType.EDITOR;
            }
            else
            {
                return accessType;
            }

            // CHECK PERMISSIONS FOR ADMIN
            if (listOfPermmisions.Contains(PermissionVaultType.VAULT_CHANGE_PERMISSION) &&
                listOfPermmisions.Contains(PermissionVaultType.VAULT_EDIT) &&
                listOfPermmisions.Contains(PermissionVaultType.VAULT_INVITE) &&
                listOfPermmisions.Contains(PermissionVaultType.VAULT_PARTNER_REMOVE) &&
                listOfPermmisions.Contains(PermissionVaultType.VAULT_SOFT_DELETE))
            {
                // Example: a mask holding all record and vault management permissions but not
                // VAULT_DELETE yields ADMIN, and adding VAULT_DELETE yields OWNER; missing any one
                // management permission leaves EDITOR, even with VAULT_DELETE set.
                accessType = listOfPermmisions.Contains(PermissionVaultType.VAULT_DELETE) ? AccessType.OWNER : AccessType.ADMIN;
            }
            else
            {
                return accessType;
            }


            return accessType;

        }

        /// <summary>
        /// Compares numerically rather than by bits, so any mask not above the viewer value counts,
        /// including 0.
        /// </summary>
        public static bool ViewerOrLowerAccess(ulong mask)
        {
            // Permission mask for Viewer is equal 2
            return mask <= 2;
        }

        /// <summary>
        /// Builds the cumulative permission set; relies on AccessType ordering VIEWER &lt; EDITOR
        /// &lt; ADMIN &lt; OWNER so each level includes the ones below it.
        /// </summary>
        public static List<PermissionVaultType> GetListOfPermissionFromAccessType(AccessType accessType)
        {
            // Every level starts from RECORD_VIEW and the lists for higher levels are supersets,
            // so the mask built from a level's list passes the thresholds in GetAccessTypeFromMask
            // for that same level.
            List<PermissionVaultType> permissions = new List<PermissionVaultType>() {
                PermissionVaultType.RECORD_VIEW
            };

            // For editor adds those permissions
            if (accessType >= AccessType.EDITOR)
            {
                permissions.Add(PermissionVaultType.RECORD_CREATE);
                permissions.Add(PermissionVaultType.RECORD_DELETE);
                permissions.Add(PermissionVaultType.RECORD_EDIT);
                permissions.Add(PermissionVaultType.RECORD_SOFT_DELETE);
            }

            // For manager add those
            if (accessType >= AccessType.ADMIN)
            {
                permissions.Add(PermissionVaultType.VAULT_CHANGE_PERMISSION);
                permissions.Add(PermissionVaultType.VAULT_EDIT);
                permissions.Add(PermissionVaultType.VAULT_INVITE);
                permissions.Add(PermissionVaultType.VAULT_PARTNER_REMOVE);
                permissions.Add(PermissionVaultType.VAULT_SOFT_DELETE);
            }

            // Add delete vault permission for owner
            if (accessType >= AccessType.OWNER)
            {
                permissions.Add(PermissionVaultType.VAULT_DELETE);
            }

            return permissions;
        }

        public static ulong GetPermissionMaskFromAccessType(AccessType accessType)
        {
            // Example: ADMIN gives RECORD_VIEW, four more record permissions and five vault
            // management permissions, ten values summed into one mask.
            return GetMaskForSelectedPermissions(GetListOfPermissionFromAccessType(accessType));
        }
    }
}
