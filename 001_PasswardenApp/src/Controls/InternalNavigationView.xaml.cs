using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using static Passwarden.App.Models.Storage;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// Interaction logic for InternalNavigationView.xaml
    /// </summary>
    /// 

    public partial class InternalNavigationView : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so the assignments made by the mouse handler and ChangeRecord
        /// flow back to whatever the using markup binds here. Left clicks on a new item are marked
        /// handled in the preview handler, so this property, not the list's own selection, decides
        /// the selected entry.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(InternalNavigationView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty IsTrashPageEmptyProperty = DependencyProperty.Register("IsTrashPageEmpty", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsTrashPageEmpty
        {
            get { return (bool)GetValue(IsTrashPageEmptyProperty); }
            set { SetValue(IsTrashPageEmptyProperty, value); }
        }

        /// <summary>
        /// Each tag in the assigned collection reports its property changes to
        /// TagList_PropertyChanged, which drops tags whose name became blank and closes the tag
        /// filter popup.
        /// </summary>
        public static readonly DependencyProperty InternalNavigationTagsListProperty = DependencyProperty.Register("InternalNavigationTagsList", typeof(ObservableCollection<TagsModelRpc>), typeof(InternalNavigationView), new FrameworkPropertyMetadata(default(ObservableCollection<TagsModelRpc>), new PropertyChangedCallback(OnInternalNavigationTagsListChanged)));
        public ObservableCollection<TagsModelRpc> InternalNavigationTagsList
        {
            get { return (ObservableCollection<TagsModelRpc>)GetValue(InternalNavigationTagsListProperty); }
            set { SetValue(InternalNavigationTagsListProperty, value); }

        }
        /// <summary>
        /// Only the tags present when the collection is assigned get the handler; tags added to it
        /// later are not hooked, and the tags of a replaced collection keep the handler they had.
        /// </summary>
        private static void OnInternalNavigationTagsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InternalNavigationView control && control.InternalNavigationTagsList != null)
            {
                foreach (var tag in control.InternalNavigationTagsList)
                {
                    tag.PropertyChanged += control.TagList_PropertyChanged;

                }
            }
        }

        /// <summary>
        /// Tells the view whether the list has entries. It is recomputed when ItemsSource changes,
        /// on collection changes, on Loaded and in the follow-up actions of the bulk operations;
        /// the constructor starts it at false.
        /// </summary>
        public static readonly DependencyProperty DeleteAllButtonProperty = DependencyProperty.Register("DeleteAllButton", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(false));
        public bool DeleteAllButton
        {
            get { return (bool)GetValue(DeleteAllButtonProperty); }
            set { SetValue(DeleteAllButtonProperty, value); }
        }

        /// <summary>
        /// Holds either the unfiltered collection or a filtered copy from FilteringAll, which can
        /// be a List or a new ObservableCollection; Unloaded puts AllItems back.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(InternalNavigationView), new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged))) ;
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Runs whenever ItemsSource is replaced, including by the filters and by Unloaded. It
        /// moves the collection and item handlers from the old value to the new one and recomputes
        /// DeleteAllButton.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var current = d as InternalNavigationView;
            var currentItems = current.ItemsSource as IEnumerable<InternalNavigationVRItem>;
            // A value that is not an IEnumerable of InternalNavigationVRItem, including null,
            // counts as having entries. Example: an empty ObservableCollection of
            // InternalNavigationVRItem gives false, a List of 3 such items gives true, null gives
            // true.
            current.DeleteAllButton = currentItems == null || currentItems.Count() != 0;

            // Title and UpdatedDate are the keys ApplySorting sorts by; the view does not re-sort
            // when an item's property changes, so a change to either key refreshes the default
            // view to put the item back in order.
            void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e2)
            {
                if (e2.PropertyName == nameof(InternalNavigationRecordItem.Title)
                        || e2.PropertyName == nameof(InternalNavigationRecordItem.UpdatedDate))
                {
                    CollectionViewSource.GetDefaultView(current.InternalNavigationListView.ItemsSource)?.Refresh();
                }
            }

            // Captures current, so each call of the outer callback creates a new delegate; that is
            // why the delegates are kept in instance fields for the later unsubscribe.
            void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e1)
            {
                // Follows the count: the trash page empties and refills its list after Loaded.
                current.DeleteAllButton = (sender as ObservableCollection<InternalNavigationVRItem>).Count != 0;
                // Only the first entry of NewItems is hooked. A Replace carries both NewItems and
                // OldItems and takes this branch only, and a Reset carries neither, so it just
                // updates the count.
                if (e1.NewItems != null)
                {
                    var newItem = (e1.NewItems[0] as InternalNavigationVRItem);
                    if (newItem != null)
                    {
                        newItem.PropertyChanged += OnItemPropertyChanged;
                        // The most recently added item becomes the shared StaticSelectedItem,
                        // without touching SelectedItem.
                        StaticSelectedItem = newItem;
                    }
                }
                else if (e1.OldItems != null)
                {
                    // Only the first removed item is unhooked, mirroring the single-item handling
                    // of additions.
                    var oldItem = (e1.OldItems[0] as InternalNavigationVRItem);
                    if (oldItem != null)
                    {
                        oldItem.PropertyChanged -= OnItemPropertyChanged;
                    }
                }
            }

            if (current != null)
            { //Vault List changed
                // The old collection is unhooked with the delegates stored on the previous call;
                // unsubscribing with the new local functions would remove nothing, since they are
                // different delegate instances.
                if (e.OldValue != null)
                {
                    var observable = e.OldValue as ObservableCollection<InternalNavigationVRItem>;
                    if (observable != null)
                    {
                        observable.CollectionChanged -= current.collectionChangedHandler;
                        foreach (var item in observable)
                        {
                            item.PropertyChanged -= current.itemPropertyChangedHandler;
                        }
                    }
                }
                // Stored so the next ItemsSource change can detach exactly these delegates.
                current.collectionChangedHandler = OnCollectionChanged;
                current.itemPropertyChangedHandler = OnItemPropertyChanged;
                // Only an ObservableCollection of InternalNavigationVRItem gets handlers; a plain
                // List, as the type filter in FilteringAll produces, gets none, so its items'
                // title or date changes do not refresh the view.
                var newObservable = current.ItemsSource as ObservableCollection<InternalNavigationVRItem>;
                if (newObservable != null)
                {
                    newObservable.CollectionChanged += current.collectionChangedHandler;
                    foreach (var item in newObservable)
                    {
                        item.PropertyChanged += current.itemPropertyChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// The default comes from the property metadata; Loaded replaces it with a new empty
        /// collection, MoveButton_Click fills it with target vaults and Unloaded sets it to null.
        /// </summary>
        public static readonly DependencyProperty MoveToItemsSourceProperty = DependencyProperty.Register("MoveToItemsSource", typeof(ObservableCollection<Vault>), typeof(InternalNavigationView), new PropertyMetadata(new ObservableCollection<Vault>()));


        public ObservableCollection<Vault> MoveToItemsSource
        {
            get { return (ObservableCollection<Vault>)GetValue(MoveToItemsSourceProperty); }
            set { SetValue(MoveToItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty MoveToSelectedItemProperty = DependencyProperty.Register("MoveToSelectedItem", typeof(object), typeof(InternalNavigationView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object MoveToSelectedItem
        {
            get { return GetValue(MoveToSelectedItemProperty); }
            set { SetValue(MoveToSelectedItemProperty, value); }
        }

        public static readonly DependencyProperty FrameContentProperty = DependencyProperty.Register("FrameContent", typeof(object), typeof(InternalNavigationView), new PropertyMetadata(null));
        public object FrameContent
        {
            get { return GetValue(FrameContentProperty); }
            set { SetValue(FrameContentProperty, value); }
        }

        public static readonly DependencyProperty AddNewItemCommandProperty = DependencyProperty.Register("AddNewItemCommand", typeof(ICommand), typeof(InternalNavigationView), new PropertyMetadata(null));
        private InternalNavigationRecordItem recordItem;

        public ICommand AddNewItemCommand
        {
            get { return (ICommand)GetValue(AddNewItemCommandProperty); }
            set { SetValue(AddNewItemCommandProperty, value); }
        }

        public static readonly DependencyProperty IsAddVisibleProperty = DependencyProperty.Register("IsAddVisible", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsAddVisible
        {
            get { return (bool)GetValue(IsAddVisibleProperty); }
            set { SetValue(IsAddVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsSearchBarEnabledProperty = DependencyProperty.Register("IsSearchBarEnabled", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsSearchBarEnabled
        {
            get { return (bool)GetValue(IsSearchBarEnabledProperty); }
            set { SetValue(IsSearchBarEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsNewMenuEnabledProperty = DependencyProperty.Register("IsNewMenuEnabled", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsNewMenuEnabled
        {
            get { return (bool)GetValue(IsNewMenuEnabledProperty); }
            set { SetValue(IsNewMenuEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsTrashPageProperty = DependencyProperty.Register("IsTrashPage", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsTrashPage
        {
            get { return (bool)GetValue(IsTrashPageProperty); }
            set { SetValue(IsTrashPageProperty, value); }
        }


        public static readonly DependencyProperty IsMenuEditingEnabledProperty = DependencyProperty.Register("IsMenuEditingEnabled", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsMenuEditingEnabled
        {
            get { return (bool)GetValue(IsMenuEditingEnabledProperty); }
            set { SetValue(IsMenuEditingEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsVaultNameVisibleProperty = DependencyProperty.Register("IsVaultNameVisible", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(false));
        public bool IsVaultNameVisible
        {
            get { return (bool)GetValue(IsVaultNameVisibleProperty); }
            set { SetValue(IsVaultNameVisibleProperty, value); }
        }

        /// <summary>
        /// Read by ApplyGrouping: any value other than None adds a CharGroup grouping.
        /// </summary>
        public static readonly DependencyProperty GroupTypeProperty = DependencyProperty.Register("GroupType", typeof(GroupType), typeof(InternalNavigationView), new FrameworkPropertyMetadata(Controls.GroupType.OnlyRecords));
        public GroupType GroupType
        {
            get { return (GroupType)GetValue(GroupTypeProperty); }
            set { SetValue(GroupTypeProperty, value); }
        }

        /// <summary>
        /// Read by ApplySorting: ContentTypeAndTitle sorts by Title ascending, UpdatedDate sorts
        /// newest first, and any other value leaves the view unsorted.
        /// </summary>
        public static readonly DependencyProperty SortTypeProperty = DependencyProperty.Register("SortType", typeof(SortType), typeof(InternalNavigationView), new PropertyMetadata(Controls.SortType.ContentTypeAndTitle));
        public SortType SortType
        {
            get { return (SortType)GetValue(SortTypeProperty); }
            set { SetValue(SortTypeProperty, value); }
        }

        public static readonly DependencyProperty UnderSearchLabelProperty = DependencyProperty.Register("UnderSearchLabel", typeof(string), typeof(InternalNavigationView), new PropertyMetadata(null));
        public string UnderSearchLabel
        {
            get { return (string)GetValue(UnderSearchLabelProperty); }
            set { SetValue(UnderSearchLabelProperty, value); }
        }


        /// <summary>
        /// Changes animate the onboarding bar open or closed, but the animations only run once the
        /// control has loaded; before that, Loaded and OnBoardingBar_Loaded set the bar's height
        /// and opacity directly.
        /// </summary>
        public static readonly DependencyProperty IsOnBoardingBarVisibleProperty = DependencyProperty.Register("IsOnBoardingBarVisible", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(false, OnIsOnBoardingBarVisible));
        public bool IsOnBoardingBarVisible
        {
            get { return (bool)GetValue(IsOnBoardingBarVisibleProperty); }
            set { SetValue(IsOnBoardingBarVisibleProperty, value); }
        }
        /// <summary>
        /// Chooses the animation from the new value: true opens the bar to OpenOnBoardingHeight,
        /// false collapses it to zero.
        /// </summary>
        private static void OnIsOnBoardingBarVisible(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InternalNavigationView internalNavigation)
            {
                if (internalNavigation.IsOnBoardingBarVisible)
                {
                    internalNavigation.OpenAnimation();
                }
                else
                {
                    internalNavigation.CloseAnimation();
                }
            }
        }

        public static readonly DependencyProperty IsCreatingExampleRecordProperty = DependencyProperty.Register("IsCreatingExampleRecord", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(false));
        public bool IsCreatingExampleRecord
        {
            get { return (bool)GetValue(IsCreatingExampleRecordProperty); }
            set { SetValue(IsCreatingExampleRecordProperty, value); }
        }

        public static readonly DependencyProperty IsTrashViewModelProperty = DependencyProperty.Register("IsTrashViewModel", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsTrashViewModel
        {
            get { return (bool)GetValue(IsTrashViewModelProperty); }
            set { SetValue(IsTrashViewModelProperty, value); }
        }

        /// <summary>
        /// Set to true when a right-click selection or Select All covers every entry, and reset to
        /// false on each Loaded.
        /// </summary>
        public static readonly DependencyProperty IsAllItemsSelectedProperty = DependencyProperty.Register("IsAllItemsSelected", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool IsAllItemsSelected
        {
            get { return (bool)GetValue(IsAllItemsSelectedProperty); }
            set { SetValue(IsAllItemsSelectedProperty, value); }
        }

        /// <summary>
        /// True for any subscription type other than FreeUser; recomputed on Loaded and on the
        /// AccountStatusChanged message.
        /// </summary>
        public static readonly DependencyProperty HasUserSubscriptionProperty = DependencyProperty.Register("HasUserSubscription", typeof(bool), typeof(InternalNavigationView), new PropertyMetadata(true));
        public bool HasUserSubscription
        {
            get { return (bool)GetValue(HasUserSubscriptionProperty); }
            set { SetValue(HasUserSubscriptionProperty, value); }
        }

        #region events
        /// <summary>
        /// Raised after SelectedItem has been set by a click or by ChangeRecord.
        /// </summary>
        public event Action<InternalNavigationItem> SelectionChanged;
        /// <summary>
        /// Awaited before a selection change; a handler returning false cancels it, and no handler
        /// means the change is allowed.
        /// </summary>
        public event Func<InternalNavigationItem, Task<bool>> BeforeSelectionChanged;
        #endregion

        #region props
        bool isTagsChosen { get; set; }
        public double InternalNavigationViewSize { get; set; }
        /// <summary>
        /// Offset saved by Unloaded and restored by the next Loaded, so returning to the view keeps
        /// its scroll position.
        /// </summary>
        private double scrollPositionOnUnloaded = 0;
        static IMessenger messenger;
        private static Helpers.DashBoard.DashBoardService dashBoard;
        private static OnBoardingVisualMask visualMask;
        private static OSActionInterceptor oSActionInterceptor;
        /// <summary>
        /// Static, but assigned by each constructor, so every instance uses whatever the most
        /// recent constructor resolved.
        /// </summary>
        private static IRequestUIService requestUIService;
        private readonly IBlurRequestUIService blurRequestUIService;
        private SyncService syncService;
        /// <summary>
        /// Pairs Loaded with Unloaded: the setup in Loaded runs only while this is false and the
        /// teardown in Unloaded only while it is true; the onboarding animations also need it true.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// The localized any-tags text acts as the no-tag-filter value; FilteringAll compares the
        /// chosen tag against this text, not against a flag.
        /// </summary>
        private string chosenFilterTag = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS");
        /// <summary>
        /// Shared by all instances; set to the clicked item on a plain left-click selection and to
        /// the newest added item when the bound collection grows.
        /// </summary>
        public static object StaticSelectedItem = null;
        private ObservableCollection<RecordInnerType> RecordInnerTypes;
        /// <summary>
        /// The record type filter currently applied; FilteringAll combines it with chosenFilterTag.
        /// </summary>
        private RecordInnerType chosenFilterType;
        /// <summary>
        /// The delegates currently attached to the bound collection and its items, kept so
        /// OnItemsSourceChanged can detach them when ItemsSource is replaced.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionChangedHandler;
        private PropertyChangedEventHandler itemPropertyChangedHandler;
        #endregion
        /// <summary>
        /// InitializeStoryboards must run here, before any onboarding animation can start. The
        /// services resolved here must already be registered in SimpleIoc.
        /// </summary>
        public InternalNavigationView()
        {
            InitializeComponent();
            InitializeStoryboards();
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            blurRequestUIService = SimpleIoc.Default.GetInstance<IBlurRequestUIService>();
            InternalNavigationViewSize = 300;
            // Local values set in the constructor; any value or binding the using markup applies
            // after construction replaces them, so IsTrashPage is false here even though its
            // registered default is true.
            IsTrashPageEmpty = true;
            DeleteAllButton = false;
            IsTrashPage = false;
        }

        /// <summary>
        /// Runs once, before the first instance is built, so the interceptor, messenger and
        /// dashboard must be registered by then; all instances share what it resolves.
        /// </summary>
        static InternalNavigationView()
        {
            oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            dashBoard = DashBoardService.GetDashBoard();
        }

        #region Methods
        private void ChangeControlWidth()
        {
            var maxWitdh = InternalNavigationViewSize;
        }

        /// <summary>
        /// Refresh filters button states
        /// </summary>
        private async void RefreshFiltersState()
        {
            try
            {
                // Reads the vault selected in the outer navigation; when the selection is not a
                // vault item, vault is null and the access checks below change nothing.
                var internalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                var vault = internalNavigation.SelectedItem as ExternalNavigationVaultItem;



                // The access checks run in order and only ADMIN shows buttons again. Example: an
                // EDITOR vault hides FastAddUserButton but leaves AddNewItemBtn as it was; a
                // VIEWER vault hides both.
                if (vault?.Vault.AccessType == AccessType.EDITOR)
                {
                    FastAddUserButton.Visibility = Visibility.Hidden;
                }
                if (vault?.Vault.AccessType == AccessType.VIEWER)
                {
                    FastAddUserButton.Visibility = Visibility.Hidden;
                    AddNewItemBtn.Visibility = Visibility.Hidden;
                }

                if (vault?.Vault.AccessType == AccessType.ADMIN)
                {
                    FastAddUserButton.Visibility = Visibility.Visible;
                    AddNewItemBtn.Visibility = Visibility.Visible;
                }

                // Comes after the ADMIN check, so a default vault with admin access still ends up
                // with FastAddUserButton and VaultEditButton hidden.
                if (vault?.Vault.IsDefault == true)
                {
                    FastAddUserButton.Visibility = Visibility.Hidden;
                    VaultEditButton.Visibility = Visibility.Hidden;
                }
                if (vault?.Vault.IsAllVault == true)
                {
                    FiltersBtn.IsEnabled = true;
                    FilterTagsBtn.IsEnabled = true;
                }

                // The tag overview hides the tag filter, fast-add and edit buttons whatever the
                // vault's access.
                if (DataContext is AllTagsViewModel)
                {
                    FilterTagsBtn.Visibility = Visibility.Hidden;
                    FastAddUserButton.Visibility = Visibility.Hidden;
                    VaultEditButton.Visibility = Visibility.Hidden;

                }

                // Looks for any tag that lists the selected vault's UUID; the break only leaves
                // the inner loop. When no vault item is selected and some tag lists a vault UUID,
                // reading vault.Vault throws, the catch below swallows it and FilterTagsBtn keeps
                // its earlier state.
                var hasTag = false;
                foreach (var tag in internalNavigation.TagsItem.Tags)
                {
                    foreach (var vaultUUID in tag.VaultUUIds)
                    {
                        if (vaultUUID == vault.Vault.VaultUUID)
                        {
                            hasTag = true;
                            break;
                        }
                    }
                }
                // Decided after the all-vault branch, so this wins: an all-vault selection whose
                // UUID no tag lists ends with the tag filter button disabled.
                FilterTagsBtn.IsEnabled = hasTag;

            }
            catch (Exception e)
            {


            }

        }

        /// <summary>
        /// Refreshing the default view reruns CollectionViewSource_Filter for every item with the
        /// new text; the handler is attached in Loaded and detached in Unloaded.
        /// </summary>
        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(InternalNavigationListView?.ItemsSource)?.Refresh();
        }

        /// <summary>
        /// Runs once per item each time the view refreshes. Records match when any searchable
        /// component contains the search text, case-insensitively; vault entries match on their
        /// title.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                // An empty search box accepts every item, whatever its type.
                if (string.IsNullOrEmpty(FilterTextBox.Text))
                    e.Accepted = true;
                else if (e.Item is InternalNavigationRecordItem)
                {
                    foreach (var component in (e.Item as InternalNavigationRecordItem).RecordType.RecordComponents)
                    {
                        // Only string values that are not empty are searched, and components
                        // marked hidden are skipped entirely.
                        if (!String.IsNullOrEmpty(component.Value as string) && component.Security != "hidden")
                        {
                            if (component.ComponentType == ComponentType.Dropdown)
                            {
                                // For a dropdown, the option whose Value equals the stored value
                                // is looked up; its localized label is searched when it has a
                                // localization key, otherwise the option value, and without a
                                // matching option the raw stored value.
                                var item = component.RecordOptions.FirstOrDefault(i => i.Value == component.Value.ToString());
                                if (item?.LocalizationKey != null)
                                {
                                    e.Accepted = Helpers.StringExtensions.GetLocalizedString(item.LocalizationKey).Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase);
                                    if (e.Accepted)
                                        return;
                                    else
                                        continue;
                                }
                                else if (item?.Value != null)
                                {
                                    e.Accepted = item.Value.ToString().Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase);
                                    if (e.Accepted)
                                        return;
                                    else
                                        continue;
                                }
                                else
                                {
                                    e.Accepted = component.Value.ToString().Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase);
                                    if (e.Accepted)
                                        return;
                                    else
                                        continue;
                                }
                            }
                            else if (component.ComponentType == ComponentType.Datepicker)
                            {
                                // A date is stored as a Unix timestamp string; a value that does
                                // not parse is skipped. Example: a parsed date shown in the
                                // current culture's short date format matches when that text
                                // contains the search text.
                                long unixDate;
                                if (!long.TryParse((string)component.Value, out unixDate))
                                {
                                    continue;
                                }
                                var date = UITypesSerializer.UnixTimeStampToUniversalDateTime(unixDate);
                                e.Accepted = date.ToString("d", CultureInfo.CurrentCulture).Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase);
                                if (e.Accepted)
                                    return;
                                else
                                    continue;
                            }
                            // Plain components match on their raw value; dropdown and date
                            // components never reach this line because both branches above end in
                            // return or continue.
                            if (component.Value.ToString().Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase))
                            {
                                e.Accepted = true;
                                return;
                            }
                        }
                    }
                    // Reached only when no component matched.
                    e.Accepted = false;
                }
                else if (e.Item is InternalNavigationVaultItem)
                {
                    // Vault entries match on the title alone.
                    if ((e.Item as InternalNavigationVaultItem).Title.Contains(FilterTextBox.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Accepted = true;
                    }
                    else
                        e.Accepted = false;
                }
            }
            catch (Exception ex)
            {
                // On an exception the item keeps whatever Accepted value was set before it.
                return;
            }
        }

        /// <summary>
        /// Any property change on a tag lands here; a tag whose name became blank is taken out of
        /// the tag list, and the tag filter popup closes either way.
        /// </summary>
        private void TagList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as TagsModelRpc;
            if (item != null && string.IsNullOrWhiteSpace(item.Tag))
            {
                InternalNavigationTagsList?.Remove(item);
            }
            FilterTagsPopup.IsOpen = false;
        }

        private void AddNewItemBtn_Click(object sender, RoutedEventArgs e)
        {
            AddNewItemListPopup.IsOpen = true;

            // Second tour step. The highlight moves to the frame where the new record opens, so its
            // fields and Save/Cancel take clicks, and the tip text changes.
            // Clearing Canvas.Bottom lets UpdateTipPosition place the tip by Top instead.
            if (IsCreatingExampleRecord)
            {
                // Step 1 makes the window handlers nudge the popup and makes UpdateTipPosition
                // place the tip beside the popup.
                tipStep = 1;
                // The highlight rectangle is in main-window coordinates, taken from the frame's
                // top-left corner and rendered size.
                visualMask.XorMask.Rect = new Rect(Frame.TranslatePoint(new Point(0, 0), Application.Current.MainWindow), Frame.RenderSize);
                visualMask.TipTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ONBOARDING_RECORD_CREATION_TIP_2");
                visualMask.TipContainer.ClearValue(Canvas.BottomProperty);
                UpdateTipPosition();
            }
        }

        /// <summary>
        /// Picking an entry closes the add popup; during the tour it also detaches the window
        /// handlers that InitExampleRecordCreation attached.
        /// </summary>
        private void AddNewItemListItem_Click(object sender, RoutedEventArgs e)
        {
            AddNewItemListPopup.IsOpen = false;

            if (IsCreatingExampleRecord)
            {
                // Removed from the same instance that attached them, since the handlers are
                // instance methods.
                Application.Current.MainWindow.SizeChanged -= OnWindowSizeChanged;
                Application.Current.MainWindow.LocationChanged -= OnWindowLocationChanged;
            }
        }

        /// <summary>
        /// Runs on every load. Subscription status, the select-all flag, the type filter label and
        /// IsTrashViewModel are refreshed each time, while the setup between the two is done once
        /// per load and unload pair and is skipped while the interceptor reports Locked.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                // Reflects the current plan on each load, since the account may have changed while
                // the view was away.
                HasUserSubscription = accountService.CurrentUserSubscriptionType != SubscriptionType.FreeUser;
                IsAllItemsSelected = false;
                if (!isLoaded && !oSActionInterceptor.Locked)
                {
                    if (ItemsSource != null)
                    {
                        try
                        {
                            // Needs a bound ItemsSource, because both methods work on the
                            // collection view built over it; failures are ignored.
                            ApplyGrouping();
                            ApplySorting();
                        }
                        catch { }
                    }

                    // These subscriptions are undone by messenger.Unregister in Unloaded.
                    messenger.Subscribe<AppMessages, string>(AppMessages.ChangeRecord, this, ChangeRecord, true);
                    messenger.Subscribe<AppMessages>(AppMessages.SSEFastInviteUpdate, this, RefreshFiltersState, true);
                    messenger.Subscribe<AppMessages>(AppMessages.AccountStatusChanged, this, AccountStatusChanged, true);
                    // Set here and cleared in Unloaded, so the add and filter lists only hold
                    // record types while the view is loaded.
                    AddItemListView.ItemsSource = RecordTypeHelper.AllInnerTypes;
                    AddItemListView2.ItemsSource = RecordTypeHelper.AllFilterInnerTypes;

                    var syncService = SimpleIoc.Default.GetInstance<SyncService>();
                    var vault = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().VaultsItem.SelectedVault;
                    try
                    {
                        // The tag filter list depends on the view model: the vault overview and
                        // the tag overview show every vault's tags, the trash shows the selected
                        // vault's tags, and any other view keeps its current list.
                        if (DataContext is AllVaultsViewModel)
                        {
                            FilterTagsView.ItemsSource = SimpleIoc.Default.GetInstance<SyncService>().AllVaultTagsList;
                        }
                        else if (DataContext is AllTagsViewModel)
                        {
                            FilterTagsView.ItemsSource = SimpleIoc.Default.GetInstance<SyncService>().AllVaultTagsList;
                        }
                        else if ((DataContext is TrashViewModel) && vault != null)
                        {
                            FilterTagsView.ItemsSource = vault.Vault.RpcVault.CurrentVaultTagsList;
                        }
                    }
                    catch (Exception ex) { }

                    // Captures the unfiltered collection that every filter starts from and that
                    // Unloaded restores; it must be taken before any filter replaces ItemsSource.
                    AllItems = ItemsSource;
                    // Restores the offset saved by Unloaded.
                    ScrollViewer scrollViewer = GetScrollViewer();
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollPositionOnUnloaded);
                    }

                    FilterTextBox.TextChanged += FilterTextBox_TextChanged;

                    //Onboarding stuff
                    if (IsOnBoardingBarVisible)
                    {
                        // Set directly instead of animated, so a view that loads with the bar
                        // already visible shows it at full size.
                        OnBoardingBar.Height = OpenOnBoardingHeight;
                        OnBoardingBar.Opacity = 1;
                    }
                    else
                    {
                        OnBoardingBar.Height = 0;
                        OnBoardingBar.Opacity = 0;
                    }
                    // Sets the top margin to 16 after ApplyGrouping has run, so on load this
                    // margin replaces the 0 that ApplyGrouping sets for grouped lists.
                    InternalNavigationListView.Margin = new Thickness(-5, 16, 0, 0);

                    // From here on OpenAnimation and CloseAnimation run, and Unloaded will tear
                    // this setup down.
                    isLoaded = true;
                    // Filters start over on each load, matching the unfiltered ItemsSource
                    // restored by Unloaded.
                    chosenFilterType = RecordInnerType.ALL_TYPES;
                    chosenFilterTag = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS");
                    try
                    {
                        // Default and all-vault selections turn off menu editing and hide the
                        // editing buttons; the header shows the localized all-items title, or, in
                        // the tag overview, the selected item's title. A selection of another type
                        // makes the cast below throw and stops the debugger.
                        var internalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                        var selectedVault = (internalNavigation.SelectedItem as ExternalNavigationVaultsListItem);
                        if (selectedVault?.SelectedVault?.Vault.IsDefault == true)
                        {
                            IsMenuEditingEnabled = false;
                            EditingButtonsStackPanel.Visibility = Visibility.Hidden;
                        }
                        if (selectedVault?.SelectedVault?.Vault.IsAllVault == true && !(DataContext is AllTagsViewModel))
                        {
                            IsMenuEditingEnabled = false;
                            VaultNameTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ALL_ITEMS");
                            EditingButtonsStackPanel.Visibility = Visibility.Hidden;
                        }
                        else if (DataContext is AllTagsViewModel)
                        {
                            VaultNameTextBlock.Text = (internalNavigation.SelectedItem as ExternalNavigationVaultItem).Title;
                        }
                        else if (DataContext is AllVaultsViewModel)
                        {
                            IsMenuEditingEnabled = false;
                            VaultNameTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ALL_ITEMS");
                        }

                        RefreshFiltersState();
                    }
                    catch (Exception ex)
                    {
                        Debugger.Break();
                    }

                    try
                    {
                        // Runs the same vault checks and RefreshFiltersState a second time; in
                        // this pass the vault overview branch only turns off menu editing and
                        // leaves the header text as set above.
                        var internalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                        var selectedVault = (internalNavigation.SelectedItem as ExternalNavigationVaultsListItem);
                        if (selectedVault?.SelectedVault?.Vault.IsDefault == true)
                        {
                            IsMenuEditingEnabled = false;
                            EditingButtonsStackPanel.Visibility = Visibility.Hidden;
                        }
                        if (selectedVault?.SelectedVault?.Vault.IsAllVault == true && !(DataContext is AllTagsViewModel))
                        {
                            IsMenuEditingEnabled = false;
                            VaultNameTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ALL_ITEMS");
                            EditingButtonsStackPanel.Visibility = Visibility.Hidden;
                        }
                        else if (DataContext is AllTagsViewModel)
                        {
                            VaultNameTextBlock.Text = (internalNavigation.SelectedItem as ExternalNavigationVaultItem).Title;
                        }
                        else if (DataContext is AllVaultsViewModel)
                        {
                            IsMenuEditingEnabled = false;
                        }

                        RefreshFiltersState();
                    }
                    catch (Exception ex)
                    {
                        Debugger.Break();
                    }


                    // Fresh collections for each load; Unloaded sets both to null again.
                    MultiselectedList = new ObservableCollection<InternalNavigationItem>();
                    MoveToItemsSource = new ObservableCollection<Vault>();
                    // The cast to IEnumerable of object works for any collection of reference
                    // types.
                    if (ItemsSource != null)
                        DeleteAllButton = (ItemsSource as IEnumerable<object>).Count() != 0;
                }
                // Runs on every load, so the type filter label always shows the localized
                // all-types text after a reload.
                FiltersTextBlock.Text = Helpers.StringExtensions.GetLocalizedString(FilterInnerType.ALL_TYPES.ToString());
            }
            catch (Exception ex)
            {
            }
            try
            {
                // Set on every load from the current view model, independent of the one-time setup
                // above.
                if (DataContext is TrashViewModel)
                {
                    IsTrashViewModel = true;
                }
                else
                {
                    IsTrashViewModel = false;
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Only runs after a Loaded that did its setup, so a load skipped by the Locked check is
        /// not torn down.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                messenger.Unregister(this);
                ScrollViewer scrollViewer = GetScrollViewer();

                if (scrollViewer != null)
                {
                    // Saved for the next Loaded to scroll back to.
                    scrollPositionOnUnloaded = scrollViewer.VerticalOffset;
                }

                // Detached before the text is cleared, so clearing it does not refresh the view
                // through this handler.
                FilterTextBox.TextChanged -= FilterTextBox_TextChanged;
                FilterTextBox.Text = null;

                AddItemListView.ItemsSource = null;
                AddItemListView2.ItemsSource = null;

                MoveToItemsSource = null;
                // Putting back the unfiltered collection runs OnItemsSourceChanged, which rehooks
                // its handlers, and the next Loaded captures it again as AllItems.
                ItemsSource = AllItems;
                isLoaded = false;
                MultiselectedList = null;
            }
        }

        /// <summary>
        /// Rebuilds the grouping from scratch on the named collection view. A dark web monitor
        /// problem view groups by ProblemGroup, any other problem view by CharGroup, and a
        /// GroupType other than None adds CharGroup as well; grouped lists lose their top margin.
        /// </summary>
        public void ApplyGrouping()
        {
            try
            {
                var collectionViewSource = (CollectionViewSource)this.Resources["InternalNavigationListsData"];
                ((ListCollectionView)collectionViewSource.View).GroupDescriptions.Clear();
                if (dashBoard.SelectedProblems == ProblemType.DarkWebMonitor)
                {
                    InternalNavigationListView.Margin = new Thickness(-5, 0, 0, 0);
                    ((ListCollectionView)collectionViewSource.View).GroupDescriptions.Add(new PropertyGroupDescription("ProblemGroup"));
                }
                else if (dashBoard.SelectedProblems != ProblemType.None)
                {
                    InternalNavigationListView.Margin = new Thickness(-5, 0, 0, 0);
                    ((ListCollectionView)collectionViewSource.View).GroupDescriptions.Add(new PropertyGroupDescription("CharGroup"));
                }

                // Checked independently of the problem checks above, so a problem view with a
                // GroupType other than None ends up with two group descriptions.
                if (this.GroupType != Controls.GroupType.None)
                {
                    InternalNavigationListView.Margin = new Thickness(-5, 0, 0, 0);
                    ((ListCollectionView)collectionViewSource.View).GroupDescriptions.Add(new PropertyGroupDescription("CharGroup"));
                }

            }
            catch (NullReferenceException e)
            {
                //collectionViewSource.Source is null ignore 
            }
        }

        /// <summary>
        /// Handler for the AccountStatusChanged message; it recomputes the subscription flag the
        /// same way Loaded does.
        /// </summary>
        private void AccountStatusChanged()
        {
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
            HasUserSubscription = accountService.CurrentUserSubscriptionType != SubscriptionType.FreeUser;
        }

        /// <summary>
        /// Clears the sort and adds at most one sort description, chosen by SortType; a view that
        /// cannot be found or cast leaves sorting as it was.
        /// </summary>
        public void ApplySorting()
        {
            try
            {
                var collectionViewSource = (CollectionViewSource)this.Resources["InternalNavigationListsData"];
                ((ListCollectionView)collectionViewSource.View).SortDescriptions.Clear();

                if (this.SortType == SortType.ContentTypeAndTitle)
                {
                    ((ListCollectionView)collectionViewSource.View).SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
                }

                else if (this.SortType == Controls.SortType.UpdatedDate)
                {
                    ((ListCollectionView)collectionViewSource.View).SortDescriptions.Add(new SortDescription("UpdatedDate", ListSortDirection.Descending));
                }
            }
            catch { }


        }
        /// <summary>
        /// Relies on the list's template having a Decorator as its root with the ScrollViewer as
        /// its child; any other template root gives null.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            if (VisualTreeHelper.GetChild(InternalNavigationListView, 0) is Decorator border)
                return border.Child as ScrollViewer;
            else
                return null;
        }

        #endregion
        #region Context menu & keybinds

        /// <summary>
        /// Created by Loaded and set to null by Unloaded; the mouse handler and all bulk actions
        /// read it, and each selected entry gets the selected brush as its background.
        /// </summary>
        public ObservableCollection<InternalNavigationItem> MultiselectedList { get; set; }
        /// <summary>
        /// Shift plus a click toggles the item in the multiselection. A right click selects the
        /// item if needed and opens the context menu. A plain left click selects a new item after
        /// the BeforeSelectionChanged check and then clears any multiselection. Every failure is
        /// swallowed.
        /// </summary>
        private async void InternalNavigationListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var isMultiselection = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                // A press with neither the left nor the middle button down also counts as a right
                // click.
                var isRightButtonClick = e.RightButton == MouseButtonState.Pressed || (e.LeftButton != MouseButtonState.Pressed
                                       && e.MiddleButton != MouseButtonState.Pressed);
                // The clicked entry is found through the DataContext of the element under the
                // pointer; a click outside any entry returns without doing anything.
                var newSelectedItem = (e.OriginalSource as FrameworkElement)?.DataContext as InternalNavigationItem;
                string newItemRecordUUID = (newSelectedItem as InternalNavigationRecordItem)?.RecordType?.RecordUUID;

                if (newSelectedItem != null)
                {
                    if (isMultiselection && !isRightButtonClick)
                    {
                        // The first Shift-click seeds the multiselection with the current single
                        // selection, so both items end up selected.
                        if (MultiselectedList.Count == 0 && SelectedItem != null)
                        {
                            (SelectedItem as InternalNavigationItem).Background = (SolidColorBrush)Application.Current?.Resources["InternalNavigationListSelectedBrush"];
                            MultiselectedList.Add(SelectedItem as InternalNavigationItem);
                        }
                        // Items are matched by RecordUUID. Vault items have no UUID, so they
                        // are matched by reference.
                        if (!MultiselectedList.Contains(MultiselectedList?.FirstOrDefault(i => i == newSelectedItem || (newItemRecordUUID != null && (i as InternalNavigationRecordItem)?.RecordType?.RecordUUID == newItemRecordUUID))))
                        {
                            newSelectedItem.Background = (SolidColorBrush)Application.Current?.Resources["InternalNavigationListSelectedBrush"];
                            MultiselectedList.Add(newSelectedItem);
                            // The press is not marked handled here, unlike the removal below.
                            return;
                        }
                        else
                        {
                            if (newSelectedItem != null)
                            {
                                //Removing from multiselected
                                e.Handled = true;
                                // Clearing the background removes the selected look from the item
                                // that leaves the multiselection.
                                newSelectedItem.Background = Brushes.Transparent;
                                MultiselectedList.Remove(MultiselectedList?.FirstOrDefault(i => i == newSelectedItem || (newItemRecordUUID != null && (i as InternalNavigationRecordItem)?.RecordType?.RecordUUID == newItemRecordUUID)));
                            }
                            return;
                        }
                    }
                    else
                    {
                        // In a vault the user can only view, plain and right clicks do nothing
                        // here.
                        if ((this.DataContext as VaultViewModel)?.Vault?.AccessType == AccessType.VIEWER)
                            return;

                        // Right clicks in the settings view fall through to the plain selection
                        // branch.
                        if (isRightButtonClick && !(this.DataContext is SettingsViewModel))
                        {
                            if (MultiselectedList.Count == 0)
                            {
                                newSelectedItem.Background = (SolidColorBrush)Application.Current?.Resources["InternalNavigationListSelectedBrush"];
                                MultiselectedList.Add(newSelectedItem);
                            }
                            // With at most one selected entry the right click retargets the
                            // selection to the clicked item; with two or more the menu acts on the
                            // whole multiselection, even when the clicked item is not part of it.
                            // Example: A selected, right-click B gives B alone; A and C selected,
                            // right-click B keeps A and C.
                            if (MultiselectedList.Count == 1)
                            {
                                foreach (InternalNavigationItem buf in MultiselectedList)
                                {
                                    buf.Background = Brushes.Transparent;
                                }
                                MultiselectedList.Clear();
                                newSelectedItem.Background = (SolidColorBrush)Application.Current?.Resources["InternalNavigationListSelectedBrush"];
                                MultiselectedList.Add(newSelectedItem);
                            }
                            e.Handled = true;
                            // A source that is not an ICollection gives a null count, so
                            // IsAllItemsSelected becomes false.
                            if (MultiselectedList.Count == (ItemsSource as ICollection)?.Count)
                                IsAllItemsSelected = true;
                            else
                                IsAllItemsSelected = false;
                            ContextMenu.IsOpen = true;
                            return;
                        }
                        else
                        {
                            // Re-clicking the current item changes nothing.
                            if (newSelectedItem == SelectedItem || newSelectedItem == null)
                                return;


                            // Marked handled before the await, so the list cannot select the item
                            // on its own while the check is pending.
                            e.Handled = true;
                            // The check is awaited, so other clicks can arrive before it answers.
                            var selectionAllowed = BeforeSelectionChanged == null || await BeforeSelectionChanged(newSelectedItem);
                            if (selectionAllowed && newSelectedItem != null)
                            {
                                // For a guest-free account on the free plan, the family management
                                // entry, recognised by its localized title, opens the purchase
                                // dialog instead of being selected.
                                if (newSelectedItem.Title == Helpers.StringExtensions.GetLocalizedString("MANAGE_FAMILY"))
                                {
                                    var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                                    if (!Account.IsGuestAccount)
                                    {
                                        var canShow = (accountService.CurrentUserSubscriptionType == SubscriptionType.FreeUser);
                                        if (canShow)
                                        {
                                            var dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                                            await dialogsManager.StartSomeDialog(DialogType.PurchaseBenefitDialog, false);
                                            return;
                                        }
                                    }
                                }
                                this.SelectedItem = newSelectedItem;
                                StaticSelectedItem = this.SelectedItem;
                                SelectionChanged?.Invoke(newSelectedItem);
                            }

                            // The selection is cleared even when the change was refused above.
                            // Together with the block below, any multiselection left after a plain
                            // click is cleared and its backgrounds reset.
                            if (!MultiselectedList.Contains(MultiselectedList?.FirstOrDefault(i => (i as InternalNavigationRecordItem)?.RecordType?.RecordUUID == newItemRecordUUID)) && MultiselectedList.Count > 0)
                            {
                                foreach (InternalNavigationItem buf in MultiselectedList)
                                {
                                    buf.Background = Brushes.Transparent;
                                }
                                MultiselectedList.Clear();
                            }
                            if (MultiselectedList.Count > 0)
                            {
                                foreach (InternalNavigationItem buf in MultiselectedList)
                                {
                                    buf.Background = Brushes.Transparent;
                                }
                                MultiselectedList.Clear();
                                return;
                            }
                        }
                    }


                }
                else return;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Handler for the ChangeRecord message. It finds the entry whose UUID matches by a linear
        /// search and selects it through the same BeforeSelectionChanged check as a click, without
        /// touching StaticSelectedItem. When nothing matches, null goes through that path and
        /// clears the selection unless the check refuses.
        /// </summary>
        public async void ChangeRecord(string newSelectedItemUUID)
        {
            InternalNavigationVRItem itemToChoose = null;
            foreach (InternalNavigationVRItem item in ItemsSource)
            {
                if (item.UUID == newSelectedItemUUID)
                {
                    itemToChoose = item;
                    break;
                }
            }
            var selectionAllowed = BeforeSelectionChanged == null || await BeforeSelectionChanged(itemToChoose);
            if (selectionAllowed)
            {
                this.SelectedItem = itemToChoose;
                SelectionChanged?.Invoke(itemToChoose);
            }
        }

        /// <summary>
        /// Presses inside the add popup that do not land on a record type entry are marked handled
        /// and re-raised as a new PreviewMouseDown on the element under the pointer. The re-raised
        /// event passes through this handler again, and its RecursiveCall flag makes it return so
        /// the re-raising happens once.
        /// </summary>
        private void AddNewItemListPopup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            if (e is CustomMouseButton && (e as CustomMouseButton).RecursiveCall)
                return;

            var element = System.Windows.Input.Mouse.DirectlyOver as FrameworkElement;
            if (element == null || element.DataContext is RecordInnerType)
                return;
            e.Handled = true;
            element.RaiseEvent(new CustomMouseButton(Mouse.PrimaryDevice, 0, e.ChangedButton, true)
            {
                RoutedEvent = Mouse.PreviewMouseDownEvent,
                Source = element,
            });
        }

        /// <summary>
        /// Marks a mouse event raised by AddNewItemListPopup_PreviewMouseDown, so the handler can
        /// tell it from a real press.
        /// </summary>
        public class CustomMouseButton : MouseButtonEventArgs
        {
            public bool RecursiveCall = false;
            public CustomMouseButton(MouseDevice mouse, int timestamp, MouseButton button, bool recursiveFlag) : base(mouse, timestamp, button)
            {
                RecursiveCall = recursiveFlag;
            }
        }
        #endregion

        #region OnBoarding

        /// <summary>
        /// Starts the record creation tour at step 0: it highlights the add button, shows the first
        /// tip above it with a mirrored arrow, keeps the add popup open on outside clicks and
        /// tracks window moves and resizes.
        /// </summary>
        public void InitExampleRecordCreation(OnBoardingVisualMask visualMask)
        {
            // The static field keeps the first mask passed in, and UpdateTipPosition uses that one
            // while the lines below use the argument, so later calls must pass the same mask.
            if (InternalNavigationView.visualMask == null)
            {
                InternalNavigationView.visualMask = visualMask;
            }

            tipStep = 0;

            var btnAbsolutePosition = AddNewItemBtn.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
            UpdateTipPosition();

            visualMask.TipTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ONBOARDING_RECORD_CREATION_TIP_1");
            // The tip is placed 30 to the right of the button's left edge, with its bottom 10
            // above the button's height from the canvas bottom.
            Canvas.SetLeft(visualMask.TipContainer, btnAbsolutePosition.X + 30);
            Canvas.SetBottom(visualMask.TipContainer, AddNewItemBtn.ActualHeight + 10);

            visualMask.TipArrow.RenderTransformOrigin = new Point(0.5, 0.5);
            // Mirrors the arrow horizontally around its own centre.
            visualMask.TipArrow.RenderTransform = new ScaleTransform() { ScaleX = -1 };

            IsCreatingExampleRecord = true;
            AddNewItemListPopup.StaysOpen = true;

            // Subscribe to window state and size changes
            Application.Current.MainWindow.SizeChanged += OnWindowSizeChanged;
            // Removed again in AddNewItemListItem_Click.
            Application.Current.MainWindow.LocationChanged += OnWindowLocationChanged;
        }

        /// <summary>
        /// Clears the tour flags; the window handlers stay attached until an entry is picked in the
        /// add popup.
        /// </summary>
        public void EndExampleRecordCreation()
        {
            IsCreatingExampleRecord = false;
            AddNewItemListPopup.StaysOpen = false;
        }

        /// <summary>
        /// Static, so the tour step is shared by all instances: 0 highlights the add button, 1
        /// follows the open add popup.
        /// </summary>
        private static int tipStep = 0;
        /// <summary>
        /// Counts window events still waiting out their delay; shared by both window handlers and
        /// all instances.
        /// </summary>
        private static int windowStateDebounce = 0;
        /// <summary>
        /// Debounces resizes: each event waits 50 ms and only the one that finds no later event
        /// pending does the work. Example: three events 10 ms apart raise the counter to 3; the
        /// first two wake to 2 and 1 and return, and the third wakes to 0 and runs.
        /// </summary>
        private async void OnWindowSizeChanged(object sender, EventArgs e)
        {
            windowStateDebounce++;
            await Task.Delay(50);
            windowStateDebounce--;
            if (windowStateDebounce != 0)
                return;


            //Hack to update popup position
            //This is necessary because WPF Popup update position relatively to window control size change
            if (tipStep == 1)
            {
                // Changing the offset and setting it back makes the popup recompute its position
                // against the resized window.
                var horizontalOffsetCopy = AddNewItemListPopup.HorizontalOffset;
                AddNewItemListPopup.HorizontalOffset += 1;
                AddNewItemListPopup.HorizontalOffset = horizontalOffsetCopy;
            }

            UpdateTipPosition();
        }

        /// <summary>
        /// Shares the counter with the size handler, so in a mixed burst only whichever event fires
        /// last does its work, and this handler does not call UpdateTipPosition.
        /// </summary>
        private async void OnWindowLocationChanged(object sender, EventArgs e)
        {
            windowStateDebounce++;
            await Task.Delay(50);
            windowStateDebounce--;
            if (windowStateDebounce != 0)
                return;

            //Hack to update popup position
            //This is necessary because WPF Popup update position relatively to window control size change
            if (tipStep == 1)
            {
                var horizontalOffsetCopy = AddNewItemListPopup.HorizontalOffset;
                AddNewItemListPopup.HorizontalOffset += 1;
                AddNewItemListPopup.HorizontalOffset = horizontalOffsetCopy;
            }
        }

        /// <summary>
        /// At step 0 the highlight follows the add button; at step 1 the tip follows the popup
        /// border, while the highlight stays where AddNewItemBtn_Click put it.
        /// </summary>
        private void UpdateTipPosition()
        {
            if (tipStep == 0)
            {
                var btnAbsolutePosition = AddNewItemBtn.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);

                // When the window is maximized the highlight is shifted 6 left and 7 up from the
                // button's position.
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                    visualMask.XorMask.Rect = new Rect(btnAbsolutePosition.X - 6, btnAbsolutePosition.Y - 7, AddNewItemBtn.ActualWidth, AddNewItemBtn.ActualHeight);
                else
                    visualMask.XorMask.Rect = new Rect(btnAbsolutePosition.X, btnAbsolutePosition.Y, AddNewItemBtn.ActualWidth, AddNewItemBtn.ActualHeight);
            }
            else if (tipStep == 1)
            {
                // The tip sits 10 to the right of the popup border with its top aligned to the
                // border's top.
                var popupAbsolutePosition = AddNewItemListPopupBorder.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);

                Canvas.SetLeft(visualMask.TipContainer, popupAbsolutePosition.X + AddNewItemListPopupBorder.ActualWidth + 10);
                Canvas.SetTop(visualMask.TipContainer, popupAbsolutePosition.Y);
            }
        }

        private async void ContinueOnBoardingButton_Click(object sender, RoutedEventArgs e)
        {
            var onBoardingService = SimpleIoc.Default.GetInstance<IOnBoardingService>();
            await onBoardingService.ShowOnBoardingDialog(false);
        }

        /// <summary>
        /// Measured once, by the first onboarding bar to load, and shared by all instances.
        /// </summary>
        public static double OpenOnBoardingHeight { get; private set; }
        /// <summary>
        /// Builds the four onboarding bar animations once per instance; the open height and close
        /// start values are filled in each time an animation starts.
        /// </summary>
        private void InitializeStoryboards()
        {
            // Its To value is set in OpenAnimation, because the open height is only known after
            // the bar has loaded. FillBehavior Stop drops the animated value at the end, which is
            // why Completed sets the local height.
            addOnBoardingHeightAnimation = new DoubleAnimation
            {
                From = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Exponent = 2
                },
                FillBehavior = FillBehavior.Stop
            };

            // HoldEnd keeps the opacity at its final value after the animation ends.
            addOnBoardingOpacityAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase
                {
                    EasingMode = EasingMode.EaseOut,
                    Exponent = 2
                },
                FillBehavior = FillBehavior.HoldEnd
            };

            removeOnBoardingHeightAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase
                {
                    EasingMode = EasingMode.EaseOut
                },
                FillBehavior = FillBehavior.Stop
            };

            removeOnBoardingOpacityAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.2),
                EasingFunction = new ExponentialEase
                {
                    EasingMode = EasingMode.EaseOut
                },
                FillBehavior = FillBehavior.HoldEnd
            };

            //Setting the OnBoardingBar final height and opacity as required
            //Without this, the OnBoardingBar border height will stutter as soon as it is opened before adjusting into place / size (for reasons unknown)
            addOnBoardingHeightAnimation.Completed += (sender, e) =>
            {
                OnBoardingBar.Height = OpenOnBoardingHeight;

            };
            removeOnBoardingHeightAnimation.Completed += (sender, e) =>
            {
                OnBoardingBar.Height = 0;
            };
        }

        private DoubleAnimation addOnBoardingHeightAnimation;
        private DoubleAnimation addOnBoardingOpacityAnimation;
        private DoubleAnimation removeOnBoardingHeightAnimation;
        private DoubleAnimation removeOnBoardingOpacityAnimation;

        /// <summary>
        /// Does nothing before the control has loaded; Loaded then sets the bar's state directly.
        /// </summary>
        private void OpenAnimation()
        {
            if (isLoaded)
            {
                // Set each time, since OpenOnBoardingHeight is measured after the animations are
                // built.
                addOnBoardingHeightAnimation.To = OpenOnBoardingHeight;
                OnBoardingBar.BeginAnimation(FrameworkElement.HeightProperty, addOnBoardingHeightAnimation);
                OnBoardingBar.BeginAnimation(UIElement.OpacityProperty, addOnBoardingOpacityAnimation);
            }
        }

        private void CloseAnimation()
        {
            if (isLoaded)
            {
                // Starts from the measured open height, whatever the bar's current height is.
                removeOnBoardingHeightAnimation.From = OpenOnBoardingHeight;
                OnBoardingBar.BeginAnimation(FrameworkElement.HeightProperty, removeOnBoardingHeightAnimation);
                OnBoardingBar.BeginAnimation(UIElement.OpacityProperty, removeOnBoardingOpacityAnimation);
            }
        }
        private static bool isOpenOnBoardingHeightInitialized = false;
        private void OnBoardingBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isOpenOnBoardingHeightInitialized)
            {
                //Obtaining the OnBoardingBar border height before collapsing it
                OpenOnBoardingHeight = OnBoardingBar.ActualHeight;
                // Collapsed right after measuring, then set again below from
                // IsOnBoardingBarVisible.
                OnBoardingBar.Height = 0;

                isOpenOnBoardingHeightInitialized = true;

                if (IsOnBoardingBarVisible)
                {
                    OnBoardingBar.Height = OpenOnBoardingHeight;
                    OnBoardingBar.Opacity = 1;
                }
                else
                {
                    OnBoardingBar.Height = 0;
                    OnBoardingBar.Opacity = 0;
                }                
            }
        }
        #endregion

        #region FastAddUser && editVaults buttons
        /// <summary>
        /// Only a vault view model can open the edit frame; any other DataContext makes the call
        /// throw, and the exception is swallowed.
        /// </summary>
        private async void VaultEditButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                await (DataContext as VaultViewModel).SetVaultEditFrameAsContent(false);
            }
            catch (Exception ex)
            {
                return;
            }
        }

        private async void FastAddUserButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guest accounts get no dialog.
                if (!Account.IsGuestAccount)
                {
                    var dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                    // The current vault view model is passed to the dialog manager before the
                    // dialog starts; another DataContext passes null.
                    dialogsManager.VaultItem = DataContext as VaultViewModel;
                    await dialogsManager.StartSomeDialog(DialogType.FastAddUser, false);
                }
            }
            catch (Exception ex)
            {
                return;
            }

        }

        #endregion

        #region Sorting
        /// <summary>
        /// Opens the type filter popup; its entries call ChoseNewFilter_Click.
        /// </summary>
        private void FiltersBtn_Click(object sender, RoutedEventArgs e)
        {
            RecordInnerTypes = new ObservableCollection<RecordInnerType>();
            AddNewItemListPopup2.IsOpen = true;
        }

        /// <summary>
        /// The unfiltered collection captured on Loaded; every filter starts from it.
        /// </summary>
        public IEnumerable AllItems { get; set; }

        /// <summary>
        /// Values are explicit and 10 is skipped. Only ALL_TYPES is read here, by name, as the
        /// localization key for the type filter label.
        /// </summary>
        public enum FilterInnerType
        {
            ALL_TYPES = -2,
            UKNOWN = -1,
            ID_CARD = 0,
            PASSPORT = 1,
            DRIVERS_LICENSE = 2,
            CONTACTS = 3,
            SOCIAL_SECURITY_NUMBER = 4,
            CREDIT_CARD = 5,
            BANK_ACCOUNT = 6,
            RECORD_TYPE_LOGIN = 7,
            SOFTWARE_LICENSE = 8,
            EMAIL_ACCOUNT = 9,
            WIFI = 11,
            SECURE_NOTES = 12,
            VAULT = 13,
            IMPORT = 14
        }

        /// <summary>
        /// Applies the chosen type together with the current tag and shows the type's localized
        /// name as the label and tooltip.
        /// </summary>
        private void ChoseNewFilter_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button's CommandParameter must hold a RecordInnerType; any other value makes
            // this cast throw.
            chosenFilterType = (RecordInnerType)btn.CommandParameter;
            var name = Helpers.StringExtensions.GetLocalizedString(chosenFilterType.ToString());
            FilteringAll(chosenFilterType, chosenFilterTag);
            AddNewItemListPopup2.IsOpen = false;
            FiltersTextBlock.Text = name;
            FiltersTextBlock.ToolTip = name;
        }
        /// <summary>
        /// Builds a fresh tag list each time the popup opens: one entry per distinct tag name,
        /// ordered by name, copied into new objects and headed by the any-tags entry with a fixed
        /// color. Example: tags b, a, a give any, a, b. Without a selected vault the exception is
        /// swallowed and the popup stays closed.
        /// </summary>
        private void FilterTagsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var internalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                var vault = internalNavigation.VaultsItem.SelectedVault;

                var allTags = new List<TagsModelRpc>();
                if (vault.Vault.IsAllVault)
                {
                    // For the all-vaults selection tags from every vault are offered, with unnamed
                    // tags left out.
                    allTags = syncService.AllVaultTagsList
                        .Where(i => i.Tag != null)
                        .GroupBy(x => x.Tag)
                        .Select(y=>y.First())
                        .Distinct()
                        .OrderBy(i=>i.Tag)
                        .Select(i=> new TagsModelRpc() {Tag = i.Tag, TagIconColor = i.TagIconColor, VaultUUId = i?.VaultUUId, RecordUUId = i?.RecordUUId })
                        .Prepend(new TagsModelRpc() {Tag = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"), TagIconColor = "#5E6B91" })
                        .ToList();
                }
                else
                {
                    // Otherwise only tags whose VaultUUId matches the selected vault are offered.
                    allTags = syncService.AllVaultTagsList
                        .Where(i => i.VaultUUId == vault.Vault.VaultUUID)
                        .GroupBy(x => x.Tag)
                        .Select(y => y.First())
                        .Distinct()
                        .OrderBy(i => i.Tag)
                        .Select(i => new TagsModelRpc() { Tag = i.Tag, TagIconColor = i.TagIconColor, VaultUUId = i?.VaultUUId, RecordUUId = i?.RecordUUId })
                        .Prepend(new TagsModelRpc() { Tag = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"), TagIconColor = "#5E6B91" })
                        .ToList();
                }

                FilterTagsView.ItemsSource = new ObservableCollection<TagsModelRpc>(allTags);

                FilterTagsPopup.IsOpen = true;
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Clears the tag filter but keeps the type filter. chosenFilterTag is not updated here, so
        /// a later type choice still applies the previously chosen tag.
        /// </summary>
        private void ChoseAnyTagsFilter_Click(object sender, RoutedEventArgs e)
        {
            FilteringAll(chosenFilterType, Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"));
            FilterTagsPopup.IsOpen = false;
            FilterTagsTextBlock.Text = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS");
            FilterTagsTextBlock.ToolTip = Helpers.StringExtensions.GetLocalizedString("ANY_TAGS");
        }

        private void ChoseNewTagFilter_Click(object sender, RoutedEventArgs e)
        {
            var name = "";

            FilteringAll(chosenFilterType, name);
            FilterTagsPopup.IsOpen = false;
            FilterTagsTextBlock.Text = name;
            FilterTagsTextBlock.ToolTip = name;
        }

        private async void Filtering(string type)
        {
            try
            {
                if (type != Helpers.StringExtensions.GetLocalizedString(RecordInnerType.ALL_TYPES.ToString()))
                {
                    List<InternalNavigationVRItem> result;
                    if (isTagsChosen)
                        result = (ItemsSource as ObservableCollection<InternalNavigationVRItem>).ToList<InternalNavigationVRItem>();
                    else
                        result = (AllItems as ObservableCollection<InternalNavigationVRItem>).ToList<InternalNavigationVRItem>();

                    result.RemoveAll(x => Helpers.StringExtensions.GetLocalizedString((x as InternalNavigationRecordItem).RecordType.InnerType.ToString()) != type);
                    ItemsSource = result;
                }
                else
                    ItemsSource = AllItems as ObservableCollection<InternalNavigationVRItem>;

            }
            catch (Exception ex)
            {
                Debugger.Break();
            }


        }

        private async void FilteringTags(string name)
        {
            try
            {
                ObservableCollection<InternalNavigationVRItem> source;
                if (chosenFilterType == RecordInnerType.ALL_TYPES)
                    source = (AllItems as ObservableCollection<InternalNavigationVRItem>);
                else
                    source = (ItemsSource as ObservableCollection<InternalNavigationVRItem>);

                if (name != Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"))
                {
                    var itemHolder = source.ToList<InternalNavigationVRItem>();

                    var fullResult = new ObservableCollection<InternalNavigationVRItem>();
                    try
                    {
                        foreach (InternalNavigationRecordItem item in source)
                        {
                            if (item.RecordType.RpcRecord.RecordTagsList.FirstOrDefault(i => i.Tag == name && i.RecordUUId != null && i.RecordUUId == item.RecordType.RecordUUID) != null)
                            {
                                fullResult.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.Break();
                    }
                    if (fullResult != null)
                        ItemsSource = fullResult;
                    else
                        ItemsSource = AllItems;


                }
                else
                    ItemsSource = AllItems as ObservableCollection<InternalNavigationVRItem>;


            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                FilterTagsPopup.IsOpen = false;
            }

        }

        /// <summary>
        /// Filters always start from AllItems, so a new choice replaces the previous filter instead
        /// of narrowing it. A type filter gives a List and a tag filter a new ObservableCollection,
        /// and assigning either to ItemsSource runs OnItemsSourceChanged. Example: five records,
        /// two of them logins; logins with any tags gives a List of two, and adding a tag only one
        /// of them carries gives one.
        /// </summary>
        private async void FilteringAll(RecordInnerType type, string name)
        {
            var source = (AllItems as ObservableCollection<InternalNavigationVRItem>);
            List<InternalNavigationVRItem> result = null;
            if (type != RecordInnerType.ALL_TYPES)
            {
                result = source.ToList<InternalNavigationVRItem>();
                // Entries that are not records are dropped, and types are compared by their
                // localized names, so a record passes when its type's localized text equals the
                // chosen type's.
                result.RemoveAll(x => !(x is InternalNavigationRecordItem recordItem) || Helpers.StringExtensions.GetLocalizedString(recordItem.RecordType.InnerType.ToString()) != Helpers.StringExtensions.GetLocalizedString(type.ToString()));
            }
            ObservableCollection<InternalNavigationVRItem> result2 = null;
            // A tag filter keeps records that carry a tag with that name whose RecordUUId is the
            // record's own UUID.
            if (name != Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"))
            {
                if (result == null)
                    result = source.ToList<InternalNavigationVRItem>();
                result2 = new ObservableCollection<InternalNavigationVRItem>();
                try
                {
                    // The loop casts every entry to a record item; a vault entry, possible when no
                    // type filter ran, throws, and the catch keeps the records gathered before it.
                    foreach (InternalNavigationRecordItem item in result)
                    {
                        if (item.RecordType.RpcRecord.RecordTagsList?.FirstOrDefault(i => i.Tag == name && i.RecordUUId != null && i.RecordUUId == item.RecordType.RecordUUID) != null)
                        {
                            result2.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debugger.Break();
                }
                // Returns early, so the empty placeholder below is only shown when no tag filter
                // is applied.
                ItemsSource = result2;
                return;
            }
            else
            {
                if (result != null)
                    ItemsSource = result;
                else
                    ItemsSource = source;
            }
            // In a vault or tag overview, an empty filtered list shows the view model's default
            // empty entry.
            if (DataContext is VaultViewModel || DataContext is AllTagsViewModel)
            {
                if ((ItemsSource as ICollection)?.Count == 0)
                {
                    var vaultViewModel = DataContext as VaultViewModel;
                    if (vaultViewModel != null)
                        vaultViewModel.ShowDefaultEmptyItem();
                    else
                        (DataContext as AllTagsViewModel)?.ShowDefaultEmptyItem();
                }
            }
        }

        /// <summary>
        /// Runs before the tag button's click. The tag is read from the first TextBlock inside the
        /// button's grid, and the any-tags text turns the tag filter off.
        /// </summary>
        private void TagGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var grid = (sender as Button).Content as Grid;
            var tagsTextBlock = Helpers.VisualHelpers.FindVisualChild<TextBlock>(grid);
            if (tagsTextBlock.Text == Helpers.StringExtensions.GetLocalizedString("ANY_TAGS"))
            {
                isTagsChosen = false;
            }
            else
            {
                isTagsChosen = true;
            }

            this.chosenFilterTag = tagsTextBlock.Text;
            FilteringAll(chosenFilterType, chosenFilterTag);
            FilterTagsPopup.IsOpen = false;
            FilterTagsTextBlock.Text = chosenFilterTag;
            FilterTagsTextBlock.ToolTip = chosenFilterTag;
        }
        #endregion

        #region Move&Delete

        /// <summary>
        /// Fills the move target list with vaults whose access is above VIEWER and that are not
        /// removed, ordered by name, then opens the popup; inside a vault the all-vault and the
        /// current vault are left out. Another DataContext keeps the previous list.
        /// </summary>
        private async void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            var vaults = vaultsService.Vaults;


            // Relies on the order of the AccessType values: only levels above VIEWER are offered.
            if (this.DataContext is AllVaultsViewModel)
                MoveToItemsSource = new ObservableCollection<Vault>(vaults
                     .Where(cur => cur.AccessType > AccessType.VIEWER && cur.RpcVault.Removed == 0)
                     .OrderBy(cur => cur.Name));
            else if (this.DataContext is VaultViewModel)
                MoveToItemsSource = new ObservableCollection<Vault>(vaults
                     .Where(cur => cur.AccessType > AccessType.VIEWER && cur.IsAllVault == false && cur != (this.DataContext as VaultViewModel).Vault && cur.RpcVault.Removed == 0)
                     .OrderBy(cur => cur.Name));
            if (this.DataContext is AllTagsViewModel)
                MoveToItemsSource = new ObservableCollection<Vault>(vaults
                     .Where(cur => cur.AccessType > AccessType.VIEWER && cur.RpcVault.Removed == 0)
                     .OrderBy(cur => cur.Name));
            MovePopup.IsOpen = true;
        }

        /// <summary>
        /// In the trash, selected vaults the user owns are hard deleted one by one and records in
        /// one batch.
        /// Elsewhere only records are soft deleted, through the selected item's view model.
        /// </summary>
        private async void DeleteSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            List<RecordType> recordTypes = new List<RecordType>();
            List<Vault> vaults = new List<Vault>();
            var countersService = SimpleIoc.Default.GetInstance<ICountersService>();
            var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            var newSelectedItem = (e.OriginalSource as FrameworkElement)?.DataContext;
            try
            {

                blurRequestUIService.StartRequestUIUpdate("");

                foreach (var item in MultiselectedList)
                {
                    if (item is InternalNavigationRecordItem)
                    {
                        recordTypes.Add((item as InternalNavigationRecordItem).RecordType);
                    }
                }
                foreach (var item in MultiselectedList)
                {
                    // Vaults where IsLeaveEnabled is true are left out of the deletion.
                    if (item is InternalNavigationVaultItem && !(item as InternalNavigationVaultItem).ViewModel.IsLeaveEnabled)
                    {
                        vaults.Add((item as InternalNavigationVaultItem).Vault);
                    }
                }

                if (this.DataContext is TrashViewModel)
                {
                    IsTrashViewModel = true;
                    MovePopup.IsOpen = false;
                    ContextMenu.IsOpen = false;


                    // Vaults are deleted before records, and a failed vault does not stop the
                    // rest.
                    foreach (var vault in vaults)
                    {
                        try
                        {
                            await vaultsService.HardDeleteVault(vault);
                        }
                        catch (Exception ex)
                        {
                            Debugger.Break();
                        }
                    }
                    if (recordTypes?.Count > 0)
                    {
                        // The batch goes through the view model of the first selected record
                        // item.
                        await (MultiselectedList.OfType<InternalNavigationRecordItem>().First().ViewModel).HardDeleteMass(recordTypes.ToArray());
                    }

                }
                else if (this.DataContext is VaultViewModel || this.DataContext is AllVaultsViewModel || this.DataContext is AllTagsViewModel)
                {
                    // A failure here returns from the method, but the finally block below still
                    // sets UpdateTagsAction and sends Regenerate.
                    try
                    {
                        IsTrashViewModel = false;
                        MovePopup.IsOpen = false;
                        ContextMenu.IsOpen = false;

                        if (recordTypes?.Count > 0)
                        {
                            await (MultiselectedList.OfType<InternalNavigationRecordItem>().First().ViewModel).SoftDeleteMassRecords(recordTypes.ToArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        return;
                    }




                }

            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                // The follow-up messages and the end of the blur started above live in this
                // action; the blur ends only when syncService invokes it.
                syncService.UpdateTagsAction = () =>
                {
                    MovePopup.IsOpen = false;
                    ContextMenu.IsOpen = false;

                    messenger.SendEx<AppMessages>(AppMessages.UpdateCounters);
                    messenger.SendEx<AppMessages>(AppMessages.UpdateTrash);
                    messenger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
                    messenger.SendEx<AppMessages>(AppMessages.OnRefreshTagsFromPayload);

                    blurRequestUIService.EndRequestUIUpdate();
                    DeleteAllButton = (ItemsSource as IEnumerable<object>).Count() != 0;
                };
                // Sent after UpdateTagsAction is set.
                messenger.SendEx(AppMessages.Regenerate);
            }

        }
        /// <summary>
        /// Only works in the trash. Vaults the user owns are restored one by one, each followed by a
        /// VaultRestored message. All records are restored in one RestoreMass call through the
        /// first record's view model.
        /// </summary>
        private async void RestoreSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            List<InternalNavigationRecordItem> recordItems = new List<InternalNavigationRecordItem>();
            ObservableCollection<RecordType> recordTypes = new ObservableCollection<RecordType>();
            ObservableCollection<Vault> currVaults = new ObservableCollection<Vault>();
            var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();



            var newSelectedItem = (e.OriginalSource as FrameworkElement)?.DataContext;

            try
            {
                blurRequestUIService.StartRequestUIUpdate("");
                // Only records and vaults where IsLeaveEnabled is false are collected; outside the
                // trash nothing is restored.
                foreach (var item in MultiselectedList)
                {
                    if (item is InternalNavigationRecordItem)
                    {
                        var recordItem = (InternalNavigationRecordItem)item;
                        recordTypes.Add(recordItem.RecordType);
                        recordItems.Add(recordItem);
                    }
                }
                foreach (var item in MultiselectedList)
                {
                    if (item is InternalNavigationVaultItem && !(item as InternalNavigationVaultItem).ViewModel.IsLeaveEnabled)
                    {
                        currVaults.Add((item as InternalNavigationVaultItem).Vault);
                    }
                }

                if (this.DataContext is TrashViewModel)
                {
                    IsTrashViewModel = true;
                    MovePopup.IsOpen = false;
                    ContextMenu.IsOpen = false;

                    foreach (var curVault in currVaults)
                    {
                        try
                        {
                            await vaultsService.RestoreVault(curVault);
                            messenger.SendEx<AppMessages, string>(AppMessages.VaultRestored, curVault.VaultUUID);
                        }
                        catch (Exception ex)
                        {
                            Debugger.Break();
                        }
                    }

                    // The break makes RestoreMass run once, with every collected record, through
                    // the first record item.
                    foreach (var recordItem in recordItems)
                    {
                        if (recordItem != null)
                        {
                            await recordItem.ViewModel.RestoreMass(recordTypes.ToArray());
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                syncService.UpdateTagsAction = () =>
                {
                    MovePopup.IsOpen = false;
                    ContextMenu.IsOpen = false;
                    messenger.SendEx<AppMessages>(AppMessages.UpdateCounters);
                    messenger.SendEx<AppMessages>(AppMessages.UpdateCategoryCounters);
                    messenger.SendEx<AppMessages>(AppMessages.UpdateTrash);
                    messenger.SendEx<AppMessages>(AppMessages.UpdateTrialServiceCounter);
                    messenger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
                    blurRequestUIService.EndRequestUIUpdate();
                    // The selection is still in place when the action runs. Example: five entries
                    // with five selected gives 0 and hides the delete-all button; five with two
                    // selected keeps it shown.
                    if ((ItemsSource as IEnumerable<object>).Count() - MultiselectedList.Count == 0)
                        DeleteAllButton = false;
                    else
                        DeleteAllButton = true;
                };
                messenger.SendEx(AppMessages.Regenerate);
            }

        }

        /// <summary>
        /// Resets the backgrounds and empties the multiselection, then closes the menus; the blur
        /// starts and ends within the same call.
        /// </summary>
        private async void DeselectedSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            blurRequestUIService.StartRequestUIUpdate("");
            foreach (var item in MultiselectedList)
            {
                item.Background = Brushes.Transparent;
            }
            MultiselectedList.Clear();
            ContextMenu.IsOpen = false;
            MovePopup.IsOpen = false;
            blurRequestUIService.EndRequestUIUpdate();
        }

        private async void SelectVaultButton_Click(object sender, RoutedEventArgs e)
        {
            MovePopup.IsOpen = false;
            ContextMenu.IsOpen = false;

            // The target vault is the DataContext of the clicked entry in the move popup.
            var newItemVault = (e.OriginalSource as FrameworkElement)?.DataContext as Vault;


            var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            try
            {
                blurRequestUIService.StartRequestUIUpdate("");
                List<InternalNavigationRecordItem> editedSelectedItems = new List<InternalNavigationRecordItem>();
                List<InternalNavigationRecordItem> editedRecordTypes = new List<InternalNavigationRecordItem>();
                // Non-record entries are added as null, so MassMoveTo receives nulls for selected
                // vaults.
                foreach (var item in MultiselectedList)
                {
                    editedRecordTypes.Add(item as InternalNavigationRecordItem);
                }
                if (editedRecordTypes?.Count > 0)
                {
                    if (this.DataContext is VaultViewModel || this.DataContext is AllTagsViewModel || this.DataContext is AllVaultsViewModel)
                    {
                        // The move goes through the first record item's view model; if the
                        // selection holds no record item, First throws and the catch reports the
                        // general RPC error.
                        await (MultiselectedList.OfType<InternalNavigationRecordItem>().First().ViewModel).MassMoveTo(editedRecordTypes.ToArray(), newItemVault);
                    }
                }

            }
            catch (Exception ex)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }


            finally
            {
                // This action also empties the multiselection once the move has been processed.
                syncService.UpdateTagsAction = () =>
                {
                    messenger.SendEx<AppMessages>(AppMessages.UpdateTrash);
                    messenger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
                    messenger.SendEx<AppMessages>(AppMessages.UpdateCounters);
                    DeleteAllButton = (ItemsSource as IEnumerable<object>).Count() != 0;
                    MultiselectedList.Clear();
                    messenger.SendEx<AppMessages>(AppMessages.OnRefreshTagsFromPayload);
                    messenger.SendEx<AppMessages>(AppMessages.SSEFastInviteUpdate);


                    blurRequestUIService.EndRequestUIUpdate();
                };
                messenger.SendEx(AppMessages.Regenerate);
            }

        }
        /// <summary>
        /// Replaces the selection with every entry that fits the view: removed vaults and records
        /// in the trash, records that are not removed elsewhere. Vault entries are not selected
        /// outside the trash, and a view model of another type selects nothing.
        /// </summary>
        private async void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu.IsOpen = false;
            MovePopup.IsOpen = false;
            MultiselectedList.Clear();
            if (this.DataContext is TrashViewModel)
            {
                foreach (var item in ItemsSource)
                {
                    if (item is InternalNavigationVaultItem && (item as InternalNavigationVaultItem).Vault.RpcVault.Removed == 1)
                    {
                        MultiselectedList.Add(item as InternalNavigationVaultItem);
                    }
                    if (item is InternalNavigationRecordItem && (item as InternalNavigationRecordItem).RecordType.RpcRecord.Removed == 1)
                    {
                        MultiselectedList.Add(item as InternalNavigationRecordItem);
                    }
                }
            }
            else if (this.DataContext is VaultViewModel || this.DataContext is AllVaultsViewModel || this.DataContext is AllTagsViewModel)
            {
                foreach (var item in ItemsSource)
                {
                    if (item is InternalNavigationRecordItem && (item as InternalNavigationRecordItem).RecordType.RpcRecord.Removed == 0)
                    {
                        MultiselectedList.Add(item as InternalNavigationRecordItem);
                    }
                }
            }
            foreach (var listItem in MultiselectedList)
            {
                listItem.Background = (SolidColorBrush)Application.Current?.Resources["InternalNavigationListSelectedBrush"];
            }
            // Set even when nothing was added.
            IsAllItemsSelected = true;
        }
        /// <summary>
        /// Emptiness is judged on AllItems, but HardDeleteMass deletes what ItemsSource currently
        /// shows, which is the filtered list while a filter is applied.
        /// </summary>
        private async void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            MovePopup.IsOpen = false;
            ContextMenu.IsOpen = false;
            var deletedItems = AllItems as ObservableCollection<InternalNavigationVRItem>;
            if (deletedItems == null || deletedItems.Count == 0)
            {
                e.Handled = true;
                return;
            }
            // False means the user cancelled, so no messages are sent.
            if (!await HardDeleteMass(e))
            {
                return;
            }
            messenger.SendEx<AppMessages>(AppMessages.UpdateCounters);
            messenger.SendEx<AppMessages>(AppMessages.UpdateTrash);

            // Ends the blur that HardDeleteMass started after the confirmation.
            blurRequestUIService.EndRequestUIUpdate();
            DeleteAllButton = false;
        }

        /// <summary>
        /// Cancelling the dialog returns before any blur or deletion starts. HashSets drop
        /// duplicate entries. Records are deleted in one batch, vaults one at a time so one failure
        /// does not stop the rest. Returns false when the dialog was cancelled.
        /// </summary>
        private async Task<bool> HardDeleteMass(RoutedEventArgs e)
        {
            var dialog = new Passwarden.App.Views.ModalDialog(Helpers.StringExtensions.GetLocalizedString("DELETE_ALL_DIALOG_TITLE"), Helpers.StringExtensions.GetLocalizedString("DELETE_ALL_DIALOG_TEXT"), Helpers.StringExtensions.GetLocalizedString("DELETE"));
            await dialog.ShowAsync();
            // A dialog closed without a result counts as cancelled.
            if (dialog.ResultObject == null || dialog.ResultObject.Result != true)
            {
                return false;
            }
            blurRequestUIService.StartRequestUIUpdate("");
            HashSet<RecordType> recordTypes = new HashSet<RecordType>();
            HashSet<Vault> recordVaults = new HashSet<Vault>();
            var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            try
            {
                // The multiselection is cleared first, since this deletes every entry ItemsSource
                // shows, not just the selection.
                MultiselectedList.Clear();

                foreach (var item in ItemsSource)
                {
                    if (item is InternalNavigationVaultItem)
                    {
                        recordVaults.Add((item as InternalNavigationVaultItem).Vault);
                    }
                    if (item is InternalNavigationRecordItem)
                    {
                        recordTypes.Add((item as InternalNavigationRecordItem).RecordType);
                    }
                }

                IsTrashViewModel = true;

                MovePopup.IsOpen = false;
                ContextMenu.IsOpen = false;


                // Unlike the selection delete, records go straight to the vaults service, not
                // through a record's view model.
                if (recordTypes.Count > 0)
                {
                    await vaultsService.HardDeleteMassRecords(recordTypes.ToArray());
                }

                foreach (var curVault in recordVaults)
                {
                    try
                    {
                        await vaultsService.HardDeleteVault(curVault);
                    }
                    catch (Exception ex)
                    {
                        Debugger.Break();
                    }

                }

            }
            catch (Exception ex)
            {
                Debugger.Break();
            }
            finally
            {
                // Sent even after a failure; DeleteAllButton_Click sends it again after this
                // returns.
                messenger.SendEx<AppMessages>(AppMessages.UpdateCounters);
            }
            // True only means the user confirmed; failures are caught above and still return true.
            return true;
        }
        #endregion
    }

}
