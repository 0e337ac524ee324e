/*
 * Backs the screen that unlocks an existing master password. Initialize attaches the PasswordBox
 * and loads the number of remaining attempts from settings, and the change handler only enables
 * entry once the box is non-empty. InternalEnterMasterPassCommand refreshes the key chain, hands
 * the password to CryptoService and reports completion to AccountService. Each wrong password
 * lowers the stored count, reaching zero logs the account out, and leaving the Master navigation
 * part restores the stored count to 5. Logging out by hand goes through a confirmation dialog.
 */
using Flurl.Http;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Properties;
using Passwarden.App.Views;
using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public class MasterPassEnterViewModel : ViewModelBase
    {
        private ILogger Logger => MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<MasterPassEnterViewModel>();
        
        private PasswordBox passwordBox;
        private IShellNavigationService shellNavigationService;
        private readonly CryptoService cryptoService;
        private readonly AccountService accountService;
        private readonly IRequestUIService requestUIService;
        private readonly IBlurRequestUIService blurRequestUIService;
        private readonly ISettings settings;

        private bool isRequesting;
        public bool IsRequesting
        {
            get { return isRequesting; }
            set { Set(ref isRequesting, value); }
        }

        private bool isAllValid;
        public bool IsAllValid
        {
            get { return isAllValid; }
            set { Set(ref isAllValid, value); }
        }

        /// <summary>
        /// Attempts left before a forced logout, starting at 5. Initialize loads this backing field
        /// without writing to settings, while the property below is used for every change.
        /// </summary>
        private int tryEnterMasterPassCount = 0;

        /// <summary>
        /// Every assignment is written through to settings, so the remaining count is kept outside
        /// this instance.
        /// </summary>
        private int TryEnterMasterPassCount
        {
            get { return tryEnterMasterPassCount; }
            set
            {
                tryEnterMasterPassCount = value;
                settings.Set("tryEnterMasterPassCount", tryEnterMasterPassCount);
            }
        }

        public MasterPassEnterViewModel(IShellNavigationService shellNavigationService, 
            CryptoService cryptoService, AccountService accountService, IRequestUIService requestUIService, 
            IBlurRequestUIService blurRequestUIService, ISettings settings)
        {
            this.shellNavigationService = shellNavigationService;
            this.cryptoService = cryptoService;
            this.accountService = accountService;
            this.requestUIService = requestUIService;
            this.blurRequestUIService = blurRequestUIService;
            this.settings = settings;

            this.shellNavigationService.PartChanged += ShellNavigationService_PartChanged;
        }

        public void Initialize(PasswordBox passwordBox)
        {
            // A missing or zero value is reset to 5. Zero is what remains after a forced logout,
            // so the next visit starts with a full allowance.
            if (settings.Get<object>("tryEnterMasterPassCount") == null || settings.Get<int>("tryEnterMasterPassCount") == 0)
            {
                settings.Set("tryEnterMasterPassCount", 5);
            }
            tryEnterMasterPassCount = settings.Get<int>("tryEnterMasterPassCount");

            this.passwordBox = passwordBox;
            this.passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            IsAllValid = false;
        }

        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Only the stored value is reset here. The field keeps its old number until Initialize
            // reads settings again.
            if (prevPart == ShellNavigationPart.Master)
            {
                if (passwordBox != null)
                {
                    passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                    passwordBox = null;
                }
                settings.Set("tryEnterMasterPassCount", 5);
            }
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Enables the enter command as soon as anything is typed. No rules are checked at this
            // step.
            IsAllValid = passwordBox.SecurePassword.Length != 0;
        }

        public RelayCommand EnterMasterPassCommand => new RelayCommand(async () => await InternalEnterMasterPassCommand());

        public async Task InternalEnterMasterPassCommand()
        {
            try
            {
                IsRequesting = true;
                blurRequestUIService.StartRequestUIUpdate("");

                // The key chain is refreshed before the password is read. Navigating away from the
                // Master part during this await nulls passwordBox, so the check below lifts the
                // blur and leaves, and finally clears the busy flag.
                await cryptoService.UpdateKeyChainTask(true);
                
                if (passwordBox == null)
                {
                    blurRequestUIService.EndRequestUIUpdate();
                    return;
                }

                using (var securePassword = passwordBox.SecurePassword)
                using (var disposableString = new DisposableString(securePassword, true))
                {
                    var password = disposableString.Password;
                    cryptoService.StartProcessingMaster(ref password);
                }
                await cryptoService.UpdateServiceKeyChain();
                await accountService.MasterFinished();
            }
            catch (CryptoException cryptoException)
            {
                // Worked example with 5 attempts left: four wrong entries leave 1 stored and show
                // WrongMasterError each time. The fifth brings the count to 0, logs out and ends
                // the request UI with a null message. Any other crypto status shows BaseError.
                if (cryptoException.StatusCode == StatusCode.incorrect_password)
                {
                    TryEnterMasterPassCount--;
                    if (TryEnterMasterPassCount == 0)
                    {
                        await accountService.LogoutAsync();
                        await requestUIService.EndRequestUIUpdate(null);
                    }
                    else
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.WrongMasterError, (int)cryptoException.StatusCode);
                    }
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
                blurRequestUIService.EndRequestUIUpdate();
            }
            catch (Exception)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                blurRequestUIService.EndRequestUIUpdate();
            }
            finally
            {
                IsRequesting = false;
            }
        }

        public RelayCommand ChangeAccountCommand => new RelayCommand(async () => await ChangeAccountCommandInternal());

        /// <summary>
        /// Opens the screen where a new master password is set from a recovery key.
        /// </summary>
        public RelayCommand ToMasterPassRecoveryPage => new RelayCommand(() => shellNavigationService.Navigate<MasterPassRecoveryViewModel>());
        
        private async Task ChangeAccountCommandInternal()
        {

            var modalDialog = new ModalDialog(
                "LOG_OUT".GetLocalizedString(),
                "LOG_OUT_TEXT".GetLocalizedString(),
                "LOG_OUT".GetLocalizedString()
                );

            await modalDialog.ShowAsync();
            
            // Only an explicit true result logs out. A null ResultObject, or a Result of false or
            // null, leaves the session as it is.
            if (modalDialog.ResultObject is { Result: true })
            {
                await accountService.LogoutAsync();
            }
        }
    }
}
