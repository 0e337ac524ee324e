/*
 * Asks for the master password, derives the recovery key from it, and on success shows a
 * recovery-create dialog with that key. The dialog returns an int: 5 after a successful recreate,
 * otherwise the number of attempts left. That count comes in from the caller and drops by one on
 * each wrong password. Typing in the password box updates IsAllValid, and IsRequesting stays true
 * for the whole of each recreate attempt.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using NLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using static Passwarden.App.Models.Storage;
using Passwarden.App.Views;
using Polly;
using System;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Controls;
using LiteDB;
using System.Windows.Threading;

namespace Passwarden.App.ViewModels
{
    public class RecreateRecoveryDialogViewModel : ViewModelBase
    {
        private static readonly IRequestUIService requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
        private static readonly CryptoService cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
        private static readonly AccountService accountService = SimpleIoc.Default.GetInstance<AccountService>();

        private PasswordBox passwordBox;
        private DialogBaseT<int> dialog;
        /// <summary>
        /// The number of master password attempts left. It is decremented on incorrect_password and
        /// copied into dialog.ResultObject, so the caller can carry the tally forward.
        /// </summary>
        private int tryEnterMasterPassCount;
        private bool isRequesting;
        public bool IsRequesting { get => isRequesting; set => Set(ref isRequesting, value); }
        private bool isAllValid;
        public bool IsAllValid
        {
            get => isAllValid;
            set
            {
                Set(ref isAllValid, value);
            }
        }
        public RecreateRecoveryDialogViewModel(DialogBaseT<int> dialog, PasswordBox passwordBox, int tryEnterMasterPassCount)
        {
            this.tryEnterMasterPassCount = tryEnterMasterPassCount;
            this.dialog = dialog;
            this.passwordBox = passwordBox;
            // Subscribing here keeps IsAllValid in step with the box from the first keystroke
            // onward.
            this.passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The recreate action is valid only when the password is non-empty. The check reads
            // the length from SecurePassword instead of the plain-text Password property.
            IsAllValid = passwordBox.SecurePassword.Length > 0;
        }


        public RelayCommand RecreateRecoveryCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    await InternalRecreateRecoveryCommand();
                });
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Cancelling returns the current count, so attempts already used are not
                    // restored.
                    dialog.ResultObject = tryEnterMasterPassCount;
                    dialog.Close();
                });
            }
        }

        public async Task InternalRecreateRecoveryCommand()
        {
            try
            {
                IsRequesting = true;
                // The key chain is refreshed before the recovery key is derived from the master
                // password.
                await cryptoService.UpdateKeyChainTask();
                if (passwordBox == null)
                {
                     // With no password box, the request UI is ended with no message. The finally
                     // block still resets IsRequesting.
                     await requestUIService.EndRequestUIUpdate(null);
                    return;
                }
                string recoveryKey = "";
                // The plain-text password exists only inside these using blocks, for the length of
                // the derivation call.
                using (var ss = passwordBox.SecurePassword)
                {
                    using (DisposableString ds = new DisposableString(ss, true))
                    {
                        var password = ds.Password;
                        recoveryKey = cryptoService.GetRecoveryKeyFromMaster(password);
                    }
                }

                if (string.IsNullOrEmpty(recoveryKey))
                {
                    // An empty derived key is turned into an unknown_error CryptoException, so it
                    // lands in the base-error branch below.
                    throw new CryptoException("crypto error", StatusCode.unknown_error);
                }

                var rec = new RecoveryCreateDialog(recoveryKey);
              
                await rec.ShowAsync();
                // This is set only after the nested dialog has been closed, and 5 tells the caller
                // the recreate succeeded.
                dialog.ResultObject = 5;
                dialog.Close();
            }
            catch (CryptoException ex)
            {
                // Example starting at 3 attempts: a wrong password leaves 2 and shows the generic
                // wrong-master message. Another leaves 1 and shows the last-attempt warning
                // instead. A third leaves 0, and the dialog closes with 0 as its result and no
                // message.
                if (ex.StatusCode == StatusCode.incorrect_password)
                {
                    tryEnterMasterPassCount--;
                    dialog.ResultObject = tryEnterMasterPassCount;
                    if (tryEnterMasterPassCount == 1)
                    {
                         await requestUIService.EndRequestUIUpdate(StringExtensions.GetLocalizedString("SETTINGS_ENTER_MASTER_PASSWORD_LAST_ATTEMPT_TEXT"), (int)ex.StatusCode, StringExtensions.GetLocalizedString("SETTINGS_ENTER_MASTER_PASSWORD_LAST_ATTEMPT_TITLE"));
                        return;

                    }
                    if (tryEnterMasterPassCount == 0)
                    {
                        dialog.Close();
                        return;
                    }
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.WrongMasterError, (int)ex.StatusCode);
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged through NLog and shown as a general RPC error.
                // The attempt count is left unchanged in this case.
                NLog.LogManager.GetCurrentClassLogger().Info("InternalRecreateRecoveryCommand\n" + LoggingSettings.GetLogFor(ex));

                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
             
                // Runs on every path, including the early returns, so the requesting state is
                // always cleared.
                IsRequesting = false;
            }
        }
    }
}
