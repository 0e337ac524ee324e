/*
 * Drives the trial-choice page. It loads the store's subscriptions, turns the personal and family
 * trial plans it finds into bindable purchase items with localized price texts, and tracks
 * progress in PurchaseLoaderStatus. The constructor resolves its services from the container and
 * starts the load without waiting for it, so the view gets results through property-change
 * notifications as they arrive. Callers switch the title and description between the first-trial
 * and device-limit variants. SkipCommand leaves the page, sends the trial request and starts the
 * blurred request UI update.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;

namespace Passwarden.App.ViewModels
{
    public class TrialPageViewModel: ViewModelBase
    {
        /// <summary>
        /// These statics are filled at type initialization and assigned again by every constructor
        /// call, so all instances share the latest container instances.
        /// </summary>
        private static IMailingService mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
        private static ITrialService trialService = SimpleIoc.Default.GetInstance<ITrialService>();
        private static ISettings settings = SimpleIoc.Default.GetInstance<ISettings>();
        private IMessenger messenger;
        private readonly PurchasesService purchasesService;
        private readonly IRequestUIService requestUIService; 
        private IBlurRequestUIService blurRequestUIService;
        private readonly IExternalNavigationService externalNavigationService;
        private AccountService accountService;
        /// <summary>
        /// Each property below raises change notification through Set, which fires only when the
        /// new value differs from the stored one.
        /// </summary>
        public PurchaseLoaderStatus PurchaseLoaderStatus
        {
            get => purchaseLoaderStatus;
            set => Set(ref purchaseLoaderStatus, value);
        }
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }
        public PurchaseItem ItemSource
        {
            get => itemSource;
            set => Set(ref itemSource, value);
        }
        public PurchaseFamilyItem FamilyItemSource
        {
            get => familyItemSource;
            set => Set(ref familyItemSource, value);
        }
        public string FamilyPrice
        {
            get => familyPrice;
            set => Set(ref familyPrice, value);
        }
        public string PersonalPrice
        {
            get => personalPrice;
            set => Set(ref personalPrice, value);
        }
        public string PageDescription
        {
            get => pageDescription;
            set => Set(ref pageDescription, value);
        }
        public string PageTitle
        {
            get => pageTitle;
            set => Set(ref pageTitle, value);
        }
        private PurchaseLoaderStatus purchaseLoaderStatus; 
        private bool isRequesting;
        private PurchaseItem itemSource;
        private PurchaseFamilyItem familyItemSource;
        private string familyPrice;
        private string personalPrice;
        private string pageDescription;
        private string pageTitle;
        public TrialPageViewModel()
        {
            mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            settings = SimpleIoc.Default.GetInstance<ISettings>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            blurRequestUIService = SimpleIoc.Default.GetInstance<IBlurRequestUIService>();
            purchasesService = SimpleIoc.Default.GetInstance<PurchasesService>();
            accountService = SimpleIoc.Default.GetInstance<AccountService>();

            // Not awaited: the constructor returns while loading continues. Failures become
            // LoadingFailed inside GetPurchases rather than being thrown here.
            GetPurchases();
            ChangePageTitle("firstTrial");
        }

        public async Task GetPurchases()
        {
            try
            {
                // Loading is published first so the view can show progress until one of the end
                // states, Loaded or LoadingFailed, is set.
                PurchaseLoaderStatus = PurchaseLoaderStatus.Loading;
                try
                {
                    // A failed load and a load that reports purchases as unavailable end the same
                    // way. The throw below reuses this catch, which marks the load failed and
                    // returns before any items or prices are built.
                    await purchasesService.LoadAsync("com.zalsator.passwarden", "passwarden");
                    if (!purchasesService.isPurchasesAvailable)
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    PurchaseLoaderStatus = PurchaseLoaderStatus.LoadingFailed;
                    return;
                }
                
                foreach (var subscription in purchasesService.Subscriptions)
                {
                    (string, string, string) priceParts = ("", "", "");
                    // Splits the subscription's formatted price into the three parts stored below
                    // as the part before the dot, the part after it and the currency.
                    priceParts = PurchaseItem.DefinePriceParts(subscription.FormattedPrice);

                    // Identifiers are matched by substring here, then the item is read from the
                    // first subscription whose identifier equals the same string exactly. The
                    // family plan is accepted only when the store marks it as a family
                    // subscription; otherwise FamilyItemSource stays null.
                    if (subscription.Identifier.Contains("com.ZalsaTor.passwarden.1monthFamily.test.Win.v2"))
                    {
                        if (subscription.IsFamilySubscription)
                        {
                            var subs = purchasesService.Subscriptions.FirstOrDefault(i =>
                                i.Identifier == "com.ZalsaTor.passwarden.1monthFamily.test.Win.v2");
                            FamilyItemSource = new PurchaseFamilyItem
                            {
                                Price = subs.FormattedPrice,
                                PriceBeforeDot = priceParts.Item1,
                                PriceAfterDot = priceParts.Item2,
                                Currency = priceParts.Item3,
                                Period = subs.Period,
                                Count = subs.Count,
                                PlanName = subs.Name,
                                PlanDescription = subs.PurchaseDescription,
                                StoreId = subs.StoreID,
                                Identifier = subs.Identifier,
                                UniqueID = subs.UniqueID,
                                Priority = subs.Priority,
                                BilledMounthly = subs.Billedmounthly,
                                BilledOnce = subs.Billedonce,
                                BilledYearly = subs.Billedyearly,
                                IsDurableOrSubscription = subs.IsDurableOrSubscription,
                                URL = subs.Url
                            };
                            // The price sentence is the localized template filled with the plan's
                            // full formatted price, not with the split parts.
                            FamilyPrice = "CHOOSE_TRIAL_PRICE_DESCRIPTION".GetLocalizedStringWithArg(FamilyItemSource.Price);
                        }
                    }
                    else if (subscription.Identifier.Contains("com.ZalsaTor.passwarden.1month.Win.7dtrial.test.v2"))
                    {
                        var subs = purchasesService.Subscriptions.FirstOrDefault(i =>
                            i.Identifier == "com.ZalsaTor.passwarden.1month.Win.7dtrial.test.v2");
                        // The personal plan is stored in the PurchaseItem-typed ItemSource as a
                        // PurchaseFamilyItem; no family flag is checked for it.
                        ItemSource = new PurchaseFamilyItem
                        {
                            Price = subs.FormattedPrice,
                            PriceBeforeDot = priceParts.Item1,
                            PriceAfterDot = priceParts.Item2,
                            Currency = priceParts.Item3,
                            Period = subs.Period,
                            Count = subs.Count,
                            PlanName = subs.Name,
                            PlanDescription = subs.PurchaseDescription,
                            StoreId = subs.StoreID,
                            Identifier = subs.Identifier,
                            UniqueID = subs.UniqueID,
                            Priority = subs.Priority,
                            BilledMounthly = subs.Billedmounthly,
                            BilledOnce = subs.Billedonce,
                            BilledYearly = subs.Billedyearly,
                            IsDurableOrSubscription = subs.IsDurableOrSubscription,
                            URL = subs.Url
                        };
                        PersonalPrice = "CHOOSE_TRIAL_PRICE_DESCRIPTION".GetLocalizedStringWithArg(ItemSource.Price);
                    }
                }
                // Loaded is set even when neither plan was found. The checks below then give each
                // missing plan the localized purchase error as its price text, so both price texts
                // are filled.
                PurchaseLoaderStatus = PurchaseLoaderStatus.Loaded;

                if(ItemSource == null)
                {
                    PersonalPrice = "PURCHASE_ERROR".GetLocalizedString();
                }
                if(FamilyItemSource == null)
                {
                    FamilyPrice = "PURCHASE_ERROR".GetLocalizedString();
                }
            }
            catch (Exception e)
            {
                // Any other failure while building the items also ends in LoadingFailed, and items
                // already built stay in place.
                PurchaseLoaderStatus = PurchaseLoaderStatus.LoadingFailed;
            }
        }
        public void ChangePageTitle(string title)
        {
            // Only the two known keys change the title; any other value leaves PageTitle as it
            // was.
            switch (title)
            {
                case "firstTrial":
                    PageTitle = "CHOOSE_TRIAL_SCREEN_TITLE".GetLocalizedString();
                    break;
                case "devicesLimit":
                    PageTitle = "ALERT_DEVICE_LIMIT_TITLE".GetLocalizedString();
                    break;
            }
        }
        public void ChangePageDescription(string title)
        {
            // The argument is not read: every call sets the device-limit description.
            PageDescription = "ALERT_DEVICE_LIMIT_DESCRIPTION".GetLocalizedString();
        }

        public RelayCommand SkipCommand
        {
            get
            {
                // The steps run in order: the dialog tracker is reset, the page is told to
                // navigate away, and this view model is cleaned up (ViewModelBase.Cleanup
                // unregisters it from its MvvmLight messenger). Only then is the trial request
                // sent.
                return new RelayCommand(async () =>
                {
                    try
                    {
                        SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
                        this.messenger.SendEx(AppMessages.NavigateFromTrial);
                        this.Cleanup();
                        trialService.SendTrialRequest();
                    }
                    catch (Exception e)
                    {

                        // ignored
                    }
                    finally
                    {
                        // Runs in finally, so the request UI update starts even if one of the
                        // steps above throws.
                        blurRequestUIService.StartRequestUIUpdate("");
                    }
                }, false);
            }
        }
    }
}
