/*
 * Drives the import dialog, in which the user picks a source format and a target vault, then
 * chooses a file that AddCommand parses into ImportBase records according to the file extension
 * and the selected option. Every parse path ends in ImportBase, which drops nulls, applies the
 * account's import limit through a limit dialog, converts records against the target vault in
 * parallel, stamps the vault UUID and hands the batch to the vaults service. The returned
 * ImportBaseResult decides the outcome: counters refresh and ImportingFinished fires, the
 * import-failed message is shown, or the dialog closes and navigation moves to purchases. The
 * services are resolved once, statically, from SimpleIoc and are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Models.Import;
using Passwarden.App.Models.Import.Browser;
using Passwarden.App.Models.Import.Dashlane;
using Passwarden.App.Models.Import.LastPass;
using Passwarden.App.Models.Import.OnePassword;
using Passwarden.App.Models.Import.OnePasswordPUX;
using Passwarden.App.Models.Import.Safari;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.ViewModels
{
    public class ImportMasterDialogViewModel : ViewModelBase
    {
        private DialogBase dialog;

        /// <summary>
        /// These are assigned in the static constructor, so every dialog instance uses the same
        /// resolved services.
        /// </summary>
        private static IVaultsService vaultsService;
        private static IRequestUIService requestUIService;
        private static ICountersService countersService;
        private static ExternalNavigationViewModel externalNavigationViewModel;
        private static IExternalNavigationService externalNavigationService;
        private static ITrialService trialService;
        private static AccountService accountService;

        private bool isAddEnabled;
        public bool IsAddEnabled { get => isAddEnabled; set => Set(ref isAddEnabled, value); }

        private int dialogHeight;
        public int DialogHeight { get => dialogHeight; set => Set(ref dialogHeight, value); }

        /// <summary>
        /// Defaults to Browser until ImportOptionChangedCommand changes it. It also supplies the
        /// default extension and filter for the file picker.
        /// </summary>
        private ImportOption selectedImportOption = ImportOption.Browser;
        public ImportOption SelectedImportOption { get => selectedImportOption; set => Set(ref selectedImportOption, value); }

        private ObservableCollection<Vault> vaultsItemsSource;
        public ObservableCollection<Vault> VaultsItemsSource { get => vaultsItemsSource; set => Set(ref vaultsItemsSource, value); }

        private Vault vaultSelectedToImport;
        /// <summary>
        /// Null assignments are ignored, so clearing the selection from a binding keeps the
        /// previously chosen vault.
        /// </summary>
        public Vault VaultSelectedToImport { get => vaultSelectedToImport; set { if (value == null) return; Set(ref vaultSelectedToImport, value); } }

        private int importItemsCount;
        public int ImportItemsCount { get => importItemsCount; set => Set(ref importItemsCount, value); }

        private string importFilePath;
        /// <summary>
        /// Setting the path also recomputes IsAddEnabled, which is true only for a non-blank path.
        /// </summary>
        public string ImportFilePath { get => importFilePath; set { Set(ref importFilePath, value); if (!string.IsNullOrWhiteSpace(importFilePath)) IsAddEnabled = true; else IsAddEnabled = false; } }

        private bool isRequesting;
        public bool IsRequesting { get => isRequesting; set => Set(ref isRequesting, value); }

        static ImportMasterDialogViewModel()
        {
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            countersService = SimpleIoc.Default.GetInstance<ICountersService>();
            externalNavigationViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            accountService = SimpleIoc.Default.GetInstance<AccountService>();
            externalNavigationService = SimpleIoc.Default.GetInstance<IExternalNavigationService>();
        }

        public ImportMasterDialogViewModel(DialogBase dialog)
        {
            this.dialog = dialog;
            // Lists only vaults with at least viewer access whose RpcVault.Removed is 0, and
            // leaves out the one whose UUID is "All Vaults".
            this.VaultsItemsSource = new ObservableCollection<Vault>(vaultsService.Vaults.Where(cur => cur.AccessType >= AccessType.VIEWER && cur.RpcVault.Removed == 0 && cur.RpcVault.VaultUUID != "All Vaults"));
            // Prefers the current vault and otherwise takes the first filtered vault. ElementAt(0)
            // throws on an empty list, because ?. only guards against a null collection.
            this.VaultSelectedToImport = vaultsService.CurrentVault ?? VaultsItemsSource?.ElementAt(0);
        }

        private async void Dialog_AfterClosedAnimation()
        {
        }

        /// <summary>
        /// Maps the option name sent from the view to an ImportOption. An unrecognised name leaves
        /// the selection unchanged. A new command object is built on every get.
        /// </summary>
        public RelayCommand<string> ImportOptionChangedCommand { get => new RelayCommand<string>(optionName =>
        {
            if (optionName == "BrowserOption")
                SelectedImportOption = ImportOption.Browser;
            else if (optionName == "FirefoxOption")
                SelectedImportOption = ImportOption.Firefox;
            else if (optionName == "LastpassOption")
                SelectedImportOption = ImportOption.LastPass;
            else if (optionName == "OnePasswordOption")
                SelectedImportOption = ImportOption.OnePassword;
            else if (optionName == "DashlaneOption")
                SelectedImportOption = ImportOption.DashlaneWeb;
            else if (optionName == "SafariOption")
                SelectedImportOption = ImportOption.SafariBrowser;
        }); }

        /// <summary>
        /// Picks a parser first by file extension and then by SelectedImportOption. If no branch
        /// matches, result stays None and the request ends with no import and no message.
        /// </summary>
        public RelayCommand AddCommand { get => new RelayCommand(async () =>
        {
            try
            {
                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();
                var result = ImportBaseResult.None;
                // The three extension checks are case-sensitive and are each tested in turn, not
                // as else-branches.
                if (ImportFilePath.EndsWith(".csv"))
                {
                    using (var reader = new StreamReader(ImportFilePath))
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
                    {
                        // Nulling these callbacks stops CsvHelper from throwing when the file
                        // lacks headers or fields that the record class declares, so exports with
                        // fewer columns still map.
                        csv.Configuration.HeaderValidated = null;
                        csv.Configuration.MissingFieldFound = null;
                        if(SelectedImportOption == ImportOption.Browser)
                        {
                            var browserList = csv.GetRecords<DefaultBrowserRecord>().ToArray();
                            result = await ImportBase(browserList);
                        }

                        else if(SelectedImportOption == ImportOption.DashlaneWeb)
                        {
                            // Dashlane CSV layouts vary, so the header row is read first and
                            // DashlaneRecordHelper picks a record instance from it. Each later row
                            // is mapped to that instance's runtime type.
                            csv.Read();
                            csv.ReadHeader();
                            ImportBase records = DashlaneRecordHelper.GetImportType(csv.Context.HeaderRecord);
                            List<ImportBase> dashlaneRecords = new List<ImportBase>();
                            while (csv.Read())
                            {
                                // A row that does not cast to ImportBase becomes null here, and
                                // ImportBase filters it out before counting.
                                dashlaneRecords.Add(csv.GetRecord(records.GetType()) as ImportBase);
                            }
                            result = await ImportBase(dashlaneRecords.ToArray());
                        }

                        else if(SelectedImportOption == ImportOption.OnePassword)
                        {
                            var oneList = csv.GetRecords<OnePasswordCSV>().ToArray();
                            result = await ImportBase(oneList);
                        }
                        else if(SelectedImportOption == ImportOption.SafariBrowser)
                        {
                            List<ImportFromSafariCSV> safariList = csv.GetRecords<ImportFromSafariCSV>().ToArray().ToList();
                            result = await ImportBase(safariList.ToArray());
                        }
                        else if (SelectedImportOption == ImportOption.Firefox)
                        {
                            var fireFoxList = csv.GetRecords<FirefoxRecord>().ToArray();
                            result = await ImportBase(fireFoxList);
                        }
                        else if(SelectedImportOption == ImportOption.LastPass)
                        {
                            var lastpassList = csv.GetRecords<LastPassRecord>().ToArray();
                            result = await ImportBase(lastpassList);
                        }
                    }
                }

                if(ImportFilePath.EndsWith(".json"))
                {
                    // This path handles only ImportOption.Dashlane; with any other option, result
                    // stays None.
                    var text = File.ReadAllText(ImportFilePath);
                    if (SelectedImportOption == ImportOption.Dashlane)
                    {
                        var dashlaneModel = JsonConvert.DeserializeObject<DashlaneModel>(text);
                        // A null model is treated as Bad, which throws below and ends in the
                        // import-failed message.
                        if (dashlaneModel == null)
                            result = ImportBaseResult.Bad;
                        else {
                            result = await ImportBase(dashlaneModel.AllRecords.ToArray());
                        }
                    }
                }

                if (ImportFilePath.EndsWith(".1pif") || ImportFilePath.EndsWith(".1pux"))
                {
                    string extension = System.IO.Path.GetExtension(ImportFilePath);
                    if(extension == ".1pif" || extension == ".1pux")
                    {
                        // The extension chooses between the zipped .1pux format and the line-based
                        // .1pif format.
                        if(extension == ".1pux")
                        {
                            string jsonText = null;
                            // The JSON payload is the archive entry named export.data. If several
                            // entries share that name, the last one read wins. If none exists,
                            // jsonText stays null and the parse below throws into the catch.
                            using (ZipArchive archive = ZipFile.Open(ImportFilePath, ZipArchiveMode.Read))
                            {
                                foreach (ZipArchiveEntry entry in archive.Entries)
                                {
                                    if(entry.Name == "export.data")
                                    {
                                        StreamReader sr = new StreamReader(entry.Open(), Encoding.UTF8);
                                        jsonText = sr.ReadToEnd();
                                        sr.Close();
                                    }
                                }
                            }

                            // Malformed JSON throws here, and the catch reports it as a failed
                            // import.
                            var o = Newtonsoft.Json.Linq.JObject.Parse(jsonText);

                            var textList = jsonText.ToArray();
                            var textInJson = new string(textList);

                            var onePassFile = JsonConvert.DeserializeObject<OnePasswordFilePUX>(textInJson);
                            if (onePassFile == null)
                                result = ImportBaseResult.Bad;
                            else {
                                // Flattens the items of every vault in every account of the export
                                // into one array.
                                var list = onePassFile.Accounts.SelectMany(cur => cur.Vaults.SelectMany(a => a.Items)).ToArray();
                                result = await ImportBase(list);
                            }
                        }else
                        {
                            // Any line starting with "***" is turned into a comma, and all other
                            // lines are joined with no newlines, so the objects can be wrapped in
                            // a Records array. Example: the lines {a}, ***x, {b} become "{a},{b}",
                            // which is then parsed as {"Records": [{a},{b}]}.
                            var filteredList = File.ReadAllLines(ImportFilePath).SelectMany(i => i.StartsWith("***")? "," : i).ToArray();
                            var filteredText = new string(filteredList);
                            var records = JsonConvert.DeserializeObject<OnePasswordModel>("{\"Records\": [" + filteredText.ToString() + "]}");
                            if (records == null)
                            {
                                result = ImportBaseResult.Bad;
                            }
                            else {
                                var list = records.AllRecords.ToArray();
                                result = await ImportBase(list);
                            }
                        }
                        
                    }
                }

                // Good refreshes counters and raises ImportingFinished. Bad throws so that the
                // catch shows the failure message. LimitPurchase closes the dialog and navigates
                // to purchases. None and LimitCancel fall through and end the request quietly.
                if (result == ImportBaseResult.Good)
                {
                    countersService.UpdateCategoryCounters();
                    ImportingFinished?.Invoke();
                }
                else if (result == ImportBaseResult.Bad)
                {
                    throw new Exception();
                }
                else if(result == ImportBaseResult.LimitPurchase)
                {
                    dialog.Close();
                    externalNavigationService.Navigate<PurchasesViewModel>();
                }

                // Reached only when nothing threw. Otherwise the catch ends the request with
                // ImportFailedError, and finally always clears IsRequesting.
                await requestUIService.EndRequestUIUpdate();
            }

            catch (Exception ex)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.ImportFailedError);
            }
            finally
            {
                IsRequesting = false;
            }
        }); }

        /// <summary>
        /// Switches main navigation to the vault chosen as the import target, clears the selected
        /// options item and its stored previous value, then closes this dialog.
        /// </summary>
        public RelayCommand OpenVaultCommand { get => new RelayCommand(()=>
        {
            externalNavigationViewModel.ChangeSelectedVaultByCode(vaultSelectedToImport.VaultUUID, null);
            externalNavigationViewModel.SelectedOptionsItem = null;
            externalNavigationViewModel.prevSelectedOptionItem = null;
            this.dialog.Close();
        }); }

        /// <summary>
        /// Raised only after a Good import, once the category counters have been updated.
        /// </summary>
        public event Action ImportingFinished;

        public RelayCommand ChooseFileToImportCommand { get => new RelayCommand(async () =>
        {
            try
            {
                // The extension and filter come from the currently selected option. Any exception
                // from the picker is swallowed, and ImportFilePath keeps its earlier value because
                // the assignment never happens.
                ImportFilePath = await FileDialogAsyncHelper.ObtainTheFile(SelectedImportOption.DefaultExtension, SelectedImportOption.Filter);
            }
            catch(Exception) { }
        }); }

        public RelayCommand CancelCommand { get => new RelayCommand(()=> { this.dialog.Close(); }); }
        public RelayCommand NeedHelpCommand { get => new RelayCommand(() => 
        {
            Process.Start(new ProcessStartInfo("https://vendor.example/passwarden/migration"));
        }); }
        public RelayCommand<ImportOption> SelectedImportNeedHelpCommand { get => new RelayCommand<ImportOption>((option) =>
        {
            // Opens the FAQ address of the option passed from the view through the shell.
            Process.Start(new ProcessStartInfo(option.FaqUrl));
        }); }

        /// <summary>
        /// Every parse path comes here. If the non-null records exceed MaxImportCount, the limit
        /// dialog's choice is returned as LimitPurchase or LimitCancel. Otherwise the result is Bad
        /// when the vaults service rejects the batch, or Good with ImportItemsCount set. Example:
        /// with MaxImportCount 100 and 120 non-null records, nothing is converted, and the dialog
        /// returning true gives LimitPurchase.
        /// </summary>
        private async Task<ImportBaseResult> ImportBase(ImportBase[] rawImportList)
        {
            // Nulls are dropped before the limit check, so only real records count toward it.
            rawImportList = rawImportList.Where(cur => cur != null).ToArray();

            if (rawImportList.Length > accountService.AccountStatus.MaxImportCount)
            {
                var isPremium = accountService.AccountStatus.IsPaidUser;
                var limit = accountService.AccountStatus.MaxImportCount.ToString();
                // Premium and trial users get different texts, each with the numeric limit
                // substituted.
                var descriptionLimit = isPremium ? "IMPORT_PREMIUM_RECORDS_EXCEEDED_TEXT".GetLocalizedStringWithArg(limit) : "IMPORT_TRIAL_RECORDS_EXCEEDED_TEXT".GetLocalizedStringWithArg(limit);
                ImportRecordsCountIsExceededDialog dialog = new ImportRecordsCountIsExceededDialog(accountService.AccountStatus.IsPaidUser, descriptionLimit);
                await dialog.ShowAsync();
                return dialog.ResultObject ? ImportBaseResult.LimitPurchase : ImportBaseResult.LimitCancel;
            }
            bool isImportFieldLengthExceeded = false;
            // Runs on a worker thread with PLINQ. Records whose Convert against the target vault
            // returns null are skipped, and the rest contribute their RecordType. Because
            // AsParallel is unordered, the output order may differ from the file order.
            var importList = await Task.Run(() => rawImportList.AsParallel().Where(rawItem => rawItem.Convert(VaultSelectedToImport.RpcVault) != null).Select(rawItem =>
            {
                if (rawItem.IsFieldLengthExceeded.Field) isImportFieldLengthExceeded = true;
                // Overwrites component index 1 with the UUID of the target vault, binding every
                // imported record to VaultSelectedToImport.
                rawItem.RecordType.RecordComponents[1].Value = VaultSelectedToImport.VaultUUID;
                return rawItem.RecordType;
            }).ToArray());

            // Shown once after conversion if any record flagged an over-long field; the import
            // still goes ahead.
            if (isImportFieldLengthExceeded)
            {
                InfoDialog infoDialog = new InfoDialog("IMPORT_FIELD_LENGTH_EXCEEDED".GetLocalizedString());
                await infoDialog.ShowAsync();
            }

            // ImportRecords runs off the UI thread. ImportItemsCount counts the converted records,
            // which can be fewer than the rows in the file.
            if (!await Task.Run(() => vaultsService.ImportRecords(VaultSelectedToImport, importList)))
                return ImportBaseResult.Bad;
            else
                ImportItemsCount = importList.Length;
            return ImportBaseResult.Good;
        }

        /// <summary>
        /// None means no parser matched. LimitCancel and LimitPurchase come from the limit dialog's
        /// bool result.
        /// </summary>
        private enum ImportBaseResult { None, Good, Bad, LimitCancel, LimitPurchase }
    }
}
