// Plain stand-in for the sign-in UI library's models. The app fills them with its callbacks; the
// pages show their values and call the callbacks from their fields and buttons. UAMPageModel is
// the page host's navigation: the page shown, the pages behind it and the host's back button.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UAM_WPF.Models
{
    public enum UAMTheme { Dark, Light }

    /// <summary>The values the server gives the methods in its two-factor status (1: app, 2: SMS, 3: e-mail).</summary>
    public enum TFAType { GoogleAuthenticator = 1, SMS = 2, Email = 3 }

    public enum SocialLoginType { Google, Facebook }

    public enum SocialLoginRegNeeded { Google, Facebook, FacebookWithEmail }

    public enum RegConfPageState { Intro, ConnectionError }

    public enum RecoveryPageState { Intro, Success }

    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }

    /// <summary>What every sign-in page shares: the address, the password and the request state.</summary>
    public class UAMSharedModel : ModelBase
    {
        private string email, password;
        private bool isRequesting, preventKSLoaderAnimation;

        public event Action EmailChanged;

        public string Email
        {
            get { return email; }
            set
            {
                if (Set(ref email, value))
                {
                    EmailChanged?.Invoke();
                }
            }
        }

        public string Password { get { return password; } set { Set(ref password, value); } }

        public bool IsRequesting { get { return isRequesting; } set { Set(ref isRequesting, value); } }

        public bool PreventKSLoaderAnimation { get { return preventKSLoaderAnimation; } set { Set(ref preventKSLoaderAnimation, value); } }

        /// <summary>True when the sign-in started from a mailed one-time code.</summary>
        public bool IsOneTime { get; set; }

        public Func<Task> CreateSupportMailFunc { get; set; }

        /// <summary>Set by the page shown: shows an error under its fields (message, clear the input).</summary>
        public Action<string, bool> ShowPageExceptionCallback { get; set; }
    }

    public abstract class PageModelBase : ModelBase
    {
        public UAMSharedModel Shared { get; set; }
    }

    public class UAMPageModel : PageModelBase
    {
        private readonly Stack<UAMPage> history = new Stack<UAMPage>();
        private UAMPage content;
        private UAMTheme theme;
        private Button backButton;

        public string LoaderPath { get; set; }

        public UAMTheme Theme { get { return theme; } set { Set(ref theme, value); } }

        /// <summary>Run by the page host once it has loaded: it opens the first page.</summary>
        public Action PageLoadedAction { get; set; }

        /// <summary>Set by the page host: shows errors in a dialog.</summary>
        public Func<List<DialogExcetpionItem>, Task> ShowDialogExceptionCallback { get; set; }

        /// <summary>The page shown, bound by the page host.</summary>
        public UAMPage Content { get { return content; } private set { Set(ref content, value); } }

        /// <summary>The full type name of the page shown, or null.</summary>
        public string GetOpenedContentType
        {
            get { return content?.GetType().FullName; }
        }

        /// <summary>The window's back button: it goes one page back, and shows only when there is one.</summary>
        public Button BackButton
        {
            get { return backButton; }
            set
            {
                backButton = value;
                if (value == null)
                {
                    return;
                }
                value.Click += (s, e) => GoBack();
                UpdateBackButton();
            }
        }

        public void Navigate<T>(object model) where T : UAMPage, new()
        {
            Navigate(typeof(T), model);
        }

        public void Navigate(Type pageType, object model)
        {
            var page = (UAMPage)Activator.CreateInstance(pageType);
            page.Host = this;
            page.Model = model;
            if (content != null)
            {
                history.Push(content);
            }
            Content = page;
            UpdateBackButton();
        }

        public void ClearNavigation()
        {
            history.Clear();
            UpdateBackButton();
        }

        public void GoBack()
        {
            if (history.Count == 0)
            {
                return;
            }
            Content = history.Pop();
            UpdateBackButton();
        }

        private void UpdateBackButton()
        {
            if (backButton != null)
            {
                backButton.Visibility = history.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>Where a page's back link leads: a page type and its model.</summary>
    public class BackInfo
    {
        public Type ContentType { get; set; }

        public object Param { get; set; }
    }

    public class OnBoardingItem
    {
        public ImageSource Icon { get; set; }

        public string Text { get; set; }
    }

    public class OnBoardingModel : PageModelBase
    {
        public List<OnBoardingItem> ItemsSource { get; set; }

        public Action NavigateToLoginAction { get; set; }

        public Action NavigateToCreateAccountAction { get; set; }
    }

    public class LoginModel : PageModelBase
    {
        public bool IsRememberMe { get; set; } = true;

        /// <summary>Run with the typed address: the app finds out how the account signs in.</summary>
        public Func<Task> StartFunc { get; set; }

        public Func<Task> LoginFunc { get; set; }

        public Func<Task> LoginWithoutPasswordFunc { get; set; }

        public Func<SocialLoginType, Task> SocialLoginFunc { get; set; }

        public Action NavigateToPassRecoveryAction { get; set; }

        public Action NavigateToCreateAccountAction { get; set; }

        public Action<string> NavigateToBackAction { get; set; }
    }

    /// <summary>Terms text: plain pieces, and linked ones (PolicyItem).</summary>
    public class PolicyItemBase
    {
        public string Text { get; set; }
    }

    public class PolicyItem : PolicyItemBase
    {
        public Uri Link { get; set; }
    }

    public class RegModel : PageModelBase
    {
        public bool IsWantToReceiveMail { get; set; }

        public List<PolicyItemBase> Terms { get; set; }

        public Func<Task> CreateAccountFunc { get; set; }

        public Func<SocialLoginType, Task> SocialLoginFunc { get; set; }

        public Action NavigateToLoginAction { get; set; }

        public Action<string> NavigateToBackAction { get; set; }
    }

    public class SocialRegModel : PageModelBase
    {
        private bool isEmailNeeded;

        public SocialLoginRegNeeded SocialLoginRegNeeded { get; set; }

        public bool IsEmailNeeded { get { return isEmailNeeded; } set { Set(ref isEmailNeeded, value); } }

        public string Email { get; set; }

        public bool IsWantToReceiveMail { get; set; }

        public List<PolicyItemBase> Terms { get; set; }

        public Func<Task> ConfirmSocialRegFunc { get; set; }

        public Action<string> NavigateToBackAction { get; set; }
    }

    /// <summary>A page that takes a mailed code: the code is handed to VerificateEmailFunc.</summary>
    public abstract class CodeModelBase : PageModelBase
    {
        public Func<string, Task> VerificateEmailFunc { get; set; }

        public Func<Task> ResendEmailApproveFunc { get; set; }

        /// <summary>Run when the page is left.</summary>
        public Action UnloadedAction { get; set; }
    }

    public class RegConfirmationModel : CodeModelBase
    {
        private bool isResendMailsLeft = true;
        private int secondsInResendMailBlock;
        private RegConfPageState regConfPageState;

        public BackInfo BackInfo { get; set; }

        public bool IsResendMailsLeft { get { return isResendMailsLeft; } set { Set(ref isResendMailsLeft, value); } }

        public int SecondsInResendMailBlock { get { return secondsInResendMailBlock; } set { Set(ref secondsInResendMailBlock, value); } }

        public RegConfPageState RegConfPageState { get { return regConfPageState; } set { Set(ref regConfPageState, value); } }
    }

    public class OneTimePasswordModel : CodeModelBase
    {
        public RegConfPageState RegConfirmationPageState { get; set; }

        /// <summary>The code last entered.</summary>
        public string VerificationCode { get; set; }

        public Action<string> NavigateToBackAction { get; set; }
    }

    public class TFATypeItem : ModelBase
    {
        private bool isActive;
        private int secondsInBlock;

        public TFAModel TFAModel { get; set; }

        public TFAType TFAType { get; set; }

        /// <summary>False while the method is blocked, for SecondsInBlock seconds.</summary>
        public bool IsActive { get { return isActive; } set { Set(ref isActive, value); } }

        public int SecondsInBlock { get { return secondsInBlock; } set { Set(ref secondsInBlock, value); } }
    }

    public class TFAModel : PageModelBase
    {
        private TFATypeItem tfaTypeItem;
        private bool isResendMailsLeft = true, isResendMailEnabled = true;
        private int secondsInResendMailBlock;

        public BackInfo BackInfo { get; set; }

        /// <summary>The method the code is asked for.</summary>
        public TFATypeItem TFATypeItem { get { return tfaTypeItem; } set { Set(ref tfaTypeItem, value); } }

        public ObservableCollection<TFATypeItem> TryTFATypeOptions { get; } = new ObservableCollection<TFATypeItem>();

        public ObservableCollection<TFATypeItem> NotActiveTFATypeOptions { get; } = new ObservableCollection<TFATypeItem>();

        public bool IsResendMailsLeft { get { return isResendMailsLeft; } set { Set(ref isResendMailsLeft, value); } }

        public bool IsResendMailEnabled { get { return isResendMailEnabled; } set { Set(ref isResendMailEnabled, value); } }

        public int SecondsInResendMailBlock { get { return secondsInResendMailBlock; } set { Set(ref secondsInResendMailBlock, value); } }

        public Func<string, Task> SubmitTFAKeyFunc { get; set; }

        public Func<Task> ResendTFAEmailCodeFunc { get; set; }
    }

    public class RecoveryModel : PageModelBase
    {
        private RecoveryPageState recoveryPageState;

        public BackInfo BackInfo { get; set; }

        public RecoveryPageState RecoveryPageState { get { return recoveryPageState; } set { Set(ref recoveryPageState, value); } }

        public Func<Task> PassRecoveryFunc { get; set; }

        public Action NavigateToLoginAction { get; set; }

        public Action NavigateToCreateAccountAction { get; set; }
    }

    /// <summary>One error to show: a code, and a message (null: the code's own text).</summary>
    public class DialogExcetpionItem
    {
        public DialogExcetpionItem(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }
    }

    public class DialogException : Exception
    {
        public DialogException(List<DialogExcetpionItem> items)
        {
            ExcetpionItems = items;
        }

        public List<DialogExcetpionItem> ExcetpionItems { get; }
    }
}
