using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;

namespace Passwarden.App.Models
{
    /// <summary>
    /// The record entry's frame: the view, edit or trash grid of its RecordGridViewModel. A lazy
    /// set only marks the grid to build; it is built when the frame is next read.
    /// </summary>
    public partial class InternalNavigationRecordItem
    {
        private bool frameOutdated;

        private RecordGridViewModel viewModel;
        public RecordGridViewModel ViewModel
        {
            get => viewModel;
            set => Set(ref viewModel, value);
        }

        public override object FrameContent
        {
            get
            {
                if (frameOutdated)
                    UpdateForceFrameContent();
                return frameContent;
            }
            set => base.FrameContent = value;
        }

        public void SetLazyFrameContent(GridType gridType)
        {
            GridType = gridType;
            frameOutdated = true;
            RaisePropertyChanged(nameof(FrameContent));
        }

        public void SetForceFrameContent(GridType gridType)
        {
            GridType = gridType;
            UpdateForceFrameContent();
        }

        /// <summary>
        /// Builds the grid of the current GridType again from the record as it is now.
        /// </summary>
        public void UpdateForceFrameContent()
        {
            frameOutdated = false;
            switch (GridType)
            {
                case GridType.Edit:
                    FrameContent = RecordGridGenerator.GenerateEditGridForComponent(ViewModel, RecordType);
                    break;
                case GridType.Trash:
                    FrameContent = RecordGridGenerator.GenerateTrashGridForComponent(ViewModel);
                    break;
                default:
                    FrameContent = RecordGridGenerator.GenerateViewGridForComponent(ViewModel);
                    break;
            }
        }
    }

    /// <summary>
    /// The family entry's frame is the family settings grid of its view model.
    /// </summary>
    public partial class InternalNavigationFamilyItem
    {
        private ManageFamilyViewModel viewModel;
        public ManageFamilyViewModel ViewModel
        {
            get => viewModel;
            set
            {
                Set(ref viewModel, value);
                FrameContent = value == null ? null : new SettingsFamilyGrid(value);
            }
        }
    }

    /// <summary>
    /// The vault entry's frame: the vault grid of its VaultGridViewModel, in edit or trash form.
    /// A lazy set only marks the grid to build; it is built when the frame is next read.
    /// </summary>
    public partial class InternalNavigationVaultItem
    {
        private bool frameOutdated;

        private VaultGridViewModel viewModel;
        public VaultGridViewModel ViewModel
        {
            get => viewModel;
            set => Set(ref viewModel, value);
        }

        public override object FrameContent
        {
            get
            {
                if (frameOutdated)
                    UpdateForceFrameContent();
                return frameContent;
            }
            set => base.FrameContent = value;
        }

        public void SetLazyFrameContent(GridType gridType)
        {
            GridType = gridType;
            frameOutdated = true;
            RaisePropertyChanged(nameof(FrameContent));
        }

        public void SetForceFrameContent(GridType gridType)
        {
            GridType = gridType;
            UpdateForceFrameContent();
        }

        /// <summary>
        /// Builds the grid again from the vault as it is now; the grid shows the trash actions when
        /// GridType is Trash.
        /// </summary>
        public void UpdateForceFrameContent()
        {
            frameOutdated = false;
            FrameContent = new VaultEditGrid { DataContext = ViewModel };
        }
    }

    /// <summary>
    /// The sales-banner entry's frame: the banner page of its NotificationSBGridViewModel, built
    /// when the frame is first read.
    /// </summary>
    public partial class InternalNavigationNotificationSBItem
    {
        public override object FrameContent
        {
            get => frameContent ?? (frameContent = new NotificationSBGrid { DataContext = new NotificationSBGridViewModel(this) });
            set => base.FrameContent = value;
        }
    }
}
