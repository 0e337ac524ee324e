/*
 * Tag editor for one record. On load it decrypts the record payload and fills TagsItemSourse with
 * the entries found under components.tags. Text typed into EmailRawInput becomes tags when a comma
 * appears, Return is pressed, focus is lost or a suggestion button is clicked. Each non-blank
 * piece not already present becomes a TagsModelRpc that carries the record and vault ids. While
 * the user types, matching tags from the sync service's vault-wide list are shown in a popup. The
 * isLoaded flag pairs Loaded with Unloaded, so most input handlers are attached once per load
 * cycle and detached when the control unloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Controls
{
    public partial class TagsDropOutControl : UserControl
    {
        /// <summary>
        /// Payload and uuid are passed together to CryptoService.DecryptEncodedString in
        /// UserControl_Loaded. Both must be set before Loaded fires for existing tags to appear.
        /// </summary>
        public string Payload { get; set; }
        public string uuid { get; set; }
        /// <summary>
        /// Supplies the RecordUUID and the RpcRecord's VaultUUID that are stamped onto every tag
        /// created here. When it is null, both ids on new tags are null. It is also handed to
        /// ExternalNavigationViewModel each time the filter is refreshed.
        /// </summary>
        public RecordType recordType { get; set; }
        /// <summary>
        /// Registered as ObservableCollection, matching the type the CLR wrapper casts to.
        /// </summary>
        public static readonly DependencyProperty CurrentTagsListItemSourseProperty = DependencyProperty.Register("CurrentTagsListItemSourse", typeof(ObservableCollection<TagsModelRpc>), typeof(TagsDropOutControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public ObservableCollection<TagsModelRpc> CurrentTagsListItemSourse
        {
            get => (ObservableCollection<TagsModelRpc>)GetValue(CurrentTagsListItemSourseProperty);
            set => SetValue(CurrentTagsListItemSourseProperty, value);
        }
        /// <summary>
        /// Holds the committed tags for the record. Assigning a new collection subscribes
        /// InviteItem_PropertyChanged on each item it already holds. Items that ParseEmailInput
        /// adds later are hooked there directly.
        /// </summary>
        public static readonly DependencyProperty TagsItemSourseProperty = DependencyProperty.Register("TagsItemSourse", typeof(ObservableCollection<TagsModelRpc>), typeof(TagsDropOutControl), new FrameworkPropertyMetadata(null, OnTagsItemSourseChanged));
        /// <summary>
        /// Shared by all instances and resolved once in the static constructor, so the IoC
        /// container must have an OSActionInterceptor registered before the first
        /// TagsDropOutControl is created.
        /// </summary>
        private static OSActionInterceptor oSActionInterceptor;
        public ObservableCollection<TagsModelRpc> TagsItemSourse
        {
            get => (ObservableCollection<TagsModelRpc>)GetValue(TagsItemSourseProperty);
            set => SetValue(TagsItemSourseProperty, value);
        }
        private static void OnTagsItemSourseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TagsDropOutControl cur && cur.TagsItemSourse != null)
            {
                foreach (var item in cur.TagsItemSourse)
                    item.PropertyChanged += cur.InviteItem_PropertyChanged;
            }
        }
        /// <summary>
        /// Assigning a new collection subscribes each item it holds to
        /// TagFilterItem_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty FilterTagsItemSourseProperty = DependencyProperty.Register("FilterTagsItemSourse", typeof(ObservableCollection<TagsModelRpc>), typeof(TagsDropOutControl), new FrameworkPropertyMetadata(null, OnFilterTagsItemSourseChanged));
        public ObservableCollection<TagsModelRpc> FilterTagsItemSourse
        {
            get => (ObservableCollection<TagsModelRpc>)GetValue(FilterTagsItemSourseProperty);
            set => SetValue(FilterTagsItemSourseProperty, value);
        }
        private static void OnFilterTagsItemSourseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TagsDropOutControl cur && cur.FilterTagsItemSourse != null)
            {
                foreach (var item in cur.FilterTagsItemSourse)
                    item.PropertyChanged += cur.TagFilterItem_PropertyChanged;
            }
        }
        /// <summary>
        /// InputText, InviteCommand and IsInviteEnabled are declared for binding. The handlers in
        /// this class work on EmailRawInput.Text directly rather than on InputText.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register("InputText", typeof(string), typeof(TagsDropOutControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string InputText
        {
            get => (string)GetValue(InputTextProperty);
            set => SetValue(InputTextProperty, value);
        }

        public static readonly DependencyProperty InviteCommandProperty = DependencyProperty.Register("InviteCommand", typeof(ICommand), typeof(TagsDropOutControl), new FrameworkPropertyMetadata(null));
        public ICommand InviteCommand
        {
            get => (ICommand)GetValue(InviteCommandProperty);
            set => SetValue(InviteCommandProperty, value);
        }

        public static readonly DependencyProperty IsInviteEnabledProperty = DependencyProperty.Register("IsInviteEnabled", typeof(bool), typeof(TagsDropOutControl), new PropertyMetadata(false));
        public bool IsInviteEnabled
        {
            get => (bool)GetValue(IsInviteEnabledProperty);
            set => SetValue(IsInviteEnabledProperty, value);
        }

        /// <summary>
        /// Registered with TagsDropOutControl as the owner type.
        /// </summary>
        public static readonly DependencyProperty TagsItemTemplateProperty = DependencyProperty.Register("TagsItemTemplate", typeof(DataTemplate), typeof(TagsDropOutControl), new PropertyMetadata(default(DataTemplate)));
        public DataTemplate TagsItemTemplate
        {
            get => (DataTemplate)GetValue(TagsItemTemplateProperty);
            set => SetValue(TagsItemTemplateProperty, value);
        }


        static TagsDropOutControl()
        {
            oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();
        }

        public TagsDropOutControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// isLoaded pairs Loaded with Unloaded, so the input handlers are attached once per load
        /// cycle even if Loaded fires again. IsTagPopupOpen mirrors TagsListPopup.IsOpen.
        /// </summary>
        private bool isLoaded;
        private bool IsTagPopupOpen;
        private int UpdateTagsListDebounce = 0;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes sure a collection exists even when the control is locked or already loaded, so
            // later additions always have a target.
            if (TagsItemSourse == null)
                TagsItemSourse = new ObservableCollection<TagsModelRpc>();
            // While the interceptor reports Locked, nothing is hooked or decrypted and isLoaded
            // stays false. A later Loaded can therefore run the setup once the lock is released.
            if (!isLoaded && !oSActionInterceptor.Locked)
            {
                EmailRawInput.TextChanged += EmailRawInput_TextChanged;
                EmailRawInput.LostFocus += EmailRawInput_LostFocus;
                EmailRawInput.MouseEnter += ReadyToImportTextBox_MouseEnter;
                EmailRawInput.MouseLeave += ReadyToImportTextBox_MouseLeave;
                // Return is handled on PreviewKeyDown, so the key is caught before the TextBox
                // processes it.
                EmailRawInput.PreviewKeyDown += TagsDropOutControl_PreviewKeyUp;
                try
                {
                    // Any failure in decryption, JSON parsing or conversion is swallowed by the
                    // catch below and leaves the tag list as it was. isLoaded is still set
                    // afterwards, so the load is not retried.
                    string decryptedResult = SimpleIoc.Default.GetInstance<CryptoService>().DecryptEncodedString(Payload, uuid);
                    if (decryptedResult != null)
                    {
                        JObject payload = JObject.Parse(decryptedResult);
                        payload.Value<List<TagsModelRpc>>("tags");
                        ObservableCollection<TagsModelRpc> collection = new ObservableCollection<TagsModelRpc>();

                        // Only the top-level property named components that has a tags entry is
                        // used. The payload is parsed again to pull that array out as text, and
                        // each element is converted to TagsModelRpc. Elements whose Tag is null or
                        // empty are skipped. Each kept tag is rebuilt with a colour derived from
                        // its name and with the record's ids.
                        foreach (var item in payload)
                        {
                            if (item.Key == "components" && item.Value["tags"] != null)
                            {
                                var test = JObject.Parse(decryptedResult).Value<JObject>("components").Property("tags").Value.ToString();
                                var jtokens = JArray.Parse(test);
                                var targetTags = jtokens.ToObject<List<TagsModelRpc>>();
                                foreach (var tagsCollection in targetTags)
                                {
                                    if (!tagsCollection.Tag.IsNullOrEmpty())
                                        collection.Add(new TagsModelRpc()
                                        {
                                            Tag = tagsCollection.Tag,
                                            TagIconColor = TagsToBrush.GetTagIconFromName(tagsCollection.Tag),
                                            RecordUUId = recordType?.RecordUUID, VaultUUId = recordType?.RpcRecord.VaultUUID
                                        });
                                }
                            }
                        }
                        // An empty result leaves the existing collection in place rather than
                        // replacing it. A non-empty one is assigned, which triggers
                        // OnTagsItemSourseChanged to subscribe each item.
                        if (collection.Count != 0)
                            TagsItemSourse = collection;
                    }
                }
                catch (Exception) { }
                isLoaded = true;
            }
        }

        /// <summary>
        /// Runs on PreviewKeyDown despite its name. Return commits the typed text as tags and marks
        /// the key handled so the TextBox does not process it.
        /// </summary>
        private void TagsDropOutControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                ParseEmailInput();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches the handlers attached on load, closes the popup and drops the tag collection.
        /// Because the collection is dropped, the next Loaded creates a fresh one and reads the
        /// tags from Payload again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                EmailRawInput.TextChanged -= EmailRawInput_TextChanged;
                EmailRawInput.LostFocus -= EmailRawInput_LostFocus;
                EmailRawInput.MouseEnter -= ReadyToImportTextBox_MouseEnter;
                EmailRawInput.MouseLeave -= ReadyToImportTextBox_MouseLeave;
                TagsItemSourse = null;
                isLoaded = false;
                TagsListPopup.IsOpen = false;
                IsTagPopupOpen = false;
            }
        }

        /// <summary>
        /// Input of 256 characters or more is ignored entirely, with no filter refresh, no parsing
        /// and no change to the popup.
        /// </summary>
        private void EmailRawInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EmailRawInput.Text.Length < 256)
            {
                // Started without awaiting, so the refresh runs alongside the suggestion building
                // below.
                RenewTagFilterCollection();
                // Typing or pasting a comma commits the pieces at once. For example, "work,home"
                // adds two tags. ParseEmailInput clears the box, which raises TextChanged again
                // with empty text and closes the popup.
                if (EmailRawInput.Text.Contains(","))
                    ParseEmailInput();

                if (EmailRawInput.Text.Length > 0)
                {
                    var syncService = SimpleIoc.Default.GetInstance<SyncService>();
                    var currentTagsCollectionToShow = new ObservableCollection<TagsModelRpc>();

                    // Suggestions are case-sensitive substring matches against the vault-wide
                    // list, with repeated names dropped. For example, typing "or" with the vault
                    // tags work, Work and work yields work and Work.
                    foreach (var item in syncService.VaultTagsList)
                    {
                        if (item.Tag.Contains(EmailRawInput.Text))
                        {
                            if (currentTagsCollectionToShow.Count == 0)
                            {
                                currentTagsCollectionToShow.Add(new TagsModelRpc()
                                {
                                    Tag = item.Tag,
                                    TagIconColor = TagsToBrush.GetTagIconFromName(item.Tag),
                                    RecordUUId = recordType?.RecordUUID, VaultUUId = recordType?.RpcRecord.VaultUUID
                                });
                            }
                            else
                            {
                                if (currentTagsCollectionToShow.All(j => j.Tag != item.Tag))
                                currentTagsCollectionToShow.Add(new TagsModelRpc()
                                {
                                    Tag = item.Tag,
                                    TagIconColor = TagsToBrush.GetTagIconFromName(item.Tag),
                                    RecordUUId = recordType?.RecordUUID,
                                    VaultUUId = recordType?.RpcRecord.VaultUUID
                                });
                            }
                        }
                    }
                    // The popup is refreshed only for fewer than 100 matches. With 100 or more,
                    // the previous list and popup state stay as they were.
                    if (currentTagsCollectionToShow.Count < 100)
                    {
                        Tags_ItemList.ItemsSource = currentTagsCollectionToShow;
                        TagsListPopup.IsOpen = true;
                        IsTagPopupOpen = true;

                    }
                }
                else
                {
                    TagsListPopup.IsOpen = false;
                    IsTagPopupOpen = false;
                }

            }


        }

        /// <summary>
        /// Leaving the box commits whatever was typed and hides the suggestions.
        /// </summary>
        private void EmailRawInput_LostFocus(object sender, RoutedEventArgs e)
        {
            ParseEmailInput();
            TagsListPopup.IsOpen = false;
        }

        /// <summary>
        /// Splits the text on commas, trims spaces from each piece, and adds the pieces that are
        /// non-blank and not already in TagsItemSourse by exact, case-sensitive name. For example,
        /// "a, b,,a , " gives a and b once each: Where drops the empty piece, the Trim check drops
        /// the blank one, and "a " matches the a already added. Afterwards both popup flags are
        /// reset and the box is cleared. At 256 characters or more nothing happens.
        /// </summary>
        private void ParseEmailInput()
        {
            if (EmailRawInput.Text.Length < 256)
            {
                if (TagsItemSourse == null)
                    TagsItemSourse = new ObservableCollection<TagsModelRpc>();
                foreach (var item in EmailRawInput.Text
                    .Split(',')
                    .Where(cur => !string.IsNullOrEmpty(cur)))
                {
                    // The duplicate check compares the trimmed piece, so " b" is recognised
                    // as an existing "b".
                    if (item.Trim().Length != 0 && !TagsItemSourse.Any(i => i.Tag == item.Trim(' ')))
                    {
                        var tagNew = new TagsModelRpc
                        {
                            Tag = item.TrimEnd(' ').TrimStart(' '),
                            TagIconColor = TagsToBrush.GetTagIconFromName(item),
                            RecordUUId = recordType?.RecordUUID,
                            VaultUUId = recordType?.RpcRecord.VaultUUID
                        };
                        // Items added here are hooked directly, because OnTagsItemSourseChanged
                        // runs only when the whole collection is replaced.
                        tagNew.PropertyChanged += InviteItem_PropertyChanged;
                        tagNew.PropertyChanged += TagFilterItem_PropertyChanged;
                        var syncService = SimpleIoc.Default.GetInstance<SyncService>();
                        TagsItemSourse.Add(tagNew);
                    }
                }
                TagsListPopup.IsOpen = false;
                IsTagPopupOpen = false;
                EmailRawInput.Text = "";
            }
        }

        /// <summary>
        /// Editing a tag to blank or whitespace removes it from the list. Any property change on a
        /// tracked tag also closes the suggestion popup.
        /// </summary>
        private void InviteItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is TagsModelRpc item && string.IsNullOrWhiteSpace(item.Tag))
            {
                TagsItemSourse?.Remove(item);
            }
            TagsListPopup.IsOpen = false;
            IsTagPopupOpen = false;
        }
        private void TagFilterItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Any failure in the refresh is caught
        /// here and triggers Debugger.Break instead of reaching the TextChanged handler.
        /// </summary>
        private async void RenewTagFilterCollection()
        {
            try
            {
                var messanger = SimpleIoc.Default.GetInstance<IMessenger>();
                var rpcExtended = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();

                var externalserivce = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                await externalserivce.OnRefreshRecordTagsFromPayload(recordType, this);
            }
            catch (Exception)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// True while the pointer is over EmailRawInput, as set by its MouseEnter and MouseLeave
        /// handlers.
        /// </summary>
        private bool isMouseOverListBoxItemtextBox = false;
        /// <summary>
        /// A click elsewhere in the tag area moves the caret to the end of the input and focuses
        /// it. The event is marked handled so the clicked element does not take focus. Clicks on
        /// the text box itself pass through normally.
        /// </summary>
        private void WrapTextBoxesItemControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isMouseOverListBoxItemtextBox) {
                EmailRawInput.CaretIndex = EmailRawInput.Text.Length;
                EmailRawInput.Focus();
                e.Handled = true;
            }
        }
        private void ReadyToImportTextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            isMouseOverListBoxItemtextBox = true;
        }

        private void ReadyToImportTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseOverListBoxItemtextBox = false;
        }

        /// <summary>
        /// Clicking a suggestion replaces the typed text with that tag and commits it at once. The
        /// sender's DataContext must be a TagsModelRpc. Setting Text first raises TextChanged,
        /// which rebuilds the suggestions before ParseEmailInput adds the tag and clears the box.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as Button).DataContext as TagsModelRpc;
            EmailRawInput.Text = item.Tag;
            ParseEmailInput();
        }
    }
}
