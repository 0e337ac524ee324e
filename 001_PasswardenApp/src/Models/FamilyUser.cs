/*
 * Extends User with the fields of a family membership: Slave_Username, the invite ID and whether
 * this user is the master, each raising change notification through Set.
 */
using GalaSoft.MvvmLight;

namespace Passwarden.App.Models
{
    public class FamilyUser : User
    {
        private string slave_username;
        public string Slave_Username
        {
            get => slave_username;
            set => Set(ref slave_username, value);
        }

        private string invite_uuid;
        public string InviteUUID
        {
            get => invite_uuid;
            set => Set(ref invite_uuid, value);
        }

        private bool isMaster;
        public bool IsMaster
        {
            get => isMaster;
            set => Set(ref isMaster, value);
        }
    }
}
