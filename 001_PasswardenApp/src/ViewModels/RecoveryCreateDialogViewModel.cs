/*
 * Builds a recovery key for the signed-in account and offers ways to keep it. It uses a supplied
 * key, or asks the crypto service for one, and encodes the key with the login and the current key
 * pair id into a custom-scheme URI. That URI is rendered as a QR code for display. The raw QR
 * bitmap is kept so it can be saved to a file later. The key itself can be copied to the clipboard
 * or written to a text file under a localized header. The services are resolved from the default
 * SimpleIoc container when the class is first initialised, so they must be registered before any
 * instance is created.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using System;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MetroLog;
using System.IO;
using System.Drawing;
using System.Net;
using MessagingToolkit.QRCode.Codec;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;

using static Passwarden.App.Models.Storage;

namespace Passwarden.App.ViewModels
{
    public class RecoveryCreateDialogViewModel : ViewModelBase
    {
        private static readonly CryptoService cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
        private static readonly AccountService accountService = SimpleIoc.Default.GetInstance<AccountService>();
        private static readonly IRequestUIService requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();

        /// <summary>
        /// Resolves a logger from the default log manager on every access rather than storing one.
        /// </summary>
        private MetroLog.ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<RecoveryCreateDialogViewModel>();

        private string email;
        private string recoveryKey;
        private ImageSource qrSource;
        private bool isGuest;
        /// <summary>
        /// Holds the bitmap that the QR encoder produced, so SaveQRCOde can write it directly
        /// instead of converting back from the WPF image.
        /// </summary>
        private Bitmap cache;


        private DialogBase dialog;

        public RecoveryCreateDialogViewModel(DialogBase dialog, string recovery)
        {
            this.dialog = dialog;

            // A null or empty argument makes the crypto service generate a fresh key. Any other
            // value is shown and encoded as given.
            RecoveryKey = string.IsNullOrEmpty(recovery) ? cryptoService.GetRecoveryKeyString() : recovery;

            Email = accountService.Login;

            // Runs last because the URI it builds reads RecoveryKey and Email, which are set just
            // above.
            GenerateQr();
        }

        private void GenerateQr()
        {
            var generator = new QRCodeEncoder();
            string recovery = "";
            // Guest accounts get an empty username parameter, while other accounts carry the
            // URL-encoded email. The key pair id and the key are escaped in both cases, so a key
            // containing '+' ends up as '%2B' in the URI.
            if(Account.IsGuestAccount)
            recovery = @"passwarden://master_recovery?username=" + "" + @"&keypair_id=" + WebUtility.UrlEncode(accountService.CurrentKeyPair.KeypairUUID) + @"&recovery_key=" + WebUtility.UrlEncode(recoveryKey);
            else
                recovery = @"passwarden://master_recovery?username=" + WebUtility.UrlEncode(Email) + @"&keypair_id=" + WebUtility.UrlEncode(accountService.CurrentKeyPair.KeypairUUID) + @"&recovery_key=" + WebUtility.UrlEncode(recoveryKey);

            // The encoder returns a System.Drawing bitmap, which has to be converted before a WPF
            // binding can display it.
            QrSource = BitmapToImageSource(generator.Encode(recovery));
        }

        private System.Windows.Media.Imaging.BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            // The cache is set here, so it always matches the image currently bound to QrSource.
            cache = bitmap;
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                // Save leaves the stream at its end, so it is rewound before BitmapImage reads it.
                memory.Position = 0;

                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad makes EndInit read all the pixels at once. The image therefore stays
                // valid after the using block disposes the memory stream.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        public void SaveQRCOde(System.Windows.Controls.Image image)
        {
            var saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.Filter = "Images|*.png;*.bmp;*.jpg";
            saveDlg.FileName = "Passwarden Recovery QRcode Key";
            var result = saveDlg.ShowDialog();
            if (result == true)
            {
                // Writes the cached encoder bitmap to the chosen path. Nothing is written if the
                // dialog was cancelled.
                cache.Save(saveDlg.FileName);
            }
        }

        public RelayCommand CopyRecoveryKeyCommand
        {
            get
            {
                // A new command object is built on every get of this property.
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The result of Win7Hepler.GetOS selects between the WinRT DataPackage
                        // clipboard and the WPF clipboard. An exception from either path is
                        // discarded.
                        if (Win7Hepler.GetOS())
                        {
                            DataPackage dataPackage = new DataPackage();
                            dataPackage.SetText(RecoveryKey);
                            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
                        }
                        else
                        {
                            System.Windows.Clipboard.SetText(RecoveryKey, System.Windows.TextDataFormat.Text);
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }

        public RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Closes the dialog without setting a result.
                    dialog.Close();
                });
            }
        }

        public string Email { get => email; set => Set(ref email, value); }
        public string RecoveryKey { get => recoveryKey; set => Set(ref recoveryKey, value); }
        public ImageSource QrSource { get => qrSource; set => Set(ref qrSource, value); }

        public bool IsGuest { get => isGuest; set => Set(ref isGuest, value); }

        public event Action ImportingFinished;

        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {

                    
                    string result = null;
                    var date = DateTime.Now.ToShortDateString();
                    var lfstring = "\n";
                    var thisIsReallySecretKey = StringExtensions.GetLocalizedString("THIS_IS_SUPER_SECRET_KEY");
                   
                    var address = "https://vault.example";
                    // The result is assembled as lines joined by "\n": "<created for> : email
                    // date", the secret-key notice, "<sign in address>: address", the email, then
                    // the key between BEGIN and END marker lines.
                    result = StringExtensions.GetLocalizedString("CREATED_FOR") + " : " + (email) + " " + date + lfstring + thisIsReallySecretKey + lfstring + StringExtensions.GetLocalizedString("SIGN_IN_ADDRESS") + ": " + address + lfstring + email + lfstring + "-----BEGIN RECOVERY KEY-----" + lfstring + recoveryKey + lfstring + "-----END RECOVERY KEY-----";
                    var saveDlg = new Microsoft.Win32.SaveFileDialog();
                    saveDlg.Filter = "Text file|*.txt";
                    saveDlg.Title = "Passwarden Recovery Key Saving";
                    saveDlg.FileName = "Passwarden_Recovery_Key";
                    saveDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    var result2 = saveDlg.ShowDialog();
                    // The file is written only when a file name remains and the dialog returned
                    // true.
                    if (saveDlg.FileName != "")
                    {
                        if (result2 == true)
                        {
                            File.WriteAllText(saveDlg.FileName, result);
                        }
                    }
                    }
                    catch(Exception ex)
                    {
                        _= ex;
                        // Any failure while building or writing the file is reported through the
                        // request UI service as the base error.
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                    }
                });
            }
        }

        public void RedirectToMainApp()
        {
            try
            {
                // Opens the sign-in address through the shell. Any failure here is ignored.
                System.Diagnostics.Process.Start("https://vault.example");
            }
            catch { }
        }


    }
}
