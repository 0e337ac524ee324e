/*
 * Shows the vault items that fall under one security-dashboard problem category in a navigation
 * list and keeps that list current. When the external navigation service brings this page up with
 * a ProblemType in ExtraData, ExternalNavigated does several things in turn: it clears the sidebar
 * selection, moves the dashboard count subscriptions to that category, loads and sorts the items,
 * and selects the first one, or returns to the internal dashboard if there are none. Later
 * count-change events call ReInitializeCollection, which rebuilds the list the same way after a
 * short debounce. Leaving the External part, unloading, or navigating elsewhere resets the
 * category, the static selection and the dashboard's SelectedProblems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DashBoard.Problems;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using GalaSoft.MvvmLight.Ioc;

namespace Passwarden.App.Views
{
    public partial class SelectedProblemsPage : UserControl
    {
        #region Fields
        /// <summary>
        /// Taken from DataContext in the constructor, so the XAML must supply a
        /// SelectedProblemsViewModel; every handler below dereferences it.
        /// </summary>
        private SelectedProblemsViewModel viewModel;
        /// <summary>
        /// Static, so it is resolved once for the type and shared by every instance of the page.
        /// </summary>
        private static DashBoardService dashBoard = DashBoardService.GetDashBoard();
        private static ExternalNavigationViewModel external = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
        private static string selectedTitleBeforeLock = "SECURITY_SETTINGS".GetLocalizedString();
        /// <summary>
        /// Per-instance lock object, so only one collection rebuild runs at a time on this page.
        /// </summary>
        private object sync = new object();
        /// <summary>
        /// Category currently shown. Null means the page is bound to no category;
        /// SubscribeDashBoardNotifications and ReInitializeCollection do nothing then.
        /// </summary>
        public ProblemType? problemType;
        /// <summary>
        /// Becomes true only after ExternalNavigated has loaded a category; UserControl_Unloaded
        /// cleans up only in that case.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Count of ReInitializeCollection calls still waiting out the debounce delay; it is
        /// static, so all instances share it.
        /// </summary>
        private static int windowStateDebounce;
        #endregion

        #region SelectedItem
        /// <summary>
        /// Static current item, written on each rebuild and selection change and reset to null when
        /// the page leaves its category.
        /// </summary>
        public static InternalNavigationVRItem selected;
        #endregion SelectedItem


        #region Ctor
        public SelectedProblemsPage()
        {
            InitializeComponent();

            // These two subscriptions last until SettingsBeforePartChanged removes them when the
            // shell leaves the External part.
            SimpleIoc.Default.GetInstance<IShellNavigationService>().BeforePartChanged += SettingsBeforePartChanged;
            SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigated += ExternalNavigated;

            viewModel = DataContext as SelectedProblemsViewModel;

            // Hands the view's navigation control to the view model.
            viewModel.NavigationView = NavigationView;
        }
        #endregion


        #region Navigation
        /// <summary>
        /// Leaving the External part unhooks this page from both services, drops its items and
        /// drops the page, so a page no longer shown stops reacting to navigation and count
        /// changes and the next visit builds a new one.
        /// </summary>
        void SettingsBeforePartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Only a change away from the External part triggers cleanup; other part changes keep
            // this page wired up.
            if (prevPart == ShellNavigationPart.External)
            {
                SimpleIoc.Default.GetInstance<IShellNavigationService>().BeforePartChanged -= SettingsBeforePartChanged;
                SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigated -= ExternalNavigated;
                SimpleIoc.Default.GetInstance<IExternalNavigationService>().ClearPageFromDictionary<SelectedProblemsViewModel>();
                viewModel.ItemsSource = null;
            }
        }
        #endregion

        #region Collection
        /// <summary>
        /// Debounced rebuild. Each call increments the counter, waits 150 ms and decrements it, and
        /// only the call whose decrement reaches zero continues. For example, three count events
        /// within 150 ms raise the counter to 3; the first two callers see 2 and 1 and return, and
        /// only the last sees 0 and rebuilds.
        /// </summary>
        public async void ReInitializeCollection()
        {
            try
            {
                var themeService = SimpleIoc.Default.GetInstance<IThemeService>();
                Interlocked.Increment(ref windowStateDebounce);
                await Task.Delay(150);
                if (Interlocked.Decrement(ref windowStateDebounce) != 0)
                    return;
                lock (sync)
                {
                    // The view model re-queries the current category; a null ItemsSource
                    // afterwards means the category has no items left.
                    if (problemType.HasValue)
                    {
                        viewModel.ReInitializeCollection(problemType.Value);

                        if (viewModel.ItemsSource != null)
                        {
                            // The control and selection updates go through the application
                            // dispatcher, so they run on the UI thread whichever thread raised the
                            // count event.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Sorting works on a copy, so the view model's own ItemsSource
                                // keeps its order.
                                List<InternalNavigationItem> items = new List<InternalNavigationItem>(viewModel.ItemsSource);
                                try
                                {
                                    // If any comparison throws, for example on a null Title, the
                                    // exception is swallowed and the copy stays unsorted.
                                    items.Sort((i, j) => i.Title.CompareTo(j.Title));
                                }
                                catch
                                {
                                    // ignored. If there is any error just don't sort the list of item.
                                }

                                // The first item becomes the selection in all four places that
                                // track it: the static field, the view, InternalNavigationView's
                                // static property and the view model. Keeping them equal means the
                                // detail pane and the list agree.
                                selected = items[0] as InternalNavigationVRItem;
                                NavigationView.ItemsSource = items;
                                NavigationView.ApplyGrouping();
                                NavigationView.SelectedItem = items[0];
                                InternalNavigationView.StaticSelectedItem = items[0];
                                viewModel.SelectedItem = items[0];
                               
                            });
                        }
                        else
                        {
                            // With nothing left in the category, the dashboard entry in the
                            // external sidebar is restyled for the current theme and recorded as
                            // the previous selection, and then the internal dashboard is opened. A
                            // theme that is neither Dark nor Light matches no branch, so no
                            // navigation happens.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (themeService.Theme == Theme.Dark)
                                {
                                    external.previosSelectedItem = external.OptionsItemsSource.First(i => i is ExternalNavigationDashbord) as ExternalNavigationItem;
                                    external.previosSelectedItem.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                                    external.previosSelectedItem.SideIconKey = "DashboardSideIcon";
                                    viewModel.externalNavigationService.Navigate<InternalDashboardViewModel>(null);
                                }

                                if (themeService.Theme == Theme.Light)
                                {
                                    external.previosSelectedItem = external.OptionsItemsSource.First(i => i is ExternalNavigationDashbord) as ExternalNavigationItem;
                                    external.previosSelectedItem.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#404465"));
                                    external.previosSelectedItem.SideIconKey = "DashboardSideIconLight";
                                    viewModel.externalNavigationService.Navigate<InternalDashboardViewModel>(null);
                                }
                            });
                        }
                    }
                }

            }
            catch
            {

            }
        }
        #endregion

        #region Subscription
        /// <summary>
        /// Removes this page's handler from all six count events, which covers every combination
        /// SubscribeDashBoardNotifications may have added, and then drops the category.
        /// </summary>
        public void ClearDashBoardNotifications()
        {
            try
            {
                dashBoard.CompromisedProblemsCountChanged -= ReInitializeCollection;
                dashBoard.VulnerableProblemsCountChanged -= ReInitializeCollection;
                dashBoard.WeakProblemsCountChanged -= ReInitializeCollection;
                dashBoard.ReusedProblemsCountChanged -= ReInitializeCollection;
                dashBoard.ExpiringProblemsCountChanged -= ReInitializeCollection;
                dashBoard.ExcellentCountChanged -= ReInitializeCollection;
                problemType = null;
            }
            catch { }
        }
        #endregion

        #region Subscription
        /// <summary>
        /// Sets the header title for the category and subscribes ReInitializeCollection to the
        /// count events that can change its list. DarkWebMonitor listens to three events and
        /// RevealAll to the reused count. Any other value, including AllProblems, does nothing.
        /// ExternalNavigated calls it straight after ClearDashBoardNotifications, so the previous
        /// category's handlers are gone first.
        /// </summary>
        public void SubscribeDashBoardNotifications()
        {
            if (problemType != null)
            {
                switch (problemType.Value)
                {
                    case ProblemType.WeakProblem:
                        dashBoard.WeakProblemsCountChanged += ReInitializeCollection;
                        NavigationView.VaultNameTextBlock.Text = "WEAK_PASSWORD_TITLE".GetLocalizedString();
                        break;
                    case ProblemType.ReusedProblem:
                        dashBoard.ReusedProblemsCountChanged += ReInitializeCollection;
                        NavigationView.VaultNameTextBlock.Text = "REUSED_PASSWORD_TITLE".GetLocalizedString();
                        break;
                    case ProblemType.VulnerableProblem:
                        dashBoard.VulnerableProblemsCountChanged += ReInitializeCollection;
                        NavigationView.VaultNameTextBlock.Text = "VULNERABLE_PASSWORD_TITLE".GetLocalizedString();
                        break;
                    case ProblemType.ExpiringProblem:
                        dashBoard.ExpiringProblemsCountChanged += ReInitializeCollection;
                        NavigationView.VaultNameTextBlock.Text = "SECURITY_DASHBOARD_EXPIRING".GetLocalizedString();
                        break;
                    case ProblemType.CompromisedProblem:
                        dashBoard.CompromisedProblemsCountChanged += ReInitializeCollection;
                        NavigationView.VaultNameTextBlock.Text = "COMPROMISED_ACCOUNT_TITLE".GetLocalizedString();
                        break;
                    case ProblemType.RevealAll:
                        // RevealAll reads the record name from
                        // ReusedPasswordProblem.problemForShow, so that must be set before
                        // navigating here; the same text is used as the tooltip because the title
                        // can be cut off.
                        NavigationView.VaultNameTextBlock.Text = "REUSED_PASSWORDS_FOR".GetLocalizedStringWithArg(ReusedPasswordProblem.problemForShow.thisRecord.name);
                        NavigationView.VaultNameTextBlock.ToolTip = "REUSED_PASSWORDS_FOR".GetLocalizedStringWithArg(ReusedPasswordProblem.problemForShow.thisRecord.name);
                        dashBoard.ReusedProblemsCountChanged += ReInitializeCollection;
                        break;
                    case ProblemType.DarkWebMonitor:
                        NavigationView.VaultNameTextBlock.Text = "DARK_WEB_MONITOR".GetLocalizedString();
                        dashBoard.CompromisedProblemsCountChanged += ReInitializeCollection;
                        dashBoard.VulnerableProblemsCountChanged += ReInitializeCollection;
                        dashBoard.ExpiringProblemsCountChanged += ReInitializeCollection;
                        break;
                    case ProblemType.Excellent:
                        NavigationView.VaultNameTextBlock.Text = "EXCELLENT".GetLocalizedString();
                        dashBoard.ExcellentCountChanged += ReInitializeCollection;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region External Navigate
        /// <summary>
        /// Acts only when the navigation targets this page with a category different from the shown
        /// one. A null problemType compares unequal, so the first visit always loads. Any other
        /// navigation, including a repeat of the same category, takes the else branch and resets
        /// the page's category state.
        /// </summary>
        private void ExternalNavigated(CustomNavigationArgs e)
        {
            if (e.Content == this && problemType != (ProblemType)e.ExtraData)
            {
                // Clears every selection in the external sidebar, so no vault, tag or options
                // entry looks active while the problem list is shown.
                external.SelectedItem = null;
                external.SelectedOptionsItem = null;
                external.VaultsItem.SelectedVault = null;
                external.TagsItem.SelectedTag = null;
                external.IsSelcectedAllItemsVault = false;
                external.AllItemsForeground = System.Windows.Media.Brushes.White;
                external.AllItemsIconSource = System.Windows.Application.Current.Resources["AllItemsVaultSideIcon"] as System.Windows.Media.DrawingImage;
                // Hides the editing, tag and type filter controls, which do not apply to a problem
                // list, and widens the title area.
                NavigationView.EditingButtonsStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                NavigationView.AnyTagsGrid.Visibility = System.Windows.Visibility.Collapsed;
                NavigationView.AllTypesGrid.Visibility = System.Windows.Visibility.Collapsed;
                NavigationView.VaultNameTextBlock.MaxWidth = 300;
                NavigationView.VaultNameTextBlock.Margin = new System.Windows.Thickness(15, 0, -150, 0);
                // The order matters: old handlers are removed, then the new category is stored,
                // broadcast as ExternalDashboardCategoryChanged and subscribed, and only then
                // loaded.
                ClearDashBoardNotifications();
                problemType = (ProblemType)e.ExtraData;
                viewModel.messenger.SendEx<AppMessages, ProblemType>(
                                      AppMessages.ExternalDashboardCategoryChanged, problemType.Value);
                SubscribeDashBoardNotifications();
                // Tells the shared dashboard service which category is on screen.
                dashBoard.SelectedProblems = problemType.Value;
                this.isLoaded = true;
                viewModel.InitItemsSource((ProblemType)e.ExtraData);

                // These are the same sort-and-select steps as in ReInitializeCollection, but here
                // they run directly on the navigating thread.
                if (viewModel.ItemsSource != null)
                {
                    List<InternalNavigationItem> items = new List<InternalNavigationItem>(viewModel.ItemsSource);
                    try
                    {
                        items.Sort((i, j) => i.Title.CompareTo(j.Title));
                    }
                    catch
                    {
                        // ignored. If there is any error just don't sort the list of item.
                    }

                    selected = items[0] as InternalNavigationVRItem;
                    NavigationView.ItemsSource = items;
                    NavigationView.ApplyGrouping();
                    NavigationView.SelectedItem = items[0];
                    InternalNavigationView.StaticSelectedItem = items[0];
                    viewModel.SelectedItem = items[0];
                }
                else
                {
                    // An empty category sends the user back to the internal dashboard.
                    viewModel.externalNavigationService.Navigate<InternalDashboardViewModel>(null);
                }
            }
            else
            {
                problemType = null;
                dashBoard.SelectedProblems = ProblemType.AllProblems;
                selected = null;
            }
        }
        #endregion

        #region NavigationView Event
        /// <summary>
        /// Returning false rejects the selection change while there are no items. Returning true
        /// accepts it after the view model and the static selection are updated; if the new item is
        /// not an InternalNavigationVRItem, selected becomes null.
        /// </summary>
        async Task<bool> NavigationView_BeforeSelectionChanged(InternalNavigationItem newSelected)
        {
            if (viewModel == null || viewModel.ItemsSource == null)
                return false;

            viewModel.SelectedItem = newSelected;
            selected = newSelected as InternalNavigationVRItem;

            return true;
        }
        #endregion

        #region Unloaded
        /// <summary>
        /// Runs only after a category was loaded, and resets the same state as the else branch of
        /// ExternalNavigated after removing the count subscriptions.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isLoaded)
            {
                ClearDashBoardNotifications();
                problemType = null;
                dashBoard.SelectedProblems = ProblemType.AllProblems;
                selected = null;
            }
        }
        #endregion 

    }
}
