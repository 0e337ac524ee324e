/*
 * Builds the content of a record's view, edit and trash grids from its RecordComponents. Each
 * Generate method creates the grid and hands it to the matching Update method. That method clears
 * ContentGrid, refills it through one RecordGridComponents builder and ends with a tag combo box.
 * View mode first draws the dashboard's problem entries for the record, then read-only fields and
 * password expiry rows. Edit mode builds an input control per component type, reading expiry
 * settings from the decrypted payload, while trash mode draws read-only fields without problems or
 * expiry rows. The CryptoService and dashboard are resolved once in the static constructor and
 * shared by all calls.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DashBoard.Problems;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using System;
using System.Linq;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Helpers
{
    public static class RecordGridGenerator
    {
        /// <summary>
        /// Captured once at type initialization, so every grid reads problems and password records
        /// from the dashboard obtained then.
        /// </summary>
        private static DashBoardService dashBoard;
        private static readonly CryptoService cryptoService;

        static RecordGridGenerator()
        {
            // Resolved from the SimpleIoc container on first use of the class, so CryptoService
            // must be registered before any grid is built.
            cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
            dashBoard = DashBoardService.GetDashBoard();
        }

        /// <summary>
        /// This method generates a RecordGrid for view mode
        /// </summary>
        /// <param name="dataContext">RecordView data context</param>
        /// <returns></returns>
        public static RecordViewGrid GenerateViewGridForComponent(RecordGridViewModel dataContext)
        {
            // The grid is created empty and filled by the Update method, which can also be called
            // later on the same grid to refresh it.
            var p = new RecordViewGrid(dataContext);
            UpdateViewGridWithComponents(p, dataContext.RecordType);
            return p;
        }

        /// <summary>
        /// Adds one problem view per problem reported for the record, choosing the list by the
        /// dashboard's current problem filter; a null list draws nothing, and filter values with no
        /// case below draw nothing either.
        /// </summary>
        private static void DrawProblems(RecordGridComponents componentBuilder, RecordType recordType,
            RecordViewGrid p)
        {
            if (dashBoard.SelectedProblems == ProblemType.AllProblems)
            {
                var problems = dashBoard.GetProblemsByUUID(recordType.RecordUUID);

                if (problems != null)
                {
                    foreach (var problem in problems)
                    {
                        // Each problem supplies its own XAML, which the builder places in
                        // ContentGrid above the record's fields.
                        componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                    }
                }
            }
            else
            {
                switch (dashBoard.SelectedProblems)
                {
                    case ProblemType.WeakProblem:
                        var weakProblem = dashBoard.GetWeakProblemsByUUID(recordType.RecordUUID);

                        if (weakProblem != null)
                        {
                            foreach (var problem in weakProblem)
                            {
                                componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                            }
                        }

                        break;

                    case ProblemType.ReusedProblem:
                    // RevealAll shares the reused-password list, so it shows only reused problems
                    // for this record.
                    case ProblemType.RevealAll:

                        // Reused Problems
                        var reusedProblem = dashBoard.GetReusedProblemsByUUID(recordType.RecordUUID);

                        if (reusedProblem != null)
                        {
                            foreach (var problem in reusedProblem)
                            {
                                componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                            }
                        }

                        break;

                    case ProblemType.VulnerableProblem:
                        // Vulnerable Problems
                        var vulnerableProblem = dashBoard.GetVulnerableProblemsByUUID(recordType.RecordUUID);

                        if (vulnerableProblem != null)
                        {
                            foreach (var problem in vulnerableProblem)
                            {
                                componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                            }
                        }

                        break;

                    case ProblemType.ExpiringProblem:
                        // Expiring Problems
                        var expiringProblem = dashBoard.GetExpiringProblemsByUUID(recordType.RecordUUID);

                        if (expiringProblem != null)
                        {
                            foreach (var problem in expiringProblem)
                            {
                                componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                            }
                        }

                        break;

                    case ProblemType.CompromisedProblem:
                        // CompromisedProblem and the compromised group under DarkWebMonitor read
                        // the same list.
                        var compromisedProblems = dashBoard.GetCompromisedProblemsByUUID(recordType.RecordUUID);

                        if (compromisedProblems != null)
                        {
                            foreach (var problem in compromisedProblems)
                            {
                                componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                            }
                        }

                        break;

                    case ProblemType.DarkWebMonitor:
                        // Chooses the list by comparing the selected item's ProblemGroup with
                        // localized titles; a group matching neither title falls through to
                        // expiring problems, and a null selection draws nothing.
                        var internalProblemItem = SelectedProblemsPage.selected;

                        if (internalProblemItem != null)
                        {
                            if (internalProblemItem.ProblemGroup
                                .Equals(StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNT_TITLE")))
                            {
                                // Compromised Problem
                                var compromisedProblem = dashBoard.GetCompromisedProblemsByUUID(recordType.RecordUUID);

                                if (compromisedProblem != null)
                                {
                                    foreach (var problem in compromisedProblem)
                                    {
                                        componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                                    }
                                }
                            }
                            else if (internalProblemItem.ProblemGroup
                                .Equals(StringExtensions.GetLocalizedString("VULNERABLE_PASSWORD_TITLE")))
                            {
                                // Vulnerable Problems
                                var vulnerableProblems = dashBoard.GetVulnerableProblemsByUUID(recordType.RecordUUID);

                                if (vulnerableProblems != null)
                                {
                                    foreach (var problem in vulnerableProblems)
                                    {
                                        componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                                    }
                                }
                            }
                            else
                            {
                                // Expiring Problems
                                var expiringProblems = dashBoard.GetExpiringProblemsByUUID(recordType.RecordUUID);

                                if (expiringProblems != null)
                                {
                                    foreach (var problem in expiringProblems)
                                    {
                                        componentBuilder.CreateProblemView(p.ContentGrid, problem.GenerateXamlCode());
                                    }
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// This method updates the grid with the record components
        /// </summary>
        /// <param name="p"></param>
        /// <param name="recordType"></param>
        public static void UpdateViewGridWithComponents(RecordViewGrid p, RecordType recordType)
        {
            // Clearing first lets this run again on an existing grid to rebuild it without
            // duplicating controls.
            p.ContentGrid.Children.Clear();
            var componentBuilder = new RecordGridComponents();

            try
            {
                // Any exception while drawing problems is swallowed, so the record's fields still
                // render.
                DrawProblems(componentBuilder, recordType, p);
            }
            catch
            {
                // Do nothing
            }

            foreach (var recordComponent in recordType.RecordComponents)
            {
                // Skips the vault, icon and title fields and any component whose value is null or
                // blank, so empty fields take no space in view mode.
                if (recordComponent.Field == "vault") continue;
                if (recordComponent.Value == null ||
                    string.IsNullOrWhiteSpace(recordComponent.Value.ToString())) continue;
                if (recordComponent.Field == "select_icon") continue;
                if (recordComponent.Field == "title") continue;

                // Security is checked before component type: a hidden or semihidden URL or date is
                // drawn as a masked value, not as a link or date.
                if (recordComponent.Security == "hidden")
                    componentBuilder.CreateHiddenViewComponent(p.ContentGrid, recordComponent, true);
                else if (recordComponent.Security == "semihidden")
                    componentBuilder.CreateSemiHiddenViewComponent(p.ContentGrid, recordComponent, true);
                else if (recordComponent.ComponentType == ComponentType.URL)
                    componentBuilder.CreateUrlViewComponent(p.ContentGrid, recordComponent, true);
                else if (recordComponent.ComponentType == ComponentType.DATE)
                    componentBuilder.CreateDateViewComponent(p.ContentGrid, recordComponent, true);
                else componentBuilder.CreateTextViewComponent(p.ContentGrid, recordComponent, true);

                // Example: a password component on a record that has an entry in the dashboard's
                // PasswordRecords gets an expiration date row and a period row after its own
                // field; a record without such an entry gets neither.
                if (recordComponent.ComponentType == ComponentType.PASSWORD)
                {
                    // Matched by RecordUUID, taking the first dashboard entry; the lookup repeats
                    // for every password component of the record.
                    var passwordRecord = dashBoard
                        .PasswordRecords.FirstOrDefault(i => i.record.RecordUUID == recordType.RecordUUID);

                    if (passwordRecord != null)
                    {
                        try
                        {
                            // Wireless records get expiry rows only for the
                            // wireless_network_password field, router_management_password never
                            // gets them, and any error while building the rows is ignored.
                            if (recordComponent.LocalizationKey == "WIRELESS_NETWORK_PASSWORD")
                            {
                                if (recordComponent.Field == "wireless_network_password")
                                {
                                    // Looks up by the same UUID as passwordRecord above, so both
                                    // branches pass the same dashboard entry.
                                    var wifi = dashBoard
                                        .PasswordRecords.FirstOrDefault(i =>
                                            i.record.RecordUUID == recordType.RecordUUID);

                                    componentBuilder.CreateViewExpirationDateForPassword(p.ContentGrid, wifi);
                                    componentBuilder.CreateViewPeriodForPassword(p.ContentGrid, wifi);
                                }
                            }
                            else if (recordComponent.Field != "router_management_password")
                            {
                                componentBuilder.CreateViewExpirationDateForPassword(p.ContentGrid, passwordRecord);
                                componentBuilder.CreateViewPeriodForPassword(p.ContentGrid, passwordRecord);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Added after the loop for every record, even when no field was drawn.
            componentBuilder.CreateViewTagComboBoxComponent(p.ContentGrid, recordType);
        }

        /// <summary>
        /// Create a RecordGrid for edit mode
        /// </summary>
        /// <param name="dataContext">RecordView data context</param>
        /// <returns></returns>
        public static RecordEditGrid GenerateEditGridForComponent(RecordGridViewModel dataContext,
            RecordType recordType)
        {
            // Unlike view mode, the record comes as a separate argument rather than from the data
            // context.
            var p = new RecordEditGrid(dataContext);
            UpdateEditGridWithComponents(p, recordType);
            return p;
        }

        /// <summary>
        /// Returns the password-expiry settings stored in the record's encrypted payload, or null
        /// when the payload is blank or holds no settings_expired entry under components.
        /// </summary>
        private static SettingsExpires GetSettings(RecordType record)
        {
            if (!string.IsNullOrWhiteSpace(record.Payload))
            {
                var decryptPayload = "";

                try
                {
                    // Decrypted with the vault's UUID; a decryption failure is rethrown and
                    // reaches the edit grid's caller, since UpdateEditGridWithComponents does not
                    // catch it.
                    decryptPayload = cryptoService.DecryptEncodedString(record.Payload, record.RpcRecord.VaultUUID);
                }
                catch (Exception)
                {
                    throw;
                }

                // Parse String to JObject
                var jsonObject = JObject.Parse(decryptPayload);
                // A payload that is not a JSON object throws from the parse above, which sits
                // outside the try below and so also reaches the caller.
                jsonObject.Value<int>("record_type");

                try
                {
                    // Scans top-level keys for components; returning from inside the loop stops at
                    // the first settings_expired found.
                    foreach (var item in jsonObject)
                    {
                        if (item.Key == "components")
                        {
                            // The settings_expired value is serialized and parsed into a new
                            // JObject before mapping to SettingsExpires; if components is not an
                            // object or the mapping fails, the error is swallowed and null is
                            // returned.
                            if (item.Value["settings_expired"] != null)
                            {
                                var json = item.Value["settings_expired"].ToString();
                                var obj = JObject.Parse(json);
                                return obj.ToObject<SettingsExpires>();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Also reached when there is no components key or it has no settings_expired entry.
            return null;
        }


        /// <summary>
        /// This method update the grid with the record components
        /// </summary>
        /// <param name="p"></param>
        /// <param name="recordType"></param>
        public static void UpdateEditGridWithComponents(RecordEditGrid p, RecordType recordType)
        {
            p.ContentGrid.Children.Clear();
            var componentBuilder = new RecordGridComponents();

            // Sets the vault list as the options of the component at index 1 on every call; a
            // record type with fewer than two components makes this throw.
            recordType.RecordComponents[1].RecordOptions = RecordTypeHelper.VaultRecordOptions;

            foreach (var recordComponent in recordType.RecordComponents)
            {
                // Unlike view mode, empty values and the vault and title fields are not filtered
                // out; the control is chosen by ComponentType alone, and COLOR and unlisted types
                // get none.
                switch (recordComponent.ComponentType)
                {
                    case ComponentType.COLOR:
                        continue;
                    case ComponentType.TEXT:
                        if (recordComponent.Field == "title" && recordComponent.Value == null)
                        {
                            // A record with no title gets a default built from its inner type,
                            // written into the component so it becomes the record's value.
                            recordComponent.Value = RecordGridComponents.FillTitle(recordType.InnerType);
                        }

                        componentBuilder.CreateTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.PASSWORD:
                        // Router management passwords get no edit control at all.
                        if (recordComponent.LocalizationKey == "ROUTER_MANAGEMENT_PASSWORD")
                            continue;

                        componentBuilder.CreatePasswordComponent(p.ContentGrid, recordComponent, true);
                        // GetSettings decrypts the payload again for each password component, and
                        // its exceptions are not caught here.
                        componentBuilder.CreatePasswordPeriodComponent(p.ContentGrid, recordComponent,
                            GetSettings(recordType));
                        continue;
                    case ComponentType.URL:
                        componentBuilder.CreateTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.SELECT:
                        componentBuilder.CreateComboBoxComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.TEXT_AREA:
                        componentBuilder.CreateWrapTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.NUMBERS:
                        // A NUMBERS component with hidden security reuses the password control,
                        // passing false where password components pass true.
                        if (recordComponent.Security == "hidden")
                        {
                            componentBuilder.CreatePasswordComponent(p.ContentGrid, recordComponent, false);
                        }
                        else
                        {
                            componentBuilder.CreateNumberTextComponent(p.ContentGrid, recordComponent);
                        }

                        continue;
                    case ComponentType.DATE:
                        componentBuilder.CreateDatePickerComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.SETTINGS:
                        componentBuilder.CreateTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.PADLOCK:
                        componentBuilder.CreateTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    case ComponentType.NUMBER:
                        componentBuilder.CreateNumberTextComponent(p.ContentGrid, recordComponent);
                        continue;
                    default:
                        continue;
                }
            }

            // The edit-mode tag combo box, unlike the view-mode one added in the other two grids.
            componentBuilder.CreateTagComboBoxComponent(p.ContentGrid, recordType);
        }

        /// <summary>
        /// Create a RecordGrid for trash mode
        /// </summary>
        /// <param name="dataContext">RecordView data context</param>
        /// <returns></returns>
        public static RecordTrashGrid GenerateTrashGridForComponent(RecordGridViewModel dataContext)
        {
            var p = new RecordTrashGrid(dataContext);
            // Reads the record from the data context, as view mode does.
            UpdateTrashGridWithComponents(p, dataContext.RecordType);
            return p;
        }

        /// <summary>
        /// This method updates the grid with the record components
        /// </summary>
        /// <param name="p"></param>
        /// <param name="recordType"></param>
        public static void UpdateTrashGridWithComponents(RecordTrashGrid p, RecordType recordType)
        {
            p.ContentGrid.Children.Clear();
            var componentBuilder = new RecordGridComponents();

            // Applies the same filters as view mode but draws no problems and no expiry rows. It
            // has no date branch, so dates go through the text view, and it passes false as the
            // last argument.
            foreach (var recordComponent in recordType.RecordComponents)
            {
                if (recordComponent.Field == "vault") continue;
                if (recordComponent.Value == null ||
                    string.IsNullOrWhiteSpace(recordComponent.Value.ToString())) continue;
                if (recordComponent.Field == "select_icon") continue;
                if (recordComponent.Field == "title") continue;

                if (recordComponent.Security == "hidden")
                    componentBuilder.CreateHiddenViewComponent(p.ContentGrid, recordComponent, false);
                else if (recordComponent.Security == "semihidden")
                    componentBuilder.CreateSemiHiddenViewComponent(p.ContentGrid, recordComponent, false);
                else if (recordComponent.ComponentType == ComponentType.URL)
                    componentBuilder.CreateUrlViewComponent(p.ContentGrid, recordComponent, false);
                else componentBuilder.CreateTextViewComponent(p.ContentGrid, recordComponent, false);
            }

            // Uses the same view-mode tag combo box as UpdateViewGridWithComponents.
            componentBuilder.CreateViewTagComboBoxComponent(p.ContentGrid, recordType);
        }
    }
}
