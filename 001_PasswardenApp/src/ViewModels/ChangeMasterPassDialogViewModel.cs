/*
 * Runs the dialog that changes the master password from three password boxes supplied by the view.
 * The constructor wires each box's PasswordChanged event: the new-password box drives the live
 * rule list in PassValidationRules, and the other two only set emptiness flags for binding.
 * SaveCommand runs InternalSave, which refreshes the crypto key chain, decodes both passwords,
 * validates them, then asks CryptoService to change the password. On success it shows the
 * recovery-creation dialog and closes this one. Every error path reports through
 * IRequestUIService, and every temporary plaintext char array is wiped in finally blocks.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public class ChangeMasterPassDialogViewModel : ViewModelBase
    {
        // Data fields
        private DialogBase dialog;
        /// <summary>
        /// Password boxes are owned by the view; the view model only reads SecurePassword from them
        /// and subscribes to their change events.
        /// </summary>
        private PasswordBox oldPasswordBox;
        private PasswordBox newPasswordBox;
        private PasswordBox newPasswordBoxConfirm;

        // Services
        private IRequestUIService requestUIService;
        /// <summary>
        /// Resolved as the concrete CryptoService from SimpleIoc, so a registration under that
        /// exact type must exist before the dialog is built.
        /// </summary>
        private CryptoService cryptoService;

        // States
        private bool isRequesting;
        /// <summary>
        /// Set to true just before the crypto request and reset in InternalSave's finally block, so
        /// it also drops back to false after a validation failure that never reached the request.
        /// </summary>
        public bool IsRequesting
        {
            get { return isRequesting; }
            set
            {
                Set(ref isRequesting, value);
            }
        }

        private bool isCurPassNotEmpty;
        /// <summary>
        /// Tracks only whether the current-password box has any characters; it does not check the
        /// value.
        /// </summary>
        public bool IsCurPassNotEmpty
        {
            get { return isCurPassNotEmpty; }
            set
            {
                Set(ref isCurPassNotEmpty, value);
            }
        }

        private bool isPasswordConfNotEmpty;
        /// <summary>
        /// Tracks only whether the confirmation box is non-empty; matching against the new password
        /// is left to the pre-request validation in InternalSave.
        /// </summary>
        public bool IsPasswordConfNotEmpty
        {
            get { return isPasswordConfNotEmpty; }
            set
            {
                Set(ref isPasswordConfNotEmpty, value);
            }
        }

        private ObservableCollection<MultipleValidationField> passValidationRules;
        /// <summary>
        /// Each rule is checked against the new password on every keystroke by ProcessPassword.
        /// </summary>
        public ObservableCollection<MultipleValidationField> PassValidationRules
        {
            get { return passValidationRules; }
            set
            {
                Set(ref passValidationRules, value);
            }
        }

        /// <summary>
        /// The boxes must be non-null, because the constructor subscribes to their events right
        /// away.
        /// </summary>
        public ChangeMasterPassDialogViewModel(DialogBase dialog, PasswordBox oldPasswordBox, PasswordBox newPasswordBox, PasswordBox newPasswordBoxConfirm)
        {
            // Init services
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();

            this.dialog = dialog;
            this.oldPasswordBox = oldPasswordBox;
            this.newPasswordBox = newPasswordBox;
            this.newPasswordBoxConfirm = newPasswordBoxConfirm;

            oldPasswordBox.PasswordChanged += ProcessOldPassword;
            newPasswordBox.PasswordChanged += ProcessPassword;
            newPasswordBoxConfirm.PasswordChanged += ProcessPasswordConfirm;

            // Rules start as NotChanged so none shows as passed or failed until the user first
            // types a new password.
            PassValidationRules = MultipleValidationHelper.CreateMultipleValidationFields();
            foreach (var field in PassValidationRules)
                field.ValidationStatus = ValidationStatus.NotChanged;
        }

        #region FIELDS VALIDATION
        /// <summary>
        /// Re-runs every validation rule on each change of the new password. The SecurePassword
        /// copy is decoded from UTF-8 bytes into a char array for the rules. That array is pinned
        /// so the garbage collector cannot relocate it before the finally block overwrites it with
        /// '\0' and frees the handle.
        /// </summary>
        private void ProcessPassword(object sender, RoutedEventArgs e)
        {
            char[] chars = null;
            GCHandle passHandle = new GCHandle();

            try
            {
                using (var password = newPasswordBox.SecurePassword)
                using (var disposableString = new DisposableString(password, false))
                {
                    chars = Encoding.UTF8.GetChars(disposableString.EncodedBytes);
                    passHandle = GCHandle.Alloc(chars, GCHandleType.Pinned);

                    foreach (var field in PassValidationRules)
                        field.Validate(chars);
                }
            }
            finally
            {
                if (chars != null)
                    for (int i = 0; i < chars.Length; i++)
                        chars[i] = '\0';

                if (passHandle.IsAllocated)
                    passHandle.Free();
            }
        }

        private void ProcessPasswordConfirm(object sender, RoutedEventArgs e)
        {
            using (var password = newPasswordBoxConfirm.SecurePassword)
            {
                IsPasswordConfNotEmpty = password.Length > 0;
            }
        }

        private void ProcessOldPassword(object sender, RoutedEventArgs e)
        {
            using (var password = oldPasswordBox.SecurePassword)
            {
                IsCurPassNotEmpty = password.Length > 0;
            }
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Each read of the property returns a new RelayCommand. The async lambda is
        /// fire-and-forget, so InternalSave must not let exceptions escape, which its catch-all
        /// blocks ensure.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(async () => await InternalSave());
            }
        }

        /// <summary>
        /// The key chain is refreshed before any password is read, and an exception there lands in
        /// the same catch blocks as the request itself. The old password is decoded first and the
        /// new one inside it, so both pinned arrays exist while validation and the request run.
        /// Returning on failed validation still passes through finally, which wipes the arrays and
        /// clears IsRequesting. In that case StartRequestUIUpdate was never called.
        /// </summary>
        public async Task InternalSave()
        {
            char[] newPasswordUTF8Array = null;
            GCHandle encodedNewPasswordUTF8Pin = new GCHandle();
            char[] oldPasswordUTF8Array = null;
            GCHandle encodedOldPasswordUTF8Pin = new GCHandle();

            try
            {
                bool successStatus = false;

                await cryptoService.UpdateServiceKeyChain();

                using (var oldSecurePassword = oldPasswordBox.SecurePassword)
                using (var oldPassDisposableString = new DisposableString(oldSecurePassword, true))
                {
                    oldPasswordUTF8Array = Encoding.UTF8.GetChars(oldPassDisposableString.EncodedBytes);
                    encodedOldPasswordUTF8Pin = GCHandle.Alloc(oldPasswordUTF8Array, GCHandleType.Pinned);

                    using (var newSecurePassword = newPasswordBox.SecurePassword)
                    using (var newPassDisposableString = new DisposableString(newSecurePassword, true))
                    {
                        newPasswordUTF8Array = Encoding.UTF8.GetChars(newPassDisposableString.EncodedBytes);
                        encodedNewPasswordUTF8Pin = GCHandle.Alloc(newPasswordUTF8Array, GCHandleType.Pinned);

                        // The helper receives the new and old passwords plus the confirmation box
                        // itself; on false the method returns without starting the request UI.
                        if (!await MultipleValidationHelper.BeforeRequestValidationChangePass(newPasswordUTF8Array, oldPasswordUTF8Array, newPasswordBoxConfirm))
                            return;


                        IsRequesting = true;

                        requestUIService.StartRequestUIUpdate();

                        // The raw Password values are handed to ChangeMasterPassword, not the
                        // decoded char arrays; the arrays serve only validation.
                        var newPassVector = newPassDisposableString.Password;
                        var oldPassVector = oldPassDisposableString.Password;
                            
                        successStatus = await cryptoService.ChangeMasterPassword(newPassVector, oldPassVector);
                    }
                }
                // A false result becomes a plain Exception, so it ends in the general catch below
                // and is reported as BaseError.
                if (!successStatus)
                    throw new Exception();

                // The request UI is ended before the recovery dialog is shown. This dialog closes
                // only after the recovery dialog's ShowAsync completes.
                await requestUIService.EndRequestUIUpdate();
                await ShowRecoveryCreateDialog();
                dialog.Close();
            }
            catch (CryptoException e)
            {
                // incorrect_password means the current password was rejected, and already_exists
                // maps to MasterPassExistError. Any other status code is reported as BaseError.
                if (e.StatusCode == StatusCode.incorrect_password)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.WrongMasterError, (int)e.StatusCode);
                }
                else if (e.StatusCode == StatusCode.already_exists)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.MasterPassExistError, (int)e.StatusCode);
                }
                else
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                return;
            }
            catch (Exception e)
            {
                // Network failures are recognised whether the FlurlHttpException is thrown
                // directly or wrapped one level as InnerException. A null InnerException simply
                // fails the type test.
                if (e is Flurl.Http.FlurlHttpException || e.InnerException is Flurl.Http.FlurlHttpException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                return;
            }
            finally
            {

                // Runs on success, on early return and on every error, so neither decoded password
                // outlives the call.
                if (newPasswordUTF8Array != null)
                    for (int i = 0; i < newPasswordUTF8Array.Length; i++)
                        newPasswordUTF8Array[i] = '\0';

                if (encodedNewPasswordUTF8Pin.IsAllocated)
                    encodedNewPasswordUTF8Pin.Free();


                if (oldPasswordUTF8Array != null)
                    for (int i = 0; i < oldPasswordUTF8Array.Length; i++)
                        oldPasswordUTF8Array[i] = '\0';
                                            
                if (encodedOldPasswordUTF8Pin.IsAllocated)
                    encodedOldPasswordUTF8Pin.Free();
                
                IsRequesting = false;
            }
        }

        private async Task ShowRecoveryCreateDialog()
        {
            var dialog = new RecoveryCreateDialog();
            await dialog.ShowAsync();
        }

        /// <summary>
        /// Closes the dialog without contacting CryptoService.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() => {
                    dialog.Close();
                });
            }
        }
        #endregion
    }
}
