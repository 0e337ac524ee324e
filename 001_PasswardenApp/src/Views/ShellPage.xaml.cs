using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Windows;

namespace Passwarden.App.Views
{
    /// <summary>
    /// The main window: the shell's pages go into its content control, under the blur overlay that
    /// long requests raise.
    /// </summary>
    public partial class ShellPage : Window
    {
        public ShellPage()
        {
            InitializeComponent();
            RetryButton.Content = "RETRY".GetLocalizedString();
            LogoutButton.Content = "LOG_OUT".GetLocalizedString();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SimpleIoc.Default.GetInstance<IOnBoardingService>().InitializedVisualMask(OnBoardingMaskContainer,
                new OnBoardingVisualMask(OnBoardingMainMask, OnBoardingXorMask, OnBoardingTipContainer, OnBoardingTipArrow,
                    OnBoardingTipTextBlock, OnBoardingTipTextBlockBorder, OnBoardingTipNextButton));
            await ((ShellViewModel)DataContext).Initialize(ShellContentControl, BlurOverlayContent, FrameBlurEffect);
        }
    }
}
