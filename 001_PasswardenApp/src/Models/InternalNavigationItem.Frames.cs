using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;

namespace Passwarden.App.Models
{
    /// <summary>
    /// The record entry's frame: the view, edit or trash grid of its RecordGridViewModel.
    /// </summary>
    public partial class InternalNavigationRecordItem
    {
        private RecordGridViewModel viewModel;
        public RecordGridViewModel ViewModel
        {
            get { return viewModel; }
            set { Set(ref viewModel, value); }
        }

        protected override object BuildFrame()
        {
            switch (GridType)
            {
                case GridType.Edit:
                    return RecordGridGenerator.GenerateEditGridForComponent(ViewModel, ViewModel.EditingRecordType);
                case GridType.Trash:
                    return RecordGridGenerator.GenerateTrashGridForComponent(ViewModel);
                default:
                    return RecordGridGenerator.GenerateViewGridForComponent(ViewModel);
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
            get { return viewModel; }
            set
            {
                Set(ref viewModel, value);
                FrameContent = value == null ? null : new SettingsFamilyGrid(value);
            }
        }
    }

    /// <summary>
    /// The vault entry's frame: the vault grid of its VaultGridViewModel, in edit or trash form.
    /// </summary>
    public partial class InternalNavigationVaultItem
    {
        private VaultGridViewModel viewModel;
        public VaultGridViewModel ViewModel
        {
            get { return viewModel; }
            set { Set(ref viewModel, value); }
        }

        /// <summary>
        /// The grid shows the trash actions when GridType is Trash.
        /// </summary>
        protected override object BuildFrame()
        {
            return new VaultEditGrid { DataContext = ViewModel };
        }
    }

    /// <summary>
    /// The sales-banner entry's frame: the banner page of its NotificationSBGridViewModel.
    /// </summary>
    public partial class InternalNavigationNotificationSBItem
    {
        protected override object BuildFrame()
        {
            return new NotificationSBGrid { DataContext = new NotificationSBGridViewModel(this) };
        }
    }

    /// <summary>
    /// A stored notification's frame: its text and actions (accept, decline, open, remove) through
    /// its NotificationSSEGridViewModel.
    /// </summary>
    public partial class InternalNavigationNotificationSSEItem
    {
        protected override object BuildFrame()
        {
            return new NotificationSSEGrid { DataContext = new NotificationSSEGridViewModel(this) };
        }
    }

    /// <summary>
    /// The family-invitation entry's frame.
    /// </summary>
    public partial class InternalNavigationNotificationFamilyItem
    {
        protected override object BuildFrame()
        {
            return new NotificationFamilyGrid { DataContext = new NotificationFamilyGridViewModel(this) };
        }
    }
}
