using System;
using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;

namespace RpcClientExtended.DataObjects
{

    /// <summary>
    /// Interface for account status response
    /// </summary>
    public interface IAccountStatus
    {

        /// <summary>
        /// Gets/sets unique user id
        /// </summary>
        ulong UserId { get; }


        /// <summary>
        /// Gets/sets username
        /// </summary>
        string Username { get; }


        /// <summary>
        /// Gets/sets expiration of the account
        /// </summary>
        TimeSpan Expiration { get; }


        /// <summary>
        /// Gets/sets if the user is in paranoid mode
        /// </summary>
        bool IsInParanoid { get; }


        /// <summary>
        /// Gets/sets if the user can create vaults
        /// </summary>
        bool CanCreateVaults { get; }


        /// <summary>
        /// Gets/sets if the user is paid user
        /// </summary>
        bool IsPaidUser { get; }
        /// <summary>
        /// Kind of team member, stored as a plain int with no enum. Unlike most members of this
        /// interface it has a setter, so the client can change it after the status is read.
        /// </summary>
        int TeamMemberType { get; set; }




        /// <summary>
        /// Gets/sets current schema 
        /// </summary>
        string SchemaCurrentVersion { get; }


        /// <summary>
        /// Gets/sets last revision for the records that user has
        /// </summary>
        ulong LastRecordsRevisionId { get; }


        /// <summary>
        /// Gets/sets last revision for the vauts that user has
        /// </summary>
        ulong LastVaultsRevisionId { get; }


        /// <summary>
        /// Gets/sets amount of the free records user has left - if it's a paid account - it's 0
        /// </summary>
        int FreeRecordRestriction { get; }


        /// <summary>
        /// Gets/sets key pair for the account. Will be null if autologged in
        /// </summary>
        RpcPasswardenKeyPair KeyPair { get; }


        /// <summary>
        /// Gets/sets all key pairs for the account. Will be null if autologged in
        /// </summary>
        RpcPasswardenKeyPair[] AllKeyPairs { get; }


        /// <summary>
        /// Gets/sets maximum amount of records user can import
        /// </summary>
        int MaxImportCount { get; }

        /// <summary>
        /// Gets/sets trial mode
        /// </summary>
        string Plan { get; set; }

        /// <summary>
        /// Gets/sets if account is in Trial mode
        /// </summary>
        bool Trial { get; set; }

        /// <summary>
        /// Gets/sets expiration for the trial account
        /// </summary>
        int TrialExpiration { get; set; }

        /// <summary>
        /// Gets/sets if account has team invites for all subscription
        /// </summary>
        bool HasTeamsInvites { get; set; }

        /// <summary>
        /// Shows if account has already tried the trial
        /// </summary>
        bool ShowTrialPurchases { get; set; }

        /// <summary>
        /// Number of devices used by this user
        /// </summary>
        int LoginDeviceNumber { get; set; }

        /// <summary>
        /// Amount of free devices that the user has
        /// </summary>
        int FreeDevicesLimit { get; set; }

        /// <summary>
        /// Total amount of logged in devices
        /// </summary>
        int TotalDevicesAmount { get; set; }

        /// <summary>
        /// Expiration in epoch
        /// </summary>
        ulong ExpirationUnix { get; set; }
    }
}
