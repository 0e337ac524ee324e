/*
 * Drives the screen that replaces the master password using a recovery key. The password boxes and
 * the rule checklist behave as on the creation screen. Initialize attaches them, the first box
 * re-validates on each change, the confirm box only reports whether it is non-empty, and leaving
 * the Master part detaches them and clears the rules and the key. The key comes from the bound
 * RecoveryKey property or from a text file read by GetRecoveryKeyFileCommand, which cuts out the
 * text between a begin and an end marker. InternalSaveMasterPassCommand validates the input,
 * refreshes the key chain, passes the password and key to CryptoService, shows a new recovery
 * dialog and reports completion.
 */
using Flurl.Http;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public class MasterPassRecoveryViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by Initialize and nulled when the Master part is left. The handlers and the save
        /// command use it without a null check.
        /// </summary>
        private PasswordBox passwordBox;
        private PasswordBox passwordBoxConfirm;
        private IShellNavigationService shellNavigationService;
        private readonly CryptoService cryptoService;
        private readonly AccountService accountService;
        private readonly IRequestUIService requestUIService;
        private readonly IBlurRequestUIService blurRequestUIService;

        private bool isRequesting;
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        /// <summary>
        /// Filled either by typing through the binding or from a file. It is passed unchanged to
        /// StartProcessingRecovery and reset to null when the Master part is left.
        /// </summary>
        private string recoveryKey;
        public string RecoveryKey
        {
            get => recoveryKey;
            set => Set(ref recoveryKey, value);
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
        
        public MasterPassRecoveryViewModel(IShellNavigationService shellNavigationService, 
            CryptoService cryptoService, AccountService accountService, IRequestUIService requestUIService, 
            IBlurRequestUIService blurRequestUIService)
        {
            this.shellNavigationService = shellNavigationService;
            this.cryptoService = cryptoService;
            this.accountService = accountService;
            this.requestUIService = requestUIService;
            this.blurRequestUIService = blurRequestUIService;

            this.shellNavigationService.PartChanged += ShellNavigationService_PartChanged;
        }

        public void Initialize(PasswordBox passwordBox, PasswordBox passwordBoxConfirm)
        {
            this.passwordBox = passwordBox;
            this.passwordBoxConfirm = passwordBoxConfirm;

            passwordBox.PasswordChanged += ProcessPassword;
            passwordBoxConfirm.PasswordChanged += ProcessPasswordConfirm;

            // A fresh rule set is built on each Initialize, since leaving the Master part nulls
            // it. NotChanged keeps every rule neutral until the first keystroke.
            PassValidationRules = MultipleValidationHelper.CreateMultipleValidationFields();
            foreach (var field in PassValidationRules)
            {
                field.ValidationStatus = ValidationStatus.NotChanged;
            }
        }

        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Besides detaching the boxes, this drops the recovery key, so a later visit starts
            // with an empty field.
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
                RecoveryKey = null;
            }
        }

        private void ProcessPassword(object sender, System.Windows.RoutedEventArgs e)
        {
            // The decoded characters exist only in this pinned array, so the garbage collector
            // cannot relocate and copy them before finally zeroes the buffer and frees the pin.
            char[] encodedPasswordUTF8Array = null;
            GCHandle encodedPasswordUTF8Pin = new GCHandle();
            try
            {
                using (var securePassword = passwordBox.SecurePassword)
                using (var disposablePassword = new DisposableString(securePassword, false))
                {
                    encodedPasswordUTF8Array = Encoding.UTF8.GetChars(disposablePassword.EncodedBytes);
                    encodedPasswordUTF8Pin = GCHandle.Alloc(encodedPasswordUTF8Array, GCHandleType.Pinned);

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

        private void ProcessPasswordConfirm(object sender, System.Windows.RoutedEventArgs e)
        {
            using (var securePassword = passwordBoxConfirm.SecurePassword)
            {
                // Only emptiness is recorded here. The confirm box is handed to
                // BeforeRequestValidation when saving.
                IsPasswordConfNotEmpty = securePassword.Length > 0;
            }
        }
        
        /// <summary>
        /// A new fire-and-forget RelayCommand is built on each read, so
        /// InternalSaveMasterPassCommand handles its own errors.
        /// </summary>
        public RelayCommand SaveMasterPassCommand => new RelayCommand(async () => await InternalSaveMasterPassCommand());

        public async Task InternalSaveMasterPassCommand()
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

                    // On a failed check the busy flag and the blur were never set, so the early
                    // return needs no UI reset. Finally still wipes and unpins the buffer.
                    if (!await MultipleValidationHelper.BeforeRequestValidation(passwordUTF8Array, passwordBoxConfirm))
                    {
                        return;
                    }

                    IsRequesting = true;
                    blurRequestUIService.StartRequestUIUpdate("");

                    // The key chain is refreshed before the recovery attempt, as on the unlock
                    // screen.
                    await cryptoService.UpdateKeyChainTask(true);

                    // A false result becomes a plain Exception. The general catch reports it as
                    // BaseError because it is not a Flurl failure.
                    if (!await cryptoService.StartProcessingRecovery(disposablePassword.Password, RecoveryKey))
                    {
                        throw new Exception();
                    }

                    // Both calls run inside the using blocks, so the password wrappers are
                    // disposed only after the dialog closes and MasterFinished returns.
                    await ShowRecoveryCreateDialog();
                    accountService.MasterFinished();
                }
            }
            catch (CryptoException cryptoException)
            {
                // A rejected key may arrive as incorrect_password or as unknown_error, and both
                // show WrongRecoveryKey with the numeric code. already_exists has its own message,
                // anything else shows BaseError, and every branch lifts the blur.
                if (cryptoException.StatusCode == StatusCode.incorrect_password
                    || cryptoException.StatusCode == StatusCode.unknown_error)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.WrongRecoveryKey, (int)cryptoException.StatusCode);
                }
                else if (cryptoException.StatusCode == StatusCode.already_exists)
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
                IsRequesting = false;
            }
        }
        
        /// <summary>
        /// Shows the dialog that follows a successful recovery. The method only awaits it and reads
        /// no result.
        /// </summary>
        private async Task ShowRecoveryCreateDialog()
        {
            var recoveryDialog = new Views.RecoveryCreateDialog();
            await recoveryDialog.ShowAsync();
        }

        public RelayCommand GetRecoveryKeyFileCommand => new RelayCommand(async () =>
        {
            try
            {
                // Only the busy flag is set while the file dialog is open. No blur is started, so
                // the catch below ends just the request UI.
                IsRequesting = true;

                string filePath = await FileDialogAsyncHelper
                    .ObtainTheFile(".txt", "txt files (*.txt)|*.txt");
                
                // A cancelled dialog yields null or empty. Returning inside try still runs
                // finally, which clears the busy flag.
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                string fileText = File.ReadAllText(filePath);

                // 28 is the length of the begin marker, so prefixIndex is the first character
                // after it. Example: for "X-----BEGIN RECOVERY KEY-----\nABC\n-----END RECOVERY
                // KEY-----", the begin marker is at 1, prefixIndex is 29 and the end marker is at
                // 34. Substring(29, 5) gives "\nABC\n", which is trimmed to "ABC".
                int prefixIndex = fileText.IndexOf("-----BEGIN RECOVERY KEY-----") + 28;
                int suffixIndex = fileText.IndexOf("-----END RECOVERY KEY-----");

                // Assigning the empty string first means the next assignment differs from the
                // stored value whenever the key is non-empty. Set therefore raises a change
                // notification even when the same key is loaded twice.
                RecoveryKey = "";
                RecoveryKey = fileText.Substring(prefixIndex, suffixIndex - prefixIndex)
                    .Trim('\r', '\n');
            }
            catch (Exception ex)
            {
                // Reading the file or cutting out the key can throw, for example when a missing
                // end marker gives Substring a negative length. Such errors land in the BaseError
                // branch.
                if (ex is FlurlHttpException || ex.InnerException is FlurlHttpException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
            }
            finally
            {
                IsRequesting = false;
            }
        });

        /// <summary>
        /// Returns to the unlock screen without saving.
        /// </summary>
        public RelayCommand CloseCommand => new RelayCommand(() => shellNavigationService.Navigate<MasterPassEnterViewModel>());
    }
}
