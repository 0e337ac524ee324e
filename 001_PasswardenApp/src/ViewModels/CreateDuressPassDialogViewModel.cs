/*
 * Runs a two-step wizard, driven by a HorizontalStepper, that creates a duress password and then
 * shares selected vaults with it. Step 0 validates the password and calls StartCreateMaster with
 * true. Step 1 passes the chosen vault UUIDs and permission masks to ShareVaultsToParanoid. The
 * constructor lists candidate vaults, but InitializePasswordBoxes must be called before the
 * password step works, because the handlers and CreateDuressPassStep read the boxes it stores.
 * curStep and the stepper advance together in InternalNextCommand. When the stepper has no further
 * step, the dialog closes and its close animation triggers the recovery dialog. Cancelling drops
 * the paranoid key chain.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public class CreateDuressPassDialogViewModel : ViewModelBase
    {
        // Data fields
        private DialogBase dialog;
        /// <summary>
        /// Step() advances the visual stepper; a false return is what InternalNextCommand treats as
        /// the end of the wizard.
        /// </summary>
        private HorizontalStepper stepper;
        private IVaultsService vaultsService;
        private CryptoService cryptoService;
        private IRequestUIService requestUIService;
        private IMessenger messenger;
        private PasswordBox passwordBox;
        private PasswordBox passwordBoxConfirm;

        /// <summary>
        /// Each access asks the log manager again and returns the logger registered under
        /// CryptoService's type, not this class's.
        /// </summary>
        private static ILogger Logger
        {
            get { return LogManagerFactory.DefaultLogManager.GetLogger<CryptoService>(); }
        }

        // States
        private int curStep;
        /// <summary>
        /// curStep holds 0 for the password step and 1 for the vault step. It is incremented after
        /// every Next that passes its step's checks, including the final one that closes the
        /// dialog.
        /// </summary>
        private bool isNextEnabled;
        /// <summary>
        /// Gates the Next button; both password-related setters recompute it only while curStep is
        /// 0.
        /// </summary>
        public bool IsNextEnabled
        {
            get { return isNextEnabled; }
            set
            {
                Set(ref isNextEnabled, value);
            }
        }

        private bool isRequesting;
        public bool IsRequesting
        {
            get { return isRequesting; }
            set
            {
                Set(ref isRequesting, value);
            }
        }

        private bool isParanoidPassValid;
        /// <summary>
        /// Next is enabled on step 0 only when this flag and the confirmation flag are both true.
        /// For example, valid = true with an empty confirmation gives false, and typing one
        /// confirmation character makes it true.
        /// </summary>
        public bool IsParanoidPassValid
        {
            get { return isParanoidPassValid; }
            set
            {
                Set(ref isParanoidPassValid, value);
                if (curStep == 0)
                {
                    IsNextEnabled = value && IsPasswordConfNotEmpty;
                }
            }
        }
        private bool isPasswordConfNotEmpty;
        public bool IsPasswordConfNotEmpty
        {
            get { return isPasswordConfNotEmpty; }
            set
            {
                Set(ref isPasswordConfNotEmpty, value);
                if (curStep == 0)
                {
                    IsNextEnabled = value && IsParanoidPassValid;
                }
            }
        }

        private ObservableCollection<SelectedVaultName> vaults;
        public ObservableCollection<SelectedVaultName> Vaults
        {
            get { return vaults; }
            set
            {
                Set(ref vaults, value);
            }
        }

        private ObservableCollection<MultipleValidationField> passValidationRules;
        public ObservableCollection<MultipleValidationField> PassValidationRules
        {
            get { return passValidationRules; }
            set
            {
                Set(ref passValidationRules, value);
            }
        }


        public CreateDuressPassDialogViewModel(DialogBase dialog, HorizontalStepper stepper)
        {
            this.dialog = dialog;
            this.stepper = stepper;

            cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();

            Vaults = new ObservableCollection<SelectedVaultName>();
            // Personal vaults and any vault whose Removed value is non-zero are left out. Each
            // remaining vault carries its permission mask, which is later sent unchanged to the
            // share request.
            foreach (var vault in vaultsService.Vaults)
            {
                if (vault.RpcVault.IsPersonal || vault.RpcVault.Removed != 0)
                    continue;

                var viewModel = new SelectedVaultName
                {
                    Name = vault.Name,
                    VaultUUID = vault.VaultUUID,
                    Permission = vault.RpcVault.AccountVault.PermissonMask
                };
                Vaults.Add(viewModel);
            }

            // Rules start as NotChanged so nothing is marked until the first keystroke in the
            // password box.
            PassValidationRules = MultipleValidationHelper.CreateMultipleValidationFields();
            foreach (var field in PassValidationRules)
                field.ValidationStatus = ValidationStatus.NotChanged;
        }

        /// <summary>
        /// Stores the boxes for later reads and subscribes the change handlers. Calling it twice
        /// would subscribe the handlers again on the new boxes without unsubscribing the old ones.
        /// </summary>
        public void InitializePasswordBoxes(PasswordBox newPasswordBox, PasswordBox newPasswordBoxConfirm)
        {
            passwordBox = newPasswordBox;
            passwordBoxConfirm = newPasswordBoxConfirm;

            newPasswordBox.PasswordChanged += ProcessPassword;
            newPasswordBoxConfirm.PasswordChanged += ProcessPasswordConfirm;
        }

        #region FIELDS VALIDATION
        /// <summary>
        /// Same pattern as the other password dialogs: decode the SecurePassword's UTF-8 bytes to
        /// chars, pin them, run every rule, then wipe the array with '\0' and free the pin in
        /// finally.
        /// </summary>
        private void ProcessPassword(object sender, System.Windows.RoutedEventArgs e)
        {
            char[] chars = null;
            GCHandle passHandle = new GCHandle();

            try
            {
                using (var password = passwordBox.SecurePassword)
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

        private void ProcessPasswordConfirm(object sender, System.Windows.RoutedEventArgs e)
        {
            using (var password = passwordBoxConfirm.SecurePassword)
            {
                IsPasswordConfNotEmpty = password.Length > 0;
            }
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Dropping the paranoid key chain discards anything StartCreateMaster built before the
        /// dialog closes.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() => {
                    cryptoService.DropParanoidKeyChain();
                    dialog.Close();
                });
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(async () => await InternalNextCommand());
            }
        }

        /// <summary>
        /// Step 0 advances only if the duress password was created; on failure curStep stays 0 so
        /// Next retries creation. Step 1 attempts sharing only when the list has at least one
        /// vault; with an empty list it moves straight on.
        /// </summary>
        public async Task InternalNextCommand()
        {
            if (curStep == 0)
            {
                if (!await CreateDuressPassStep())
                    return;

                IsNextEnabled = true;
            }
            else if (curStep == 1 && Vaults.Count >= 1)
            {
                if (!await ShareVaultsToDuress())
                    return;
            }

            // When the stepper cannot advance, the dialog closes. The handler is declared as null
            // first so the lambda can refer to itself and unsubscribe on its first run, which
            // makes the recovery dialog and the AppDeactivatingTimer message happen only once.
            if (!stepper.Step())
            {
                Action onAfterClosedAnimation = null;
                onAfterClosedAnimation = async () => {
                    dialog.AfterClosedAnimation -= onAfterClosedAnimation;
                    var recoveryDialog = new RecoveryCreateDialog();
                    await recoveryDialog.ShowAsync();
                    messenger.SendEx(AppMessages.AppDeactivatingTimer);
                };
                dialog.AfterClosedAnimation += onAfterClosedAnimation;

                dialog.Close();
            }
            curStep++;
        }

        /// <summary>
        /// Returns true only when validation passed and StartCreateMaster reported success.
        /// Validation failure, a false result and every exception return false, and the caller then
        /// stays on step 0.
        /// </summary>
        private async Task<bool> CreateDuressPassStep()
        {
            char[] passwordUTF8Array = null;
            GCHandle encodedPasswordUTF8Pin = new GCHandle();

            try
            {
                using (var securePassword = passwordBox.SecurePassword)
                using (var disposableString = new DisposableString(securePassword, true))
                {
                    passwordUTF8Array = Encoding.UTF8.GetChars(disposableString.EncodedBytes);
                    encodedPasswordUTF8Pin = GCHandle.Alloc(passwordUTF8Array, GCHandleType.Pinned);

                    if (!await MultipleValidationHelper.BeforeRequestValidation(passwordUTF8Array, passwordBoxConfirm))
                        return false;

                    IsRequesting = true;
                    IsNextEnabled = false;

                    requestUIService.StartRequestUIUpdate();

                    var passVector = disposableString.Password;
                    // The true argument is passed with the raw password vector; a false result is
                    // turned into an exception so it is reported as BaseError.
                    if (!await cryptoService.StartCreateMaster(passVector, true))
                        throw new Exception();

                    await requestUIService.EndRequestUIUpdate();
                    return true;
                }
            }
            catch (CryptoException e)
            {

                if (e.StatusCode == StatusCode.incorrect_password)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.WrongMasterError, (int)e.StatusCode);
                }
                else if (e.StatusCode == StatusCode.already_exists)
                {
                    // already_exists is shown as PanicSameAsMasterError here, unlike the
                    // master-password change, where the same code means the password already
                    // exists.
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.PanicSameAsMasterError, (int)e.StatusCode);
                }
                else
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                return false;
            }
            catch (Exception e)
            {
                if (e is Flurl.Http.FlurlHttpException || e.InnerException is Flurl.Http.FlurlHttpException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                return false;
            }
            finally
            {
                // The finally block always wipes and unpins the decoded password. It re-enables
                // Next even after a failure, so the user can correct the input and retry.
                if (passwordUTF8Array != null)
                    for (int i = 0; i < passwordUTF8Array.Length; i++)
                        passwordUTF8Array[i] = '\0';

                if (encodedPasswordUTF8Pin.IsAllocated)
                    encodedPasswordUTF8Pin.Free();

                IsRequesting = false;
                IsNextEnabled = true;
            }
        }

        /// <summary>
        /// Having no vault selected counts as success without any request, so the wizard still
        /// advances to its close.
        /// </summary>
        private async Task<bool> ShareVaultsToDuress()
        {
            try
            {
                if (!vaults.Any(i => i.IsSelected))
                    return true;

                IsRequesting = true;

                requestUIService.StartRequestUIUpdate();

                // Builds (VaultUUID, Permission) tuples from the selected vaults in list order;
                // the positional index supplied by Select is not used in the tuple.
                var vaultPermArray = vaults.Where(i => i.IsSelected).Select((j, Index) => (j.VaultUUID, j.Permission)).ToArray();

                // A selected vault with a null or empty UUID aborts the share before any request.
                // The thrown Exception is caught below, logged and reported as BaseError.
                if (vaultPermArray == null || vaultPermArray.Any(i => string.IsNullOrEmpty(i.Item1)))
                    throw new Exception("catched");

                if (!await cryptoService.ShareVaultsToParanoid(vaultPermArray))
                    throw new Exception("3211");

                await requestUIService.EndRequestUIUpdate();
                return true;
            }
            catch (CryptoException e)
            {
                // Every CryptoException here is logged and shown as BaseError, whatever its status
                // code.
                Logger.Error("1",e);
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                return false;
            }
            catch (Exception e)
            {
                if (e is Flurl.Http.FlurlHttpException || e.InnerException is Flurl.Http.FlurlHttpException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                {
                    Logger.Error("2", e);
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
                return false;
            }
            finally
            {
                // Runs after both success and failure, so Next is usable again on the vault step
                // after an error.
                IsRequesting = false;
                IsNextEnabled = true;
            }
        }
        #endregion
    }
}
