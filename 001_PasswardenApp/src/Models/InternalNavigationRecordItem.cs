using System.Windows.Media;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models
{
    /// <summary>
    /// Entry for one record. It follows its RecordType: when the record's data is updated (a sync
    /// or a move to or from trash) the derived properties are raised again.
    /// </summary>
    public partial class InternalNavigationRecordItem : InternalNavigationVRItem
    {
        private RecordType recordType;
        public RecordType RecordType
        {
            get { return recordType; }
            set
            {
                if (recordType != null)
                {
                    recordType.DataUpdated -= OnRecordDataUpdated;
                }
                Set(ref recordType, value);
                if (recordType != null)
                {
                    recordType.DataUpdated += OnRecordDataUpdated;
                }
                OnRecordDataUpdated();
            }
        }

        public override string UUID
        {
            get { return RecordType?.RecordUUID; }
        }

        public override ulong RevisionID
        {
            get { return RecordType?.RpcRecord?.RevisionID ?? 0; }
        }

        public bool IsTrash
        {
            get { return RecordType?.RpcRecord?.Removed > 0; }
        }

        public CategoryType CategoryType
        {
            get { return (CategoryType)(RecordType?.CategoryID ?? 0); }
        }

        private Vault vault;
        public Vault Vault
        {
            get { return vault; }
            set { Set(ref vault, value); }
        }

        private SyncStatus syncStatus;
        public SyncStatus SyncStatus
        {
            get { return syncStatus; }
            set { Set(ref syncStatus, value); }
        }

        private ImageSource problemIconSource;
        public ImageSource ProblemIconSource
        {
            get { return problemIconSource; }
            set { Set(ref problemIconSource, value); }
        }

        private void OnRecordDataUpdated()
        {
            RaisePropertyChanged(nameof(UUID));
            RaisePropertyChanged(nameof(RevisionID));
            RaisePropertyChanged(nameof(IsTrash));
            RaisePropertyChanged(nameof(CategoryType));
        }

        public override void Clear()
        {
            base.Clear();
            RecordType = null;
            Vault = null;
        }
    }

    /// <summary>
    /// Entry for one vault, standing for its Vault.
    /// </summary>
    public partial class InternalNavigationVaultItem : InternalNavigationVRItem
    {
        private Vault vault;
        public Vault Vault
        {
            get { return vault; }
            set { Set(ref vault, value); }
        }

        public override string UUID
        {
            get { return Vault?.VaultUUID; }
        }

        public override ulong RevisionID
        {
            get { return Vault?.RpcVault?.RevisionID ?? 0; }
        }

        private SyncStatus syncStatus;
        public SyncStatus SyncStatus
        {
            get => syncStatus;
            set => Set(ref syncStatus, value);
        }

        public override void Clear()
        {
            base.Clear();
            Vault = null;
        }
    }
}
