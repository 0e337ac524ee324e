/*
 * Backs an upgrade dialog built from the current plan (passwardenItem), a second plan (monoItem)
 * and a product list. The billing-period text and the savings percentage are both chosen from the
 * current plan's period, and the products are copied into a bindable collection. Continue opens
 * the selected item's URL and closes the dialog, with IsRequesting raised while it runs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;
using RpcClient.Rpc.DataObjects;
using System.Globalization;
using Passwarden.App.Helpers;

namespace Passwarden.App.ViewModels
{
    public class UpgradeToMDDialogViewModel : ViewModelBase
    {
        public PurchaseItem PasswardenItem { get; set; }
        public PurchaseItem MonoItem { get; set; }
        public PurchaseItem SelectedItem { get; set; }
        public string UpgradeToMonoPercent { get; set; }
        public string SubscriptionBillingPeriod { get; set; }
        public ObservableCollection<MonoProduct> MonoProducts { get; set; }
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        /// <summary>
        /// Resolved once in the static constructor and shared by all instances.
        /// </summary>
        private static PurchasesViewModel purchasesViewModel;
        private DialogBase dialog;
        private bool isRequesting;

        static UpgradeToMDDialogViewModel()
        {
            purchasesViewModel = SimpleIoc.Default.GetInstance<PurchasesViewModel>();
        }

        public UpgradeToMDDialogViewModel(DialogBase dialog,
            PurchaseItem passwardenItem, PurchaseItem monoItem, IEnumerable<MonoProduct> monoProducts)
        {
            this.dialog = dialog;
 
            PasswardenItem = passwardenItem;
            MonoItem = monoItem;
            // Selection starts on the current plan and nothing here changes it, so Continue opens
            // that plan's URL unless the view sets SelectedItem.
            SelectedItem = passwardenItem;
            MonoProducts = new ObservableCollection<MonoProduct>(monoProducts);
            // Both texts follow the current plan's period: for PtYearly the billed-yearly text is
            // shown and "30 %" is passed into the savings template. A period outside the three
            // cases gives an empty billing text and an empty argument to the template.
            SubscriptionBillingPeriod = passwardenItem.Period switch
            {
                PeriodType.PtMonthly => "SUBSCRIPTION_BILLED_MONTHLY".GetLocalizedString(),
                PeriodType.PtYearly => "SUBSCRIPTION_BILLED_YEARLY".GetLocalizedString(),
                PeriodType.PtDurable => "BILLED_ONCE".GetLocalizedString(),
                _ => String.Empty
            };
            var upgradeToMonoPercentValue = passwardenItem.Period switch
            {
                PeriodType.PtMonthly => "20 %",
                PeriodType.PtYearly => "30 %",
                PeriodType.PtDurable => "50 %",
                _ => String.Empty
            };
            UpgradeToMonoPercent = "UPGRADE_TO_MD_SAVE_PERCENTAGE".GetLocalizedStringWithArg(upgradeToMonoPercentValue);
        }

        public RelayCommand NavigateToWhatIsMDCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Two-letter code of the UI language, for example de for de-DE, which selects
                    // the language of the opened page.
                    var langCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                    Process.Start(new ProcessStartInfo($"https://vendor.example/monodefense/{langCode}/what-is-md?platform=store"));
                }, false);
            }
        }

        public RelayCommand ContinueCommand
        {
            get
            {
                return new RelayCommand(async () => await InternalContinue(), false);
            }
        }

        /// <summary>
        /// IsRequesting is true only while the URL is opened and the dialog closed. The finally
        /// block resets it even when Process.Start throws, and that exception still reaches the
        /// caller.
        /// </summary>
        public async Task InternalContinue()
        {
            try
            {
                IsRequesting = true;
                Process.Start(SelectedItem.URL);
                dialog.Close();
            }
            finally
            {
                IsRequesting = false;
            }
        }
    }
}
