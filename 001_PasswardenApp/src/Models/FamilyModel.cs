/*
 * Bindable family-sharing state: owner, user ID, access type and sync status, plus three user
 * collections for members, recommended users and pending actions. The constructor creates all
 * three collections, so none is null right after construction. Only Users moves its change handler
 * when the collection is replaced.
 */
using GalaSoft.MvvmLight;
using System.IO.Packaging;
using Passwarden.App.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace Passwarden.App.Models
{
    public class FamilyModel : PropertyChangedBase
    {
        /// <summary>
        /// Plain auto properties without change notification. Replacing either collection is not
        /// reported to bindings; only edits inside the collection are.
        /// </summary>
        public ObservableCollection<FamilyUser> PendingActions { get; set; }
        public ObservableCollection<FamilyUser> RecomendedUsers { get; set; }
        ObservableCollection<FamilyUser> users;
        /// <summary>
        /// Unhooks the handler from the old collection before hooking the new one, so a replaced
        /// collection no longer notifies this model. Replacing the collection raises no property
        /// change, because this setter does not use Set.
        /// </summary>
        public ObservableCollection<FamilyUser> Users
        {
            get => users;
            set
            {
                if (users != null)
                {
                    users.CollectionChanged -= usersCollectionChanged;
                }

                users = value;

                if (users != null)
                {
                    users.CollectionChanged += usersCollectionChanged;
                }
            }
        }

        NotifyCollectionChangedEventHandler usersCollectionChanged;


        public FamilyModel()
        {
            RecomendedUsers = new ObservableCollection<FamilyUser>();
            PendingActions = new ObservableCollection<FamilyUser>();
            Users = new ObservableCollection<FamilyUser>();
        }

        private string owner;
        public string Owner
        {
            get => owner;
            set => Set(ref owner, value);
        }

        private string userUUID;
        public string UserUUID
        {
            get => userUUID;
            set => Set(ref userUUID, value);
        }

        private AccessType accessType;
        public AccessType AccessType
        {
            get => accessType;
            set => Set(ref accessType, value);
        }

        private SyncStatus syncStatus;
        public SyncStatus SyncStatus
        {
            get => syncStatus;
            set => Set(ref syncStatus, value);
        }
    }
}
