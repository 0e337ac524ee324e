/*
 * Shows a list of external navigation tags that toggles between a collapsed height of 96 and a
 * full height of 32 per tag, animating between the two. OnMeasureVaultsListHeight derives the full
 * height from the tag count and stores it in openListHeight, which OpenAnimation and
 * CloseAnimation use as the far end of the animation. The Completed handlers of the height
 * animations set the final Height and flip isOpen. Messenger messages trigger measuring and
 * toggling, and Loaded and Unloaded register and unregister this instance with the messenger.
 * Clicking a row first runs BeforeSelectionChanged, which may ask the user to save or discard an
 * edited record before the row's view command runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// Логика взаимодействия для ExternalTagsControl.xaml
    /// </summary>
    public partial class ExternalTagsControl : UserControl
    {
        /// <summary>
        /// Defaults to false and binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty IsOpenTagExpanderProperty = DependencyProperty.Register(
            "IsOpenTagExpander",
            typeof(bool),
            typeof(ExternalTagsControl),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Binds two-way by default, so a selection pushed in through OnSelectedItemChanged can
        /// also flow back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedTagItemProperty = DependencyProperty.Register(
            "SelectedTagItem",
            typeof(ExternalNavigationTag),
            typeof(ExternalTagsControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedItemChanged));

        /// <summary>
        /// The Count of this collection drives the list height; while it is null, measuring returns
        /// without touching the height.
        /// </summary>
        public static readonly DependencyProperty ItemsTagSourceProperty = DependencyProperty.Register(
            "ItemsTagSource",
            typeof(ObservableCollection<ExternalNavigationTag>),
            typeof(ExternalTagsControl),
            new FrameworkPropertyMetadata(null));

        public ExternalNavigationTag previosSelectedItem { get; set; }

        public bool IsOpenTagExpander
        {
            get => (bool)this.GetValue(IsOpenTagExpanderProperty);
            set => this.SetValue(IsOpenTagExpanderProperty, value);
        }

        public ExternalNavigationTag SelectedTagItem
        {
            get => (ExternalNavigationTag)this.GetValue(SelectedTagItemProperty);
            set => this.SetValue(SelectedTagItemProperty, value);
        }

        /// <summary>
        /// WPF calls this whenever SelectedTagItem changes, including when a two-way binding writes
        /// it; the cast yields null for any other owner type, and the null-conditional then skips
        /// the update.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as ExternalTagsControl; 
            // SelectedTagItem forwards its new value to the ListBox's SelectedItem.
            // Changing it changes the visible selection.
            uc?.ItemsTagList.SetValue(ListBox.SelectedItemProperty, e.NewValue);
        }

        public ObservableCollection<ExternalNavigationTag> ItemsTagSource
        {
            get => (ObservableCollection<ExternalNavigationTag>)this.GetValue(ItemsTagSourceProperty);
            set => this.SetValue(ItemsTagSourceProperty, value);
        }

        static IMessenger messenger;
        static OSActionInterceptor oSActionInterceptor;
        /// <summary>
        /// Runs once, on first use of the type, so every instance shares the same messenger and
        /// interceptor; both must already be registered in SimpleIoc by then.
        /// </summary>
        static ExternalTagsControl()
        {
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();
        }

        public ExternalTagsControl()
        {
            InitializeComponent();
            InitializeStoryboards();
            isOpen = true;
            // Both subscriptions are made in the constructor. After an unload has
            // unregistered this instance, the next load subscribes again.
            messenger.Subscribe<AppMessages>(AppMessages.MeasureTagsListHeight, this, OnMeasureVaultsListHeight, true);
            messenger.Subscribe<AppMessages>(AppMessages.TagsExpanderCall, this, Expand_Click, true);
            // isOpen was just set to true, so this call starts CloseAnimation; openListHeight is
            // still 0 here, so the list animates from 0 to 96 and ends collapsed with isOpen
            // false.
            Expand_Click();
        }

        private async void HideListView()
        {
            // Fades allThingsGrid from 1 to 0 over one second; the Completed handler also writes 0
            // as the local value, so the grid stays hidden even if the held animation is later
            // removed.
            var opacityAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(new TimeSpan(0, 0, seconds: 1)),
                FillBehavior = FillBehavior.HoldEnd,
            };
            opacityAnimation.Completed += (s, a) => allThingsGrid.Opacity = 0;

            allThingsGrid.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded)
            {
                // Unregistering before subscribing keeps the constructor's registrations from
                // being doubled on the first load.
                messenger.Unregister(this);
                messenger.Subscribe<AppMessages>(AppMessages.MeasureTagsListHeight, this, OnMeasureVaultsListHeight, true);
                messenger.Subscribe<AppMessages>(AppMessages.TagsExpanderCall, this, Expand_Click, true);
            }
            // While the interceptor is locked, isLoaded stays false, so the next Loaded event
            // repeats the re-subscription and measures then.
            if(!isLoaded && !oSActionInterceptor.Locked)
            {
                OnMeasureVaultsListHeight();
                isLoaded = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if(isLoaded)
            {
                // Resetting the height and the flag makes the next Loaded event subscribe again
                // and remeasure from scratch.
                openListHeight = 0;
                messenger.Unregister(this);
                isLoaded = false;
            }
        }

        private void CountRecords()
        {
            // Sets SideItemCounter to 0 on every tag; an exception, such as one from a null
            // ItemsTagSource, goes to Debugger.Break instead of propagating.
            try
            {
                foreach (var item in this.ItemsTagSource)
                {
                    item.SideItemCounter = 0;
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private void OnMeasureVaultsListHeight()
        {
            try
            {
                if (ItemsTagSource == null) return;
                // Worked example: 5 tags give 160, shown in full when open and as 96 when closed;
                // 2 tags give 64, applied whether open or not, since three or fewer rows already
                // fit.
                openListHeight = ItemsTagSource.Count * 32;
                if (ItemsTagSource.Count > 3)
                {
                    if (isOpen)
                    {
                        ItemsTagList.Height = openListHeight;
                    }
                    else
                    {
                        ItemsTagList.Height = 96;
                    }
                }
                else
                    ItemsTagList.Height = openListHeight;
            }
            catch (Exception)
            {
                // On any failure the list falls back to the collapsed height.
                ItemsTagList.Height = 96;
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this version writes the view model flag even when
        /// ItemsTagList is null.
        /// </summary>
        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            if(ItemsTagList != null)
            {
                // Clicks during either animation do nothing: while opening, isOpen is still false
                // and isInOpenAnimation is true; while closing, isOpen is still true and
                // isInCloseAnimation is true.
                if (!isOpen && !isInOpenAnimation)
                    OpenAnimation();
                else if (isOpen && !isInCloseAnimation)
                    CloseAnimation();
            }
            SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().IsTagsExpenderNotOpen = isOpen;
        }

        /// <summary>
        /// Handler for the TagsExpanderCall message, also called from the constructor.
        /// </summary>
        public void Expand_Click()
        {
            if (ItemsTagList != null)
            {
                if (!isOpen && !isInOpenAnimation)
                    OpenAnimation();
                else if (isOpen && !isInCloseAnimation)
                    CloseAnimation();
                // isOpen flips only in the animation's Completed handler, so this writes the state
                // from before the toggle; for example, starting to close writes true.
                SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().IsTagsExpenderNotOpen = isOpen;
            }
        }
        private void SelectedVault_EditFrameCommandExecute(object sender, RoutedEventArgs e)
        {
        }
        private async void SelectedVault_ViewFrameCommandExecute(object sender, MouseButtonEventArgs e)
        {
        }

        private async void Vault_EditFrameCommandExecute(object sender, RoutedEventArgs e)
        {
            try
            {
                var element = (sender as FrameworkElement).DataContext;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        /// <summary>
        /// The command runs only when the row's DataContext is an ExternalNavigationTagsListItem
        /// and BeforeSelectionChanged allows it; a missing ViewCommand is skipped.
        /// </summary>
        private async void Vault_ViewFrameCommandExecute(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cur = (sender as FrameworkElement).DataContext as ExternalNavigationTagsListItem;
                if (cur != null && await BeforeSelectionChanged())
                    cur.ViewCommand?.Execute(cur);

                var element = (sender as FrameworkElement).DataContext;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        #region Animation

        private bool isLoaded = false;
        private bool isInOpenAnimation = false;
        private bool isInCloseAnimation = false;

        /// <summary>
        /// Set only when an animation completes; readers see the old state while an animation is
        /// running.
        /// </summary>
        public bool isOpen = false;
        /// <summary>
        /// Set by OnMeasureVaultsListHeight and used as the far end of the open and close
        /// animations.
        /// </summary>
        private double openListHeight = 0;

        DoubleAnimation openMainBlockHeightAnimation;
        DoubleAnimation openMainBlockOpacityAnimation;
        DoubleAnimation closeMainBlockHeightAnimation;
        DoubleAnimation closeMainBlockOpacityAnimation;
        /// <summary>
        /// Marks the wheel event handled and raises a fresh MouseWheel event on the parent of the
        /// ListBox's parent Grid, so the outer container scrolls instead of the list. This assumes
        /// the ListBox sits directly in a Grid; otherwise a cast yields null and a
        /// NullReferenceException is thrown.
        /// </summary>
        private void ItemsTagList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                (((sender as ListBox).Parent as Grid).Parent as UIElement).RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Returns false only when the dialog closes without a result; otherwise it returns true,
        /// and the caller may go on to change the selection.
        /// </summary>
        private async Task<bool> BeforeSelectionChanged()
        {
            var view = ItemsSourceHelper.GetParentItemsSourceIfExist();

            if (view != null)
            {
                var item = view.SelectedItem;

                // The dialog appears only when the selected item is an
                // InternalNavigationRecordItem in edit mode.
                if ((item as InternalNavigationRecordItem) != null && (item as InternalNavigationRecordItem).GridType == GridType.Edit) // Confirm before ignoring current edit changes
                {
                    var b = new ModalDialog
                    (
                        "CANCEL_SAVING_RECORD_ALERT_DESKTOP".GetLocalizedString(),
                        "",
                        "SAVE".GetLocalizedString(),
                        true,
                        "DISCARD".GetLocalizedString()
                    );

                    await b.ShowAsync();

                    if (b.ResultObject == null || b.ResultObject.Result == null) return false;

                    // Discarding ends a pending creation with false, and saving calls
                    // SaveEditInternal. In either case, and also on discard with no creation item,
                    // the record is then forced back to View mode.
                    if (b.ResultObject.Result == false && (view as InternalCollectionContainer).CreationItem != null)
                    {
                        await (view as InternalCollectionContainer).CreationItem_RecordCreationEnd(false);
                    }
                    else if (b.ResultObject.Result == true)
                    {
                        await (item as InternalNavigationRecordItem).ViewModel.SaveEditInternal(false);
                    }

                    (item as InternalNavigationRecordItem).SetForceFrameContent(GridType.View);
                }
            }

            return true;
        }

        #region Макросы - вычисления высоты баров и выделительных блоков

        /// <summary>
        /// The height animations use FillBehavior.Stop, so the animated value is dropped when they
        /// end, and their Completed handlers write the final Height as a local value. The open
        /// height animation has no To here because OpenAnimation sets From and To on every run.
        /// </summary>
        private void InitializeStoryboards()
        {
            openMainBlockHeightAnimation = new DoubleAnimation
            {
                From = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.3)),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 2 },
                FillBehavior = FillBehavior.Stop,
            };

            openMainBlockOpacityAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 2 },
                FillBehavior = FillBehavior.HoldEnd,
            };

            closeMainBlockHeightAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.3)),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut },
                FillBehavior = FillBehavior.Stop,
            };

            closeMainBlockOpacityAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut },
                FillBehavior = FillBehavior.HoldEnd,
            };

            // Completed is where the state is committed: the animation flag is cleared, isOpen
            // flips, and the scroll bar returns to Auto.
            openMainBlockHeightAnimation.Completed += (sender, e) =>
            {
                ItemsTagList.Height = openListHeight;
                isInOpenAnimation = false;
                isOpen = true;
                ScrollViewer.SetVerticalScrollBarVisibility(ItemsTagList, ScrollBarVisibility.Auto);
            };
            closeMainBlockHeightAnimation.Completed += (sender, e) =>
            {
                ItemsTagList.Height = 96;
                isInCloseAnimation = false;
                isOpen = false;
                ScrollViewer.SetVerticalScrollBarVisibility(ItemsTagList, ScrollBarVisibility.Auto);
            };
        }

        private void OpenAnimation()
        {
            isInOpenAnimation = true;

            // The scroll bar is hidden while the height animates and restored by the Completed
            // handler.
            ScrollViewer.SetVerticalScrollBarVisibility(ItemsTagList, ScrollBarVisibility.Hidden);
            // Read on every run, so the latest measurement is used; with 5 tags this animates 96
            // to 160, and with 2 tags it animates 96 down to 64.
            openMainBlockHeightAnimation.To = openListHeight;
            openMainBlockHeightAnimation.From = 96;
            ItemsTagList.BeginAnimation(ListBox.HeightProperty, openMainBlockHeightAnimation);
        }

        private void CloseAnimation()
        {
            isInCloseAnimation = true;

            ScrollViewer.SetVerticalScrollBarVisibility(ItemsTagList, ScrollBarVisibility.Hidden);
            // Runs from the measured full height down to 96; a measured height below 96 makes the
            // closing animation grow the list.
            closeMainBlockHeightAnimation.From = openListHeight;
            closeMainBlockHeightAnimation.To = 96;
            ItemsTagList.BeginAnimation(ListBox.HeightProperty, closeMainBlockHeightAnimation);
        }
        #endregion
        #endregion

        /// <summary>
        /// The body is empty, so this handler leaves the event unchanged.
        /// </summary>
        private void ItemsList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

        }
    }
}
