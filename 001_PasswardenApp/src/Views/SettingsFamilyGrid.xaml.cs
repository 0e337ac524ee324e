/*
 * Family-management settings grid bound to a ManageFamilyViewModel passed in by the caller. The
 * Proceed button asks for confirmation; if the user agrees, it stores a "WantToMigrate" setting
 * and logs out through the AccountService.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using NLog;
using RpcClientExtended;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for SettingsFamilyGrid.xaml
    /// </summary>
    public partial class SettingsFamilyGrid : Grid
    {
        public SettingsFamilyGrid(ManageFamilyViewModel dataContext)
        {
            // DataContext is assigned before InitializeComponent, so the XAML bindings resolve
            // against this view model from the start.
            this.DataContext = dataContext;
            InitializeComponent();
            // The view model is reinitialized only after the visual tree exists.
            dataContext.ReinitAll();
        }


        #region ctrl_LostFocuses
        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
         {
         }
        #endregion ctrl_LostFocuses


        #region Can't Proceed warnings
        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        #endregion Can't Proceed warnings

        #region Migration Warning
        /// <summary>
        /// Only an explicit true result proceeds. A null ResultObject or a false result leaves the
        /// settings untouched and keeps the session.
        /// </summary>
        async void Proceed_Button(object sender, RoutedEventArgs e)
        {
            var dialog = new ModalDialog("PROCEED".GetLocalizedString(), "GUEST_MIGRATION_ALERT_TEXT".GetLocalizedString(), "PROCEED".GetLocalizedString());
            await dialog.ShowAsync();
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
            if (dialog.ResultObject?.Result == true)
            {
                // The flag is stored before logging out, so it is already in the settings when the
                // logout starts.
                SimpleIoc.Default.GetInstance<ISettings>().Set("WantToMigrate", true);
                await accountService.LogoutAsync();
            }
        }
        #endregion
    }
}
