/*
 * Describes how to import from one password manager or browser: the display name, the default
 * extension and filter for a file-open dialog, and a help link with its localized text. The
 * presets are static read-only properties created once, when the type is first used, so their
 * localized strings follow the language active at that moment. The instances themselves stay
 * settable and are shared by every caller.
 */
using System.Linq;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class ImportOption
         : PropertyChangedBase
    {
       public string AppName
        {
            get => appName;
            set => Set(ref appName, value);
        }

        public string DefaultExtension
        {
            get => defaultExtension;
            set => Set(ref defaultExtension, value);
        }

        /// <summary>
        /// Uses the file-dialog filter format of description and pattern pairs separated by "|".
        /// OnePassword lists two pairs, so its dialog offers both 1pux and CSV files.
        /// </summary>
        public string Filter
        {
            get => filter;
            set => Set(ref filter, value);
        }

        public string FaqUrl
        {
            get => faqUrl;
            set => Set(ref faqUrl, value);
        }

        /// <summary>
        /// Built from a localized template with the app name as its argument, so each preset's link
        /// text names its own source.
        /// </summary>
        public string FaqText
        {
            get => faqText;
            set => Set(ref faqText, value);
        }

        private string appName;
        private string defaultExtension;
        private string filter;
        private string faqUrl;
        private string faqText;

        public static ImportOption LastPass { get; } = new ImportOption()
        {
            AppName = "LastPass",
            DefaultExtension = ".csv",
            Filter = "CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-lastpass",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("LastPass")
        };

        public static ImportOption OnePassword { get; } = new ImportOption()
        {
            AppName = "1Password",
            DefaultExtension = ".1pux.csv",
            Filter = "PUX files (*.1pux)|*.1pux|CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-1password",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("1Password")
        };

        /// <summary>
        /// Dashlane and DashlaneWeb share a display name and help link but differ in format: this
        /// one reads JSON, while DashlaneWeb reads CSV.
        /// </summary>
        public static ImportOption Dashlane { get; } = new ImportOption()
        {
            AppName = "Dashlane",
            DefaultExtension = ".json",
            Filter = "JSON files (*.json)|*.json",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-dashlane",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("Dashlane")
        };

        public static ImportOption DashlaneWeb { get; } = new ImportOption()
        {
            AppName = "Dashlane",
            DefaultExtension = ".csv",
            Filter = "CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-dashlane",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("Dashlane")
        };

        public static ImportOption SafariBrowser { get; } = new ImportOption()
        {
            AppName = "Safari",
            DefaultExtension = ".csv",
            Filter = "CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-browsers",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("Safari")
        };

        /// <summary>
        /// Unlike the other presets, the display name itself is localized, and that same localized
        /// name is passed into the help text.
        /// </summary>
        public static ImportOption Browser { get; } = new ImportOption()
        {
            AppName = "IMPORT_MODAL_SELECT_TYPE_CHROME".GetLocalizedString(),
            DefaultExtension = ".csv",
            Filter = "CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-browsers",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("IMPORT_MODAL_SELECT_TYPE_CHROME".GetLocalizedString())
        };

        /// <summary>
        /// Firefox points to its own help page under the browsers manual, instead of the shared
        /// browsers page used by Safari and Browser.
        /// </summary>
        public static ImportOption Firefox { get; } = new ImportOption()
        {
            AppName = "Firefox",
            DefaultExtension = ".csv",
            Filter = "CSV files (*.csv)|*.csv",
            FaqUrl = "https://www.vendor.example/passwarden/help/manuals/how-to-import-from-browsers/firefox",
            FaqText = "IMPORT_MODAL_EXPORT_HELP_LINK".GetLocalizedStringWithArg("Firefox")
        };
    }
}
