// Plain stand-in for the sign-in UI library's pages and their host, as code-only WPF controls.
// The host shows the page UAMPageModel navigates to, a loader while a request runs and errors in a
// dialog; each page binds its fields to its model and calls the model's callbacks from its buttons.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using UAM_WPF.Models;

namespace UAM_WPF
{
    internal sealed class FuncConverter : IValueConverter
    {
        private readonly Func<object, object> convert;

        public FuncConverter(Func<object, object> convert)
        {
            this.convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The page host the shell shows; its model is the UAMPageModel it is navigated with.</summary>
    public class UAMPageContainer : UserControl
    {
        /// <summary>Texts of the error codes that come without a message.</summary>
        private static readonly Dictionary<int, string> CodeTexts = new Dictionary<int, string> { [9301] = "The e-mail address is not valid." };

        public void OnNavigated(object param)
        {
            var model = (UAMPageModel)param;
            DataContext = model;
            model.ShowDialogExceptionCallback = ShowErrors;
            SetBinding(BackgroundProperty, new Binding(nameof(model.Theme)) { Converter = new FuncConverter(t => (UAMTheme)t == UAMTheme.Dark ? Brushes.Black : Brushes.White) });
            SetBinding(ForegroundProperty, new Binding(nameof(model.Theme)) { Converter = new FuncConverter(t => (UAMTheme)t == UAMTheme.Dark ? Brushes.White : Brushes.Black) });

            var loader = new ProgressBar { IsIndeterminate = true, Height = 4 };
            loader.SetBinding(VisibilityProperty, new Binding("Shared.IsRequesting") { Converter = new BooleanToVisibilityConverter() });
            var page = new ContentControl();
            page.SetBinding(ContentProperty, nameof(model.Content));
            page.SetBinding(IsEnabledProperty, new Binding("Shared.IsRequesting") { Converter = new FuncConverter(v => !(bool)v) });
            var support = UAMPage.Link("Contact support", () => model.Shared?.CreateSupportMailFunc?.Invoke());
            DockPanel.SetDock(loader, Dock.Top);
            DockPanel.SetDock(support, Dock.Bottom);
            Content = new DockPanel { Children = { loader, support, page } };

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                Loaded -= loaded;
                model.PageLoadedAction?.Invoke();
            };
            Loaded += loaded;
        }

        /// <summary>The shell tells its pages apart by this name.</summary>
        public override string ToString()
        {
            return GetType().FullName;
        }

        private static Task ShowErrors(List<DialogExcetpionItem> items)
        {
            var text = string.Join("\n", items.Select(i => i.Message ?? (CodeTexts.TryGetValue(i.Code, out var t) ? t : "Error " + i.Code)));
            return new SimpleUserDialog("Error", text, "OK", null).ShowAsync();
        }
    }

    /// <summary>A sign-in page: Build lays out its fields and buttons; errors show under them.</summary>
    public abstract class UAMPage : UserControl
    {
        private readonly TextBlock error = new TextBlock { Foreground = Brushes.IndianRed, TextWrapping = TextWrapping.Wrap };
        private object model;

        /// <summary>The field of a page that takes a code.</summary>
        protected readonly TextBox Code = new TextBox();

        protected UAMPage()
        {
            Loaded += (s, e) =>
            {
                if (Model is PageModelBase page && page.Shared != null)
                {
                    page.Shared.ShowPageExceptionCallback = ShowError;
                }
            };
        }

        public UAMPageModel Host { get; internal set; }

        public object Model
        {
            get { return model; }
            set
            {
                model = value;
                DataContext = value;
                var panel = new StackPanel { Margin = new Thickness(24), MaxWidth = 400 };
                Build(panel);
                panel.Children.Add(error);
                Content = panel;
            }
        }

        protected abstract void Build(StackPanel panel);

        private void ShowError(string message, bool clearInput)
        {
            error.Text = message;
            if (clearInput)
            {
                Code.Clear();
            }
        }

        protected static TextBlock Label(string text)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 2) };
        }

        protected static T Bind<T>(T element, DependencyProperty property, string path, Func<object, object> convert = null) where T : FrameworkElement
        {
            element.SetBinding(property, new Binding(path)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = convert == null ? null : new FuncConverter(convert),
            });
            return element;
        }

        /// <summary>Shown when the bound value equals state.</summary>
        protected static T ShownWhen<T>(T element, string path, object state) where T : FrameworkElement
        {
            return Bind(element, VisibilityProperty, path, v => Equals(v, state) ? Visibility.Visible : Visibility.Collapsed);
        }

        protected static TextBox Field(string path)
        {
            return Bind(new TextBox(), TextBox.TextProperty, path);
        }

        protected static CheckBox Check(string text, string path)
        {
            return Bind(new CheckBox { Content = text, Margin = new Thickness(0, 8, 0, 0) }, ToggleButton.IsCheckedProperty, path);
        }

        /// <summary>A password box that writes the shared password.</summary>
        protected static PasswordBox Secret(UAMSharedModel shared)
        {
            var box = new PasswordBox();
            box.PasswordChanged += (s, e) => shared.Password = box.Password;
            return box;
        }

        protected static Button Button(string text, Func<Task> run)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 8, 0, 0) };
            button.Click += async (s, e) => await (run() ?? Task.CompletedTask);
            return button;
        }

        internal static Button Link(string text, Action run)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 4, 0, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
            button.Click += (s, e) => run();
            return button;
        }

        protected Button BackTo(BackInfo back)
        {
            return Link("Back", () => Host.Navigate(back.ContentType, back.Param));
        }

        protected Button Back(Action<string> navigateToBack)
        {
            return Link("Back", () => navigateToBack?.Invoke(GetType().FullName));
        }

        /// <summary>The terms text, with its links.</summary>
        protected static TextBlock Terms(IEnumerable<PolicyItemBase> items)
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
            foreach (var item in items ?? Enumerable.Empty<PolicyItemBase>())
            {
                if (item is PolicyItem linked && linked.Link != null)
                {
                    var link = new Hyperlink(new Run(item.Text)) { NavigateUri = linked.Link };
                    link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
                    text.Inlines.Add(link);
                }
                else
                {
                    text.Inlines.Add(new Run(item.Text));
                }
            }
            return text;
        }
    }

    public class OnBoardingPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (OnBoardingModel)Model;
            foreach (var item in m.ItemsSource ?? new List<OnBoardingItem>())
            {
                panel.Children.Add(new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { new Image { Source = item.Icon, Width = 32, Height = 32 }, Label(item.Text) },
                });
            }
            panel.Children.Add(Link("Sign in", () => m.NavigateToLoginAction?.Invoke()));
            panel.Children.Add(Link("Create an account", () => m.NavigateToCreateAccountAction?.Invoke()));
        }
    }

    /// <summary>Asks for the address; the app then opens the page that fits the account.</summary>
    public class LoginPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (LoginModel)Model;
            panel.Children.Add(Label("E-mail"));
            panel.Children.Add(Field("Shared.Email"));
            panel.Children.Add(Button("Continue", () => m.StartFunc?.Invoke()));
            panel.Children.Add(Button("Sign in with Google", () => m.SocialLoginFunc?.Invoke(SocialLoginType.Google)));
            panel.Children.Add(Button("Sign in with Facebook", () => m.SocialLoginFunc?.Invoke(SocialLoginType.Facebook)));
            panel.Children.Add(Link("Create an account", () => m.NavigateToCreateAccountAction?.Invoke()));
        }
    }

    /// <summary>The password of an account that has one.</summary>
    public class PasswordConfirmPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (LoginModel)Model;
            panel.Children.Add(Bind(Label(""), TextBlock.TextProperty, "Shared.Email"));
            panel.Children.Add(Label("Password"));
            panel.Children.Add(Secret(m.Shared));
            panel.Children.Add(Check("Remember me", nameof(m.IsRememberMe)));
            panel.Children.Add(Button("Sign in", () => m.LoginFunc?.Invoke()));
            panel.Children.Add(Button("Mail me a one-time code", () => m.LoginWithoutPasswordFunc?.Invoke()));
            panel.Children.Add(Link("Forgot your password?", () => m.NavigateToPassRecoveryAction?.Invoke()));
            panel.Children.Add(Back(m.NavigateToBackAction));
        }
    }

    public class RegistrationPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (RegModel)Model;
            panel.Children.Add(Label("E-mail"));
            panel.Children.Add(Field("Shared.Email"));
            panel.Children.Add(Terms(m.Terms));
            panel.Children.Add(Check("Mail me news and offers", nameof(m.IsWantToReceiveMail)));
            panel.Children.Add(Button("Create an account", () => m.CreateAccountFunc?.Invoke()));
            panel.Children.Add(Button("Sign up with Google", () => m.SocialLoginFunc?.Invoke(SocialLoginType.Google)));
            panel.Children.Add(Button("Sign up with Facebook", () => m.SocialLoginFunc?.Invoke(SocialLoginType.Facebook)));
            panel.Children.Add(Link("I have an account", () => m.NavigateToLoginAction?.Invoke()));
            panel.Children.Add(Back(m.NavigateToBackAction));
        }
    }

    /// <summary>Agrees to the terms for an account made from a social sign-in; asks for the address when the network gave none.</summary>
    public class SocialRegConfirmationPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (SocialRegModel)Model;
            panel.Children.Add(ShownWhen(Label("E-mail"), nameof(m.IsEmailNeeded), true));
            panel.Children.Add(ShownWhen(Field(nameof(m.Email)), nameof(m.IsEmailNeeded), true));
            panel.Children.Add(Terms(m.Terms));
            panel.Children.Add(Check("Mail me news and offers", nameof(m.IsWantToReceiveMail)));
            panel.Children.Add(Button("Create an account", () => m.ConfirmSocialRegFunc?.Invoke()));
            panel.Children.Add(Back(m.NavigateToBackAction));
        }
    }

    /// <summary>A page that takes a mailed code; leaving it runs the model's UnloadedAction.</summary>
    public abstract class CodePage : UAMPage
    {
        protected CodePage()
        {
            Unloaded += (s, e) => (Model as CodeModelBase)?.UnloadedAction?.Invoke();
        }

        protected void AddCode(StackPanel panel, CodeModelBase m)
        {
            panel.Children.Add(Bind(Label(""), TextBlock.TextProperty, "Shared.Email", v => "Enter the code mailed to " + v));
            panel.Children.Add(Code);
            panel.Children.Add(Button("Confirm", () => m.VerificateEmailFunc?.Invoke(Code.Text)));
        }
    }

    public class RegConfirmationPage : CodePage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (RegConfirmationModel)Model;
            AddCode(panel, m);
            panel.Children.Add(Bind(Button("Mail the code again", () => m.ResendEmailApproveFunc?.Invoke()), IsEnabledProperty, nameof(m.IsResendMailsLeft)));
            panel.Children.Add(ShownWhen(Bind(Label(""), TextBlock.TextProperty, nameof(m.SecondsInResendMailBlock), v => $"Mail again in {v} s"), nameof(m.IsResendMailsLeft), false));
            panel.Children.Add(ShownWhen(Label("The server could not be reached."), nameof(m.RegConfPageState), RegConfPageState.ConnectionError));
            panel.Children.Add(BackTo(m.BackInfo));
        }
    }

    public class OneTimePasswordConfimationPage : CodePage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (OneTimePasswordModel)Model;
            AddCode(panel, m);
            panel.Children.Add(Button("Mail the code again", () => m.ResendEmailApproveFunc?.Invoke()));
            panel.Children.Add(Back(m.NavigateToBackAction));
        }
    }

    public class PasswordRecoveryPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (RecoveryModel)Model;
            panel.Children.Add(Label("E-mail"));
            panel.Children.Add(Field("Shared.Email"));
            panel.Children.Add(Button("Mail me a recovery link", () => m.PassRecoveryFunc?.Invoke()));
            panel.Children.Add(ShownWhen(Label("The recovery mail is on its way."), nameof(m.RecoveryPageState), RecoveryPageState.Success));
            panel.Children.Add(Link("Sign in", () => m.NavigateToLoginAction?.Invoke()));
            panel.Children.Add(Link("Create an account", () => m.NavigateToCreateAccountAction?.Invoke()));
            panel.Children.Add(BackTo(m.BackInfo));
        }
    }

    /// <summary>The second-factor code, for the method in TFATypeItem.</summary>
    public class TFAPage : UAMPage
    {
        protected override void Build(StackPanel panel)
        {
            var m = (TFAModel)Model;
            panel.Children.Add(Bind(Label(""), TextBlock.TextProperty, "TFATypeItem.TFAType", v => "Enter the code from " +
                ((TFAType?)v == TFAType.SMS ? "the text message" : (TFAType?)v == TFAType.Email ? "the mail" : "the authenticator app")));
            panel.Children.Add(Code);
            panel.Children.Add(Button("Confirm", () => m.SubmitTFAKeyFunc?.Invoke(Code.Text)));
            panel.Children.Add(ShownWhen(Bind(Label(""), TextBlock.TextProperty, "TFATypeItem.SecondsInBlock", v => $"Blocked for {v} s"), "TFATypeItem.IsActive", false));
            var resend = Bind(Button("Mail the code again", () => m.ResendTFAEmailCodeFunc?.Invoke()), IsEnabledProperty, nameof(m.IsResendMailEnabled));
            panel.Children.Add(ShownWhen(resend, "TFATypeItem.TFAType", TFAType.Email));
            panel.Children.Add(ShownWhen(Bind(Label(""), TextBlock.TextProperty, nameof(m.SecondsInResendMailBlock), v => $"Mail again in {v} s"), nameof(m.IsResendMailsLeft), false));
            panel.Children.Add(BackTo(m.BackInfo));
        }
    }
}
