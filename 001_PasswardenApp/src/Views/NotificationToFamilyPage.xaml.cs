/*
 * Creates a new NotificationToFamilyViewModel each time the control is loaded, so a second load
 * replaces the view model and any state it held.
 */
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Passwarden.App.Views
{
	/// <summary>
	/// Логика взаимодействия для NotificationToFamilyPage.xaml
	/// </summary>
	public partial class NotificationToFamilyPage : UserControl
	{
		InternalNavigationNotificationSSEItem sseNotification;
		public NotificationToFamilyPage() {
			InitializeComponent();
		}

		private async void UserControl_Loaded(object sender, RoutedEventArgs e) {
			DataContext = new NotificationToFamilyViewModel();
		}
	}
}
