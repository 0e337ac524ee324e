/*
 * Shows a collapsible WPF dashboard panel that lists the password problem categories with a
 * nonzero count, each row carrying a counter and a command that navigates to that category. Expand
 * and collapse requests and the active category arrive through the IoC messenger, and the counts
 * come from the shared dashboard service. Expand_Click rebuilds the rows from those counts,
 * reselects the row for the last announced category and animates the grid height from 32 to a
 * height derived from the row count. Collapse animates it back, with flags guarding both
 * animations against re-entry. A debounced refresh keeps the counter badge in step with the total
 * problem count, and subscriptions are made on load and dropped on unload.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// Логика взаимодействия для ExternalPageDashboardControl.xaml
    /// </summary>
    public partial class ExternalPageDashboardControl : UserControl
    {
        #region Definitions
        #region Dependency Properties
        /// <summary>
        /// Two-way by default. Setting it, whether from a binding or from the view commands below,
        /// pushes the value into the list's selection through the change callback. A null value
        /// clears that selection.
        /// </summary>
        public static readonly DependencyProperty SelectedDashboardItemProperty =
              DependencyProperty.Register("SelectedDashboardItem", typeof(ExternalNavigationItem), typeof(ExternalPageDashboardControl), new FrameworkPropertyMetadata(null,
                  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedDashboardItemChanged)));
        public ExternalNavigationItem SelectedDashboardItem
        {
            get => (ExternalNavigationItem)GetValue(SelectedDashboardItemProperty);
            set
            {
                SetValue(SelectedDashboardItemProperty, value);
            }
        }

        private static void OnSelectedDashboardItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExternalPageDashboardControl control)
            {
                control.ListView_Control.SelectedItem = e.NewValue;
            }
        }

        /// <summary>
        /// Registered under the name DashSideIconSource, which matches the CLR wrapper below. The
        /// callback copies each new image straight onto SecurityIcon.
        /// </summary>
        public static readonly DependencyProperty SideIconSourceProperty =
            DependencyProperty.Register("DashSideIconSource", typeof(DrawingImage), typeof(ExternalPageDashboardControl), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(IconChanged)));
        public DrawingImage DashSideIconSource
        {
            get => (DrawingImage)GetValue(SideIconSourceProperty);
            set => SetValue(SideIconSourceProperty, value);
        }

        private static void IconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExternalPageDashboardControl control)
            {
                control.SecurityIcon.Source = (DrawingImage)e.NewValue;
            }
        }

        /// <summary>
        /// The callback copies each new brush onto SecurityText's foreground, so the text follows
        /// this property without a binding of its own.
        /// </summary>
        public static readonly DependencyProperty ForegroundSourceProperty =
            DependencyProperty.Register("ForegroundSource", typeof(Brush), typeof(ExternalPageDashboardControl), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ForegroundChanged)));
        public Brush ForegroundSource
        {
            get => (Brush)GetValue(ForegroundSourceProperty);
            set => SetValue(ForegroundSourceProperty, value);
        }

        private static void ForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExternalPageDashboardControl control)
            {
                control.SecurityText.Foreground = (Brush)e.NewValue;
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<ExternalNavigationItem>), typeof(ExternalPageDashboardControl), new FrameworkPropertyMetadata());
        public ObservableCollection<ExternalNavigationItem> ItemsSource
        {
            get => (ObservableCollection<ExternalNavigationItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty VisibleItemsSourceProperty =
            DependencyProperty.Register("VisibleItemsSource", typeof(ObservableCollection<ExternalNavigationItem>), typeof(ExternalPageDashboardControl), new FrameworkPropertyMetadata());
        public ObservableCollection<ExternalNavigationItem> VisibleItemsSource
        {
            get => (ObservableCollection<ExternalNavigationItem>)GetValue(VisibleItemsSourceProperty);
            set => SetValue(VisibleItemsSourceProperty, value);
        }
        #endregion

        /// <summary>
        /// Static, so every instance reads the same counts and, while loaded, listens to the same
        /// count-change event.
        /// </summary>
        private static DashBoardService dashBoard = DashBoardService.GetDashBoard();
        /// <summary>
        /// Holds the rows actually shown. The list view is bound to this collection, which
        /// CreateDashbordList clears and refills on each expand.
        /// </summary>
        private ObservableCollection<ExternalNavigationItem> externalNavigationsCollections = new ObservableCollection<ExternalNavigationItem>();
        /// <summary>
        /// The last category announced over the messenger. SelectItem reads it on the next expand
        /// to choose the row to highlight.
        /// </summary>
        private ProblemType problemType;
        /// <summary>
        /// isInOpenAnimation and isInCloseAnimation are set when an animation starts and cleared in
        /// its Completed handler, so repeated expand or collapse requests during an animation don't
        /// start a second one. isOpen changes only when an animation completes.
        /// </summary>
        bool isInOpenAnimation;
        bool isInCloseAnimation;
        public bool isOpen;

        /// <summary>
        /// Target height of MainGrid when open. The value 32 is also the collapsed height used by
        /// the close animation and the constructor.
        /// </summary>
        int gridHeight = 32;
        double openListHeight;

        IMessenger messenger;
        /// <summary>
        /// Resolved once from SimpleIoc when the type is initialized, so the service has to be
        /// registered before the first instance is created.
        /// </summary>
        static IExternalNavigationService externalNavigationService = SimpleIoc.Default.GetInstance<IExternalNavigationService>();
        #region Animations
        DoubleAnimation openMainBlockHeightAnimation;
        DoubleAnimation openMainBlockOpacityAnimation;
        DoubleAnimation closeMainBlockHeightAnimation;
        DoubleAnimation closeMainBlockOpacityAnimation;
        #endregion

        /// <summary>
        /// Both start as new items that are not in the list. The selection handler moves the
        /// selection through them to recolor the old and new rows in the light theme.
        /// </summary>
        public ExternalNavigationItem prevDashbordSelectedItem = new ExternalNavigationItem();
        public ExternalNavigationItem newDashbordSelectedItem = new ExternalNavigationItem();
        #endregion

        #region Initialization
        public ExternalPageDashboardControl()
        {
            InitializeComponent();
            // Builds the animations before anything can expand the panel, since Expand_Click and
            // Collapse start them.
            InitializeStoryboards();
            
            isOpen = false;

            messenger = SimpleIoc.Default.GetInstance<IMessenger>();

            // The list is bound to the private collection from the start and stays empty until the
            // first expand fills it.
            ListView_Control.ItemsSource = externalNavigationsCollections;
            ListView_Control.Height = 185;
            MainGrid.Height = gridHeight;

            // This subscription is replaced on load, where the messenger is cleared for this
            // instance and all handlers are added again.
            messenger.Subscribe<AppMessages, ProblemType>(AppMessages.ExternalDashboardCategoryChanged, this, SelectionChangedEvent);
        }

        /// <summary>
        /// Only records the category; nothing is selected until the next expand calls SelectItem.
        /// </summary>
        private void SelectionChangedEvent(ProblemType problemType)
        {
            this.problemType = problemType;
        }

        /// <summary>
        /// Maps the stored category to its row by comparing localized titles, the same text the
        /// rows were built with. If that category has no row because its count was zero,
        /// FirstOrDefault yields null and the selection is cleared. RevealAll, Excellent and
        /// unknown values leave the selection as it was.
        /// </summary>
        private void SelectItem()
        {
            switch (problemType)
            {
                case ProblemType.WeakProblem:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "WEAK_PASSWORD_TITLE".GetLocalizedString());
                    // Setting the list's selection directly as well covers the case where the
                    // property already held that item, when no change callback fires.
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.ReusedProblem:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "REUSED_PASSWORD_TITLE".GetLocalizedString());
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.VulnerableProblem:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "VULNERABLE_PASSWORD_TITLE".GetLocalizedString());
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.ExpiringProblem:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "SECURITY_DASHBOARD_EXPIRING".GetLocalizedString());
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.CompromisedProblem:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "COMPROMISED_ACCOUNT_TITLE".GetLocalizedString());
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.DarkWebMonitor:
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "DARK_WEB_MONITOR".GetLocalizedString());
                    ListView_Control.SelectedItem = SelectedDashboardItem;
                    break;
                case ProblemType.RevealAll:
                    break;
                case ProblemType.Excellent:
                    break;
                default:
                    break;
            }
        }

        private void ItemsList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the rows from the dashboard counts in a fixed order: weak, reused, expiring,
        /// vulnerable, then compromised. Only categories with a positive count get a row; after
        /// that the open height is computed from the row count.
        /// </summary>
        private void CreateDashbordList()
        {
            gridHeight = 32;
            externalNavigationsCollections.Clear();

            if (dashBoard.WeakProblemsCount > 0)
            {
                // Each row captures the command instance its getter returns at build time, so a
                // row gets its command only through this rebuild.
                externalNavigationsCollections.Add(new ExternalNavigationItem
                {
                    SideIconKey = "Active_Weak_DrawingImage",
                    Title = "WEAK_PASSWORD_TITLE".GetLocalizedString(),
                    ViewCommand = ViewWeakPasswordsCommand,
                    SideItemCounter = dashBoard.WeakProblemsCount,
                });
            }
            if (dashBoard.ReusedProblemsCount > 0)
            {
                externalNavigationsCollections.Add(new ExternalNavigationItem
                {
                    SideIconKey = "Active_Reused_DrawingImage",
                    Title = "REUSED_PASSWORD_TITLE".GetLocalizedString(),
                    ViewCommand = ViewReusedPasswordsCommand,
                    SideItemCounter = dashBoard.ReusedProblemsCount,
                });
            }
            if (dashBoard.ExpiringProblemsCount > 0)
            {
                externalNavigationsCollections.Add(new ExternalNavigationItem
                {
                    SideIconKey = "Active_Expired_DrawingImage",
                    Title = "SECURITY_DASHBOARD_EXPIRING".GetLocalizedString(),
                    ViewCommand = ViewExpiredCommand,
                    SideItemCounter = dashBoard.ExpiringProblemsCount,
                });
            }
            if (dashBoard.VulnerableProblemsCount > 0)
            {
                externalNavigationsCollections.Add(new ExternalNavigationItem
                {
                    SideIconKey = "Active_Vulnerable_DrawingImage",
                    Title = "VULNERABLE_PASSWORD_TITLE".GetLocalizedString(),
                    ViewCommand = ViewVulnerableCommand,
                    SideItemCounter = dashBoard.VulnerableProblemsCount,
                });
            }
            if (dashBoard.CompromisedProblemsCount > 0)
            {
                externalNavigationsCollections.Add(new ExternalNavigationItem
                {
                    SideIconKey = "Active_Compromized_DrawingImage",
                    Title = "COMPROMISED_ACCOUNT_TITLE".GetLocalizedString(),
                    ViewCommand = ViewCompromisedCommand,
                    SideItemCounter = dashBoard.CompromisedProblemsCount,
                });
            }

            // The dark web monitor row appears only when the service is enabled and at least one
            // of the compromised, vulnerable or expiring counts is positive. Its counter is their
            // sum, so counts of 2, 1 and 0 show 3.
            if (dashBoard.isEnabled)
            {
                if (dashBoard.CompromisedProblemsCount > 0
                || dashBoard.VulnerableProblemsCount > 0
                || dashBoard.ExpiringProblemsCount > 0)
                {
                    externalNavigationsCollections.Add(new ExternalNavigationItem
                    {
                        SideIconKey = "Active_DarkWebMonitor_DrawingImage",
                        Title = "DARK_WEB_MONITOR".GetLocalizedString(),
                        ViewCommand = ViewDarkWebMonitorCommand,
                        SideItemCounter = dashBoard.CompromisedProblemsCount
                        + dashBoard.VulnerableProblemsCount
                        + dashBoard.ExpiringProblemsCount,
                    });
                }
            }

            // Allows about 30.9 units per row plus one extra row, truncated to an int. Three rows
            // give 30.9 × 4 = 123.6, so 123; no rows give 30.9, so 30.
            gridHeight = (int)(30.9 * (externalNavigationsCollections.Count + 1));

            if (gridHeight == 0)
            {
                gridHeight = 32;
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Navigates to the weak-password view and then marks its row as selected, which also moves
        /// the list's selection through the property callback. Any exception from navigation or the
        /// lookup is caught here and leads only to Debugger.Break.
        /// </summary>
        public RelayCommand<ExternalNavigationItem> ViewWeakPasswordsCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.WeakProblem);
                    // Each getter returns a new RelayCommand, so the entry is matched by its
                    // localized title rather than by command reference.
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "WEAK_PASSWORD_TITLE".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }


        /// <summary>
        /// Same pattern as the weak command, for the expiring category, whose row title is the
        /// SECURITY_DASHBOARD_EXPIRING text.
        /// </summary>
        public RelayCommand<ExternalNavigationItem> ViewExpiredCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.ExpiringProblem);
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "SECURITY_DASHBOARD_EXPIRING".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }


        public RelayCommand<ExternalNavigationItem> ViewReusedPasswordsCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.ReusedProblem);
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "REUSED_PASSWORD_TITLE".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }

        public RelayCommand<ExternalNavigationItem> ViewVulnerableCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.VulnerableProblem);
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "VULNERABLE_PASSWORD_TITLE".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }


        public RelayCommand<ExternalNavigationItem> ViewCompromisedCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.CompromisedProblem);
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "COMPROMISED_ACCOUNT_TITLE".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }




        /// <summary>
        /// Navigates with the dark web monitor category itself, not one of the three categories
        /// whose counts its row sums.
        /// </summary>
        public RelayCommand<ExternalNavigationItem> ViewDarkWebMonitorCommand
        {
            get => new RelayCommand<ExternalNavigationItem>((externalNavigationItem) =>
            {
                try
                {
                    externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.DarkWebMonitor);
                    SelectedDashboardItem = externalNavigationsCollections.FirstOrDefault(i => i.Title == "DARK_WEB_MONITOR".GetLocalizedString());
                }
                catch (Exception)
                {
                    System.Diagnostics.Debugger.Break();
                }
            });
        }


        #endregion
        #region Events
        /// <summary>
        /// Runs the command of the row whose grid was clicked, taking the row from the grid's
        /// DataContext and passing a null parameter. A sender that isn't a Grid, or a context that
        /// isn't a row, raises a NullReferenceException that is caught below.
        /// </summary>
        private void Vault_ViewFrameCommandExecute(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (((sender as Grid).DataContext) as ExternalNavigationItem).ViewCommand?.Execute(null);
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Always rebuilds the rows and reapplies the selection, even when the panel is already
        /// open. Only the height animation is skipped then, so the grid keeps its earlier height
        /// even if the row count changed.
        /// </summary>
        public void Expand_Click()
        {
            if (MainGrid != null && ListView_Control != null)
            {
                CreateDashbordList();
                ListView_Control.ItemsSource = externalNavigationsCollections;
                // Runs after the rebuild, because it looks up rows in the fresh collection.
                SelectItem();
                if (!isOpen && !isInOpenAnimation)
                {
                    OpenAnimation();
                }
            }
        }
        /// <summary>
        /// Does nothing while the panel is still opening, since isOpen turns true only when the
        /// open animation completes.
        /// </summary>
        public void Collapse()
        {
            try
            {
                if (MainGrid != null && isOpen == true && !isInCloseAnimation)
                {
                    CloseAnimation();
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        #endregion
        #region Animations
        private void InitializeStoryboards()
        {
            // OpenAnimation overwrites From and To each time it starts, so the From of 0 set here
            // never takes effect.
            openMainBlockHeightAnimation = new DoubleAnimation
            {
                From = 0,
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new ExponentialEase()
                {
                    EasingMode = EasingMode.EaseOut,
                    Exponent = 2,
                },
                FillBehavior = FillBehavior.Stop
            };
            openMainBlockOpacityAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase()
                {
                    EasingMode = EasingMode.EaseOut,
                    Exponent = 2,
                },
                FillBehavior = FillBehavior.HoldEnd
            };

            closeMainBlockHeightAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.3),
                EasingFunction = new ExponentialEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
                FillBehavior = FillBehavior.Stop
            };
            closeMainBlockOpacityAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
                FillBehavior = FillBehavior.HoldEnd
            };

            // FillBehavior.Stop drops the animated value once the animation ends. The Completed
            // handlers therefore set MainGrid.Height to the final value explicitly; without that
            // the grid would snap back to its previous height.
            openMainBlockHeightAnimation.Completed += (sender, e) =>
            {
                MainGrid.Height = gridHeight;

                isInOpenAnimation = false;
                isOpen = true;
                // The scroll bar stays hidden after the animation as well as during it.
                ScrollViewer.SetVerticalScrollBarVisibility(ListView_Control, System.Windows.Controls.ScrollBarVisibility.Hidden);
            };
            closeMainBlockHeightAnimation.Completed += (sender, e) =>
            {
                MainGrid.Height = 32;

                isInCloseAnimation = false;
                isOpen = false;
                ScrollViewer.SetVerticalScrollBarVisibility(ListView_Control, System.Windows.Controls.ScrollBarVisibility.Hidden);
            };
        }
        /// <summary>
        /// Animates from the collapsed 32 to the height computed by the latest rebuild. The open
        /// flag is set later, in the Completed handler.
        /// </summary>
        private void OpenAnimation()
        {
            isInOpenAnimation = true;
            ScrollViewer.SetVerticalScrollBarVisibility(ListView_Control, System.Windows.Controls.ScrollBarVisibility.Hidden);

            openMainBlockHeightAnimation.To = gridHeight;
            openMainBlockHeightAnimation.From = 32;
            MainGrid.BeginAnimation(FrameworkElement.HeightProperty, openMainBlockHeightAnimation);
        }
        private void CloseAnimation()
        {
            try
            {
                isInCloseAnimation = true;
                ScrollViewer.SetVerticalScrollBarVisibility(ListView_Control, System.Windows.Controls.ScrollBarVisibility.Hidden);

                // Starts from gridHeight, the value from the last rebuild, which is also where the
                // open animation ended if no rebuild happened since.
                closeMainBlockHeightAnimation.From = gridHeight;
                closeMainBlockHeightAnimation.To = 32;
                MainGrid.BeginAnimation(FrameworkElement.HeightProperty, closeMainBlockHeightAnimation);
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Kept per instance, so a burst of count-change events within 200 ms collapses into a
        /// single badge refresh for this panel, done by whichever call finishes last.
        /// </summary>
        int windowStateDebounce = 0;
        /// <summary>
        /// Works as a debounce. Events at 0, 50 and 100 ms raise the counter to 3. At 200 ms it
        /// drops to 2 and that call returns, at 250 ms it drops to 1 and that call returns, and at
        /// 300 ms it reaches 0, so only that call updates the badge.
        /// </summary>
        private async void Refresh()
        {
            Interlocked.Increment(ref windowStateDebounce);
            await Task.Delay(200);
            if (Interlocked.Decrement(ref windowStateDebounce) != 0)
            {
                return;
            }
            // Invoke runs the UI updates on the application's dispatcher thread, whichever thread
            // the continuation after the delay resumes on.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A total of zero hides the badge and a positive total shows it. The visibility
                // checks only avoid rewriting a value that is already set.
                if (dashBoard.AllProblemsCount == 0)
                {
                    if (CounterBorder.Visibility == Visibility.Visible)
                    {
                        CounterBorder.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dashBoard.AllProblemsCount > 0)
                {
                    if (CounterBorder.Visibility == Visibility.Collapsed)
                    {
                        CounterBorder.Visibility = Visibility.Visible;
                    }
                }

                // Totals above 99 are capped in the text, with the exact figure in the tooltip:
                // 150 shows 99+ with tooltip 150, while 99 shows 99.
                if (dashBoard.AllProblemsCount > 99)
                {
                    CounterTextBlock.Text = "99+";
                    CounterTextBlock.ToolTip = dashBoard.AllProblemsCount.ToString();
                }
                else
                {
                    CounterTextBlock.Text = dashBoard.AllProblemsCount.ToString();
                    CounterTextBlock.ToolTip = dashBoard.AllProblemsCount.ToString();
                }
            });
        }

        bool isLoaded;
        /// <summary>
        /// Loaded can fire more than once for the same instance, so the flag keeps the
        /// subscriptions from being added twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded)
            {
                isLoaded = true;
                // Clearing first removes the constructor's category subscription, so it is not
                // registered twice when re-added below.
                messenger.Unregister(this);
                messenger.Subscribe<AppMessages, ProblemType>(AppMessages.ExternalDashboardCategoryChanged, this, SelectionChangedEvent);
                messenger.Subscribe<AppMessages>(AppMessages.ExpandAnimation, this, Expand_Click);
                messenger.Subscribe<AppMessages>(AppMessages.CollapseAnimation, this, Collapse);
                // The event lives on the static service, so the handler would keep this control
                // reachable; Unloaded removes it for that reason.
                dashBoard.AllProblemsCountChanged += Refresh;
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                isLoaded = false;
                // This unregisters every message for this instance, including the category
                // subscription made in the constructor; the next load adds it back together with
                // the expand and collapse handlers.
                messenger.Unregister(this);
                dashBoard.AllProblemsCountChanged -= Refresh;
            }
        }

        /// <summary>
        /// Recolors rows only in the light theme. The new row gets a fixed brush parsed from a hex
        /// string and the previous one is set back to white, and repeated events for the same row
        /// return early.
        /// </summary>
        private void ListView_Control_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var themeService = SimpleIoc.Default.GetInstance<IThemeService>();
            try
            {
                if (themeService.Theme == Theme.Light)
                {
                    if (!(ListView_Control.SelectedItem is ExternalNavigationItem)
                    || newDashbordSelectedItem == ListView_Control.SelectedItem as ExternalNavigationItem)
                    {
                        return;
                    }

                    newDashbordSelectedItem = ListView_Control.SelectedItem as ExternalNavigationItem;

                    if (newDashbordSelectedItem == null)
                    {
                        return;
                    }
                    try
                    {
                        newDashbordSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter
                                                        .ConvertFromString("#404465"));
                    }
                    catch (Exception)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    if (prevDashbordSelectedItem != null)
                    {
                        prevDashbordSelectedItem.Foreground = System.Windows.Media.Brushes.White;
                    }
                }
                // Sits outside the theme check. In other themes newDashbordSelectedItem is never
                // updated, so this only copies its last light-theme value.
                prevDashbordSelectedItem = newDashbordSelectedItem;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Runs the currently selected row's command. With nothing selected the cast gives null,
        /// and the resulting NullReferenceException is caught below.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (ListView_Control.SelectedItem as ExternalNavigationItem).ViewCommand?.Execute(null);
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        #endregion
    }
}
