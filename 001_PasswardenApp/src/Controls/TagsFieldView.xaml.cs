/*
 * Hosts an editable list of tag items as a WPF user control whose collection, input text, flags
 * and item template are supplied through dependency properties. On Loaded it creates an empty
 * collection if none is set, then marks itself loaded unless the shared OSActionInterceptor
 * reports Locked. On Unloaded a loaded control clears only a collection that has no binding. Any
 * item whose Tag is edited to blank text is dropped from the collection, and text selection inside
 * the item text boxes is collapsed as soon as it appears.
 */
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.ViewModels;
using RpcClientExtended.DataObjects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using Passwarden.App.AppServices;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// Interaction logic for TagsFieldView.xaml
    /// </summary>
    public partial class TagsFieldView : UserControl
    {
        #region Properties
        public string Payload { get; set; }
        public string uuid { get; set; }
        public RecordType recordType { get; set; }
        #endregion

        #region BindingProperty

        /// <summary>
        /// Defaults to null and registers a change callback; a control that receives no value gets
        /// a fresh empty collection in UserControl_Loaded.
        /// </summary>
        public static readonly DependencyProperty TagsViewItemSourseProperty =
           DependencyProperty.Register(nameof(TagsViewItemSourse), typeof(ObservableCollection<TagsModelRpc>), typeof(TagsFieldView), new FrameworkPropertyMetadata(null, OnTagsViewItemSourseChanged));

        public ObservableCollection<TagsModelRpc> TagsViewItemSourse
        {
            get => (ObservableCollection<TagsModelRpc>)GetValue(TagsViewItemSourseProperty);
            set
            {
                SetValue(TagsViewItemSourseProperty, value);
            }
        }

        static void OnTagsViewItemSourseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = d as TagsFieldView;
            if (_this != null)
            {
                var ols = _this.TagsViewItemSourse;

            }
        }

        /// <summary>
        /// Binds two-way by default, so a binding in markup writes typed text back to its source
        /// without stating Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty =
           DependencyProperty.Register(nameof(InputText), typeof(string), typeof(TagsFieldView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string InputText
        {
            get { return (string)GetValue(InputTextProperty); }
            set { SetValue(InputTextProperty, value); }
        }

        /// <summary>
        /// This flag and IsVisibleTagEnabled both default to false until markup or a binding sets
        /// them.
        /// </summary>
        public static readonly DependencyProperty IsInviteEnabledProperty =
         DependencyProperty.Register(nameof(IsInviteEnabled), typeof(bool), typeof(TagsFieldView), new PropertyMetadata(false));
        public bool IsInviteEnabled
        {
            get => (bool)GetValue(IsInviteEnabledProperty);
            set
            {
                SetValue(IsInviteEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty IsVisibleTagEnabledProperty =
         DependencyProperty.Register(nameof(IsVisibleTagEnabled), typeof(bool), typeof(TagsFieldView), new PropertyMetadata(false));
        public bool IsVisibleTagEnabled
        {
            get => (bool)GetValue(IsVisibleTagEnabledProperty);
            set
            {
                SetValue(IsVisibleTagEnabledProperty, value);
            }
        }

        /// <summary>
        /// Null by default; it holds the DataTemplate supplied for each tag item.
        /// </summary>
        public static readonly DependencyProperty TagsViewItemTemplateProperty =
           DependencyProperty.Register(nameof(TagsViewItemTemplate), typeof(DataTemplate), typeof(TagsFieldView), new PropertyMetadata(null));
        public DataTemplate TagsViewItemTemplate
        {
            get => (DataTemplate)GetValue(TagsViewItemTemplateProperty);
            set
            {
                SetValue(TagsViewItemTemplateProperty, value);

            }
        }

        #endregion
        #region Local Var
        /// <summary>
        /// Becomes true only after a Loaded that ran while the interceptor was unlocked, and it
        /// decides whether Unloaded releases the list.
        /// </summary>
        private bool isLoaded = false;
        int UpdateTagsListDebounce = 0;
        bool isMouseOverListBoxItemtextBox = false;

        #endregion
        public TagsFieldView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so it is resolved from SimpleIoc once, when the type is first initialized, and
        /// shared by every instance; OSActionInterceptor must already be registered in the
        /// container by then.
        /// </summary>
        private static OSActionInterceptor oSActionInterceptor = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<OSActionInterceptor>();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, even when the control is already loaded or the interceptor is
            // locked, so the collection is never null after loading.
            if (TagsViewItemSourse is null)
            {
                TagsViewItemSourse = new ObservableCollection<TagsModelRpc>();
            }

            if (!isLoaded)
            {

                // While Locked, isLoaded stays false, so the next Loaded tries again and Unloaded
                // leaves the list alone.
                if (!oSActionInterceptor.Locked)
                {

                    isLoaded = true;  
                }
            }



        }

        /// <summary>
        /// Only a control that finished loading releases its list; clearing an unbound property drops the
        /// reference to the tags, and resetting the flag lets a later Loaded start over.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                if (BindingOperations.GetBindingExpressionBase(this, TagsViewItemSourseProperty) == null)
                {
                    TagsViewItemSourse = null;
                }
                isLoaded = false;
            }

        }

        private void EmailRawInput_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void EmailRawInput_LostFocus(object sender, RoutedEventArgs e)
        {
            ParseEmailInput();
        }

        private void ParseEmailInput()
        {

        }

        /// <summary>
        /// Reacts to a change on a tag item: a sender that is not a TagsModelRpc is ignored, and an
        /// item whose Tag is null, empty or whitespace such as "  " is removed from the current
        /// collection.
        /// </summary>
        private void InviteItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TagsModelRpc item = sender as TagsModelRpc;
            if (item != null)
            {
                if (string.IsNullOrWhiteSpace(item.Tag))
                {
                    // The null-conditional call covers the case where Unloaded has already set the
                    // collection to null.
                    TagsViewItemSourse?.Remove(item);
                }


            }
        }

        private void WrapTextBoxesItemControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void ReadyToImportTextBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Stays true only while the pointer is over one of these text boxes; MouseLeave resets
            // it.
            isMouseOverListBoxItemtextBox = true;
        }

        private void ReadyToImportTextBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isMouseOverListBoxItemtextBox = false;
        }

        /// <summary>
        /// Marks the event handled so it goes no further, and resets any non-zero SelectionLength
        /// to 0, leaving the caret where it is but showing no highlighted text.
        /// </summary>
        private void ReadyToImportTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                e.Handled = true;
                if ((sender as TextBox).SelectionLength != 0)
                    (sender as TextBox).SelectionLength = 0;
            }
        }
    }
}
