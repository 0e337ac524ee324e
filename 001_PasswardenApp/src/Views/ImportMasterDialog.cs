/*
 * Drives a two-step import dialog. The view model is created with the dialog, its finished event
 * is handled here, and it is bound as the data context. Pressing the import button swaps the frame
 * to the options layout and animates the window. When the view model reports that importing has
 * finished, the frame switches to the completion layout with a second animation. On load, the
 * option titles are filled with localized text.
 */
using System;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    public partial class ImportMasterDialog : DialogBase
    {
        private ImportMasterDialogViewModel viewModel;

        public ImportMasterDialog()
            : base(false)
        {
            viewModel = new ImportMasterDialogViewModel(this);
            // Attached before the view model is bound or the window is shown, so a finished signal
            // raised at any later point triggers the switch to the completion layout.
            viewModel.ImportingFinished += ViewModel_ImportingFinished;

            DataContext = viewModel;

#pragma warning disable 612, 618

            InitializeComponent();

#pragma warning restore 612, 618
        }

        private void ImportBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The layout is taken from the window's resource dictionary by key, not built in code,
            // so renaming the resource breaks this step.
            Frame.Content = Resources["AppOptionContent"];

            // The window moves down while it resizes. For example, a window at Top 200 slides to
            // 315.5 while its height animates from the current value to 354, both over 0.2
            // seconds.
            System.Windows.Media.Animation.DoubleAnimation positionAnimation = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = Top,
                To = Top + 115.5,
                Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.2)),
            };

            System.Windows.Media.Animation.DoubleAnimation heightAnimation = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = Height,
                To = 354,
                Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.2)),
            };

            // Both animations start together with equal durations, so position and size finish at
            // the same moment. The animated values are held afterwards, so setting Top or Height
            // directly has no visible effect.
            BeginAnimation(System.Windows.Window.TopProperty, positionAnimation);
            BeginAnimation(System.Windows.Window.HeightProperty, heightAnimation);
        }

        private void ViewModel_ImportingFinished()
        {
            Frame.Content = Resources["ImportCompleteContent"];

            // This is the second step of the same pattern. Continuing the example, Top goes from
            // 315.5 to 377.5 and the height shrinks to 210.
            System.Windows.Media.Animation.DoubleAnimation positionAnimation = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = Top,
                To = Top + 62,
                Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.2)),
            };

            System.Windows.Media.Animation.DoubleAnimation heightAnimation = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = Height,
                To = 210,
                Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.2)),
            };

            BeginAnimation(System.Windows.Window.TopProperty, positionAnimation);
            BeginAnimation(System.Windows.Window.HeightProperty, heightAnimation);
        }

        private void DialogBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SafariTitle.Text = "IMPORT_MODAL_SELECT_TYPE_SAFARI".GetLocalizedString();
            // Five titles share one instruction template, with the option's own localized name
            // passed in as the argument. The first title uses its key directly.
            DashlaneTitle.Text = "IMPORT_MODAL_INSTRUCTIONS_TITLE".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_DASHLANE".GetLocalizedString());
            PasswordTitle.Text = "IMPORT_MODAL_INSTRUCTIONS_TITLE".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_1PASSWORD".GetLocalizedString());
            LastpassTitle.Text = "IMPORT_MODAL_INSTRUCTIONS_TITLE".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_LASTPASS".GetLocalizedString());
            BrowserTitle.Text = "IMPORT_MODAL_INSTRUCTIONS_TITLE".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_CHROME".GetLocalizedString());
            FirefoxTitle.Text = "IMPORT_MODAL_INSTRUCTIONS_TITLE".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_FIREFOX".GetLocalizedString());
        }
    }
}
