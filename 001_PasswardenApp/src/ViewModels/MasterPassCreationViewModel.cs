/*
 * Drives the screen where a new master password is created. Initialize attaches two PasswordBox
 * controls: each change in the first re-runs the password rules, and the confirm box only reports
 * whether it is non-empty. CreateMasterPassCommand runs InternalCreateMasterPass, which validates
 * the input, asks CryptoService to create the master, shows the recovery dialog and then reports
 * completion to AccountService. Leaving the Master navigation part detaches both boxes and drops
 * the rules, so Initialize must run again before the handlers or the command are used. Plaintext
 * copies of the password are held in pinned char arrays and zeroed in finally blocks.
 */
using Flurl.Http;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Properties;
using Passwarden.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public class MasterPassCreationViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by Initialize and nulled when the Master part is left. ProcessPassword and
        /// InternalCreateMasterPass use it without a null check, so they rely on Initialize having
        /// run.
        /// </summary>
        private PasswordBox passwordBox;
        private PasswordBox passwordBoxConfirm;
        private readonly CryptoService cryptoService;
        private readonly AccountService accountService;
        private readonly IRequestUIService requestUIService;
        private readonly IBlurRequestUIService blurRequestUIService;
        private readonly IMessenger messenger;

        private bool isRequesting;
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        private bool isPasswordConfNotEmpty;
        public bool IsPasswordConfNotEmpty
        {
            get => isPasswordConfNotEmpty;
            set => Set(ref isPasswordConfNotEmpty, value);
        }

        private ObservableCollection<MultipleValidationField> passValidationRules;
        public ObservableCollection<MultipleValidationField> PassValidationRules
        {
            get => passValidationRules;
            set => Set(ref passValidationRules, value);
        }

        public MasterPassCreationViewModel(IShellNavigationService shellNavigationService,
            CryptoService cryptoService, AccountService accountService, IRequestUIService requestUIService, 
            IBlurRequestUIService blurRequestUIService, IMessenger messenger)
        {
            this.cryptoService = cryptoService;
            this.accountService = accountService;
            this.requestUIService = requestUIService;
            this.blurRequestUIService = blurRequestUIService;
            this.messenger = messenger;

            // This handler is subscribed once for the lifetime of the view model. The PasswordBox
            // handlers are attached on each Initialize call, and this handler is what removes
            // them.
            shellNavigationService.PartChanged += ShellNavigationService_PartChanged;
        }

        public void Initialize(PasswordBox passwordBox, PasswordBox passwordBoxConfirm)
        {
            this.passwordBox = passwordBox;
            this.passwordBoxConfirm = passwordBoxConfirm;

            passwordBox.PasswordChanged += ProcessPassword;
            passwordBoxConfirm.PasswordChanged += ProcessPasswordConfirm;

            // A fresh rule set is built on every Initialize because leaving the Master part sets
            // it to null. Each rule starts as NotChanged so that none shows a pass or fail before
            // the user types.
            PassValidationRules = MultipleValidationHelper.CreateMultipleValidationFields();
            foreach (var field in PassValidationRules)
            {
                field.ValidationStatus = ValidationStatus.NotChanged;
            }
        }

        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Only leaving the Master part matters here, and curPart is not consulted.
            // Unsubscribing and nulling the boxes stops handlers from firing for controls that are
            // no longer shown, so a later Initialize starts with no subscriptions.
            if (prevPart == ShellNavigationPart.Master)
            {
                if (passwordBox != null)
                {
                    passwordBox.PasswordChanged -= ProcessPassword;
                    passwordBox = null;
                }
                if (passwordBoxConfirm != null)
                {
                    passwordBoxConfirm.PasswordChanged -= ProcessPasswordConfirm;
                    passwordBoxConfirm = null;
                }
                PassValidationRules = null;
            }
        }

        private void ProcessPassword(object sender, RoutedEventArgs e)
        {
            // The decoded characters exist only in this array. It is pinned so the garbage
            // collector cannot move it and leave copies behind, and it is zeroed in finally
            // whether or not validation throws.
            char[] encodedPasswordUTF8Array = null;
            GCHandle encodedPasswordUTF8Pin = new GCHandle();
            try
            {
                using (var securePassword = passwordBox.SecurePassword)
                using (var disposablePassword = new DisposableString(securePassword, false))
                {
                    encodedPasswordUTF8Array = Encoding.UTF8.GetChars(disposablePassword.EncodedBytes);
                    encodedPasswordUTF8Pin = GCHandle.Alloc(encodedPasswordUTF8Array, GCHandleType.Pinned);

                    // Each rule is given the same decoded buffer before that buffer is wiped.
                    foreach (var field in PassValidationRules)
                    {
                        field.Validate(encodedPasswordUTF8Array);
                    }
                }

            }
            finally
            {
                if (encodedPasswordUTF8Array != null)
                {
                    Array.Clear(encodedPasswordUTF8Array, 0, encodedPasswordUTF8Array.Length);
                }
                if (encodedPasswordUTF8Pin.IsAllocated)
                {
                    encodedPasswordUTF8Pin.Free();
                }
            }
        }
        
        private void ProcessPasswordConfirm(object sender, RoutedEventArgs e)
        {
            using (var securePassword = passwordBoxConfirm.SecurePassword)
            {
                // Only emptiness is tracked here. The confirm box itself is handed to
                // BeforeRequestValidation when the command runs.
                IsPasswordConfNotEmpty = securePassword.Length > 0;
            }
        }

        /// <summary>
        /// A new RelayCommand is built on each read of this property. The async lambda is
        /// fire-and-forget, so InternalCreateMasterPass handles its own errors.
        /// </summary>
        public RelayCommand CreateMasterPassCommand => new RelayCommand(async () => await InternalCreateMasterPass());

        public async Task InternalCreateMasterPass()
        {
            char[] passwordUTF8Array = null;
            GCHandle encodedPasswordUTF8Pin = new GCHandle();
            try
            {
                using (var securePassword = passwordBox.SecurePassword)
                using (var disposablePassword = new DisposableString(securePassword, true))
                {
                    passwordUTF8Array = Encoding.UTF8.GetChars(disposablePassword.EncodedBytes);
                    encodedPasswordUTF8Pin = GCHandle.Alloc(passwordUTF8Array, GCHandleType.Pinned);

                    // On a failed check the method returns before the busy flag and the blur are
                    // set. Finally still wipes and unpins the buffer and sets IsRequesting to
                    // false.
                    if (!await MultipleValidationHelper.BeforeRequestValidation(passwordUTF8Array, passwordBoxConfirm))
                    {
                        return;
                    }

                    IsRequesting = true;
                    blurRequestUIService.StartRequestUIUpdate("");

                    // A false result becomes a plain Exception so that it reaches the general
                    // catch. Because it is not a Flurl failure, that catch reports BaseError.
                    if (!await cryptoService.StartCreateMaster(disposablePassword.Password, false))
                    {
                        throw new Exception();
                    }
                }

                // The recovery dialog is shown only after creation succeeded and after the
                // password wrappers above have been disposed. MasterFinished runs once the dialog
                // has closed.
                var recoveryDialog = new RecoveryCreateDialog();
                await recoveryDialog.ShowAsync();

                accountService.MasterFinished();
            }
            catch (CryptoException cryptoException)
            {
                // An already_exists status gets its own message together with the numeric code,
                // and any other crypto status falls back to BaseError. Both paths then lift the
                // blur that was started before the request.
                if (cryptoException.StatusCode == StatusCode.already_exists)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.MasterPassExistError, (int)cryptoException.StatusCode);
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
                blurRequestUIService.EndRequestUIUpdate();
            }
            catch (Exception ex)
            {
                // A Flurl failure thrown directly, or carried as the inner exception, counts as a
                // connection error. Anything else is reported as BaseError.
                if (ex is FlurlHttpException || ex.InnerException is FlurlHttpException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
                blurRequestUIService.EndRequestUIUpdate();
            }
            finally
            {
                if (passwordUTF8Array != null)
                {
                    Array.Clear(passwordUTF8Array, 0, passwordUTF8Array.Length);
                }
                if (encodedPasswordUTF8Pin.IsAllocated)
                {
                    encodedPasswordUTF8Pin.Free();
                }
                // Cleared on every exit path, including the early return after failed validation.
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Logs out immediately, with no confirmation step.
        /// </summary>
        public RelayCommand ChangeAccountCommand => new RelayCommand(async () => await accountService.LogoutAsync());
    }
}
