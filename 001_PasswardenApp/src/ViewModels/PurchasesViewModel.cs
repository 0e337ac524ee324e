/*
 * Loads subscription offers from the purchases service into observable lists that the purchases
 * page binds to, and turns a chosen offer into an opened purchase link followed by an account
 * status refresh. GetPurchases sorts each offer into family plans, bundle plans or single plans,
 * then orders the bound lists by priority and flags one best offer in each. Bundle plans and their
 * service list are kept apart, only to feed an upgrade dialog when a single plan with the same
 * period and count is bought. Loading starts when the shell is in its external part and that part
 * navigates to the purchases page while the status is NotLoaded. Logout and ClearSubs reset the
 * lists and status, so the next visit loads again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.Extended;

namespace Passwarden.App.ViewModels
{
    public class PurchasesViewModel : ViewModelBase
    {
        private readonly Passwarden.App.AppServices.PurchasesService purchasesService;
		private readonly IMessenger messenger;
		private readonly Passwarden.App.AppServices.IRequestUIService requestUIService;
		private readonly Passwarden.App.AppServices.IExternalNavigationService externalNavigationService;
		private PurchaseLoaderStatus purchaseLoaderStatus;
        private bool isRequesting;
        private System.Collections.ObjectModel.ObservableCollection<PurchaseItem> itemsSource;
        private System.Collections.ObjectModel.ObservableCollection<PurchaseFamilyItem> familyitemsSource;
        /// <summary>
        /// Bundle offers, never bound to the UI; InternalPurchaseWithMdDailog searches them for a
        /// plan matching the chosen one by period and count.
        /// </summary>
        private List<PurchaseItem> monoPurchases;
        private List<PurchaseFamilyItem> familyPurchases;
        /// <summary>
        /// Services of the first bundle offer that lists any; filled once, because the fill is
        /// skipped while this list already has entries.
        /// </summary>
        private List<MonoProduct> monoProducts;

        /// <summary>
        /// Only the shell part handler is attached here; that handler attaches and detaches the
        /// external navigation handler, so page navigations are seen only while the shell is in its
        /// external part.
        /// </summary>
        public PurchasesViewModel(Passwarden.App.AppServices.PurchasesService purchasesService, IMessenger messenger, IExternalNavigationService externalNavigationService, IShellNavigationService shellNavigationService, Passwarden.App.AppServices.IRequestUIService requestUIService)
        {
            this.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PurchaseItem>();
            this.FamilyItemsSource = new System.Collections.ObjectModel.ObservableCollection<PurchaseFamilyItem>();
            this.monoPurchases = new List<PurchaseItem>();
            this.familyPurchases = new List<PurchaseFamilyItem>();
            this.monoProducts = new List<MonoProduct>();

            this.purchasesService = purchasesService;
            this.requestUIService = requestUIService;
            this.externalNavigationService = externalNavigationService;
            this.messenger = messenger;
            this.messenger.Subscribe(AppMessages.Logout, this, OnLogout, true);

            shellNavigationService.PartChanged += ShellNavigationService_PartChanged;

            this.DevicesPageVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The previous part is checked first, so leaving External detaches the handler and
        /// entering External attaches it.
        /// </summary>
        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (prevPart == ShellNavigationPart.External)
            {
                this.externalNavigationService.Navigated -= ExternalNavigationService_Navigated;
            }
            else if (curPart == ShellNavigationPart.External)
            {
                this.externalNavigationService.Navigated += ExternalNavigationService_Navigated;
            }
        }

        /// <summary>
        /// The handler is async void, so every exception is caught here and none reaches the
        /// navigation service.
        /// </summary>
        private async void ExternalNavigationService_Navigated(CustomNavigationArgs e)
        {
            try
            {
                // The devices page stays visible only while the devices overflow dialog is the
                // open dialog.
                if (SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog != DialogType.DevicesOverflow)
                {
                    this.DevicesPageVisibility = Visibility.Collapsed;
                }

                // Auto-loading needs all three conditions: the purchases page, a NotLoaded status,
                // and ExtraData that is null, not a string, or empty. A failed or finished load
                // therefore never repeats on its own.
                if (e.Content.ToString() == "Passwarden.App.Views.PurchasesPage" && PurchaseLoaderStatus == PurchaseLoaderStatus.NotLoaded && string.IsNullOrEmpty(e.ExtraData as string))
                {
                    await GetPurchases();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Resetting the status to NotLoaded lets the next navigation to the purchases page load
        /// the offers for the new session.
        /// </summary>
        private void OnLogout()
        {
            ItemsSource.Clear();
            FamilyItemsSource.Clear();
            monoPurchases.Clear();
            monoProducts.Clear();
            PurchaseLoaderStatus = PurchaseLoaderStatus.NotLoaded;
        }

        /// <summary>
        /// GetPurchases appends to the existing collections, so the reload command calls this first
        /// to keep offers from appearing twice.
        /// </summary>
        public void ClearSubs()
        {
            try
            {
                ItemsSource.Clear();
                FamilyItemsSource.Clear();
                monoPurchases.Clear();
                monoProducts.Clear();
                PurchaseLoaderStatus = PurchaseLoaderStatus.NotLoaded;
            }
            catch
            {

            }
        }
        /// <summary>
        /// A logger is requested from the log manager on every access rather than stored.
        /// </summary>
        private MetroLog.ILogger Logger { get { return LogManagerFactory.DefaultLogManager.GetLogger<PurchasesViewModel>(); } }
        public PurchaseLoaderStatus PurchaseLoaderStatus
        {
            get { return this.purchaseLoaderStatus; }
            set { Set(ref this.purchaseLoaderStatus, value); }
        }
        public bool IsRequesting
        {
            get { return this.isRequesting; }
            set { Set(ref this.isRequesting, value); }
        }
        public System.Collections.ObjectModel.ObservableCollection<PurchaseItem> ItemsSource
        {
            get { return this.itemsSource; }
            set { Set(ref this.itemsSource, value); }
        }
        public System.Collections.ObjectModel.ObservableCollection<PurchaseFamilyItem> FamilyItemsSource
        {
            get { return this.familyitemsSource; }
            set { Set(ref this.familyitemsSource, value); }
        }

        /// <summary>
        /// Status moves to Loading, then to Loaded, or to LoadingFailed when the service reports no
        /// purchases or any step throws.
        /// </summary>
        public async Task GetPurchases()
        {
			try
			{
                PurchaseLoaderStatus = PurchaseLoaderStatus.Loading;

                // The identifiers passed here pick which product's offers the service loads; no
                // cancellation is possible.
                await purchasesService.LoadAsync("com.zalsator.passwarden", "passwarden",CancellationToken.None);
                if (!purchasesService.isPurchasesAvailable)
                {
                    PurchaseLoaderStatus = PurchaseLoaderStatus.LoadingFailed;
                    return;
                }
                foreach (var sub in purchasesService.Subscriptions)
                {
                    (string, string, string) _priceParts = (string.Empty,string.Empty, string.Empty);
                    // The formatted price is split into the part before the dot, the part after it
                    // and the currency, which the page shows separately.
                    _priceParts = PurchaseItem.DefinePriceParts(sub.FormattedPrice);

                    if (sub.IsFamilySubscription)
                    {
                        // Family offers whose identifier contains either trial marker are left out
                        // of the list.
                        if (sub.Identifier.Contains("7dtrial") || sub.Identifier.Contains("1monthFamily.test.Win.v2"))
                            continue;
                        FamilyItemsSource.Add(new PurchaseFamilyItem
                        {

                            Price = sub.FormattedPrice,
                            PriceBeforeDot = _priceParts.Item1,
                            PriceAfterDot = _priceParts.Item2,
                            Currency = _priceParts.Item3,
                            Period = sub.Period,
                            Count = sub.Count,
                            PlanName = sub.Name,
                            PlanDescription = sub.Description,
                            StoreId = sub.StoreID,
                            Identifier = sub.Identifier,
                            UniqueID = sub.UniqueID,
                            Priority = sub.Priority,
							PurchaseCommand = PurchaseCommand,
                            BilledMounthly = sub.Billedmounthly,
                            BilledOnce = sub.Billedonce,
                            BilledYearly = sub.Billedyearly,
                            URL = sub.Url
                        });
                    }
                    if (!sub.IsFamilySubscription)
                    {
                        // Bundle offers go only into monoPurchases and never appear in the bound
                        // lists.
                        if (sub.IsMdBundle)
                        {
                            monoPurchases.Add(new PurchaseItem
                            {
                                Price = sub.FormattedPrice,
                                PriceBeforeDot = _priceParts.Item1,
                                PriceAfterDot = _priceParts.Item2,
                                Currency = _priceParts.Item3,
                                Period = sub.Period,
                                Count = sub.Count,
                                PlanName = sub.Name,
                                StoreId = sub.StoreID,
                                Identifier = sub.Identifier,
                                UniqueID = sub.UniqueID,
                                Priority = sub.Priority,
                                PurchaseCommand = PurchaseCommand,
                                BilledMounthly = sub.Billedmounthly,
                                BilledOnce = sub.Billedonce,
                                BilledYearly = sub.Billedyearly,
                                URL = sub.Url
                            });
                            // Each service name except the last gets " +" appended; with three
                            // services the first two end in " +" and the third is unchanged, so
                            // the joined names read as one combined offer.
                            if (monoProducts.Count == 0 && sub.MDServices != null && sub.MDServices.Length > 0)
                            {
                                for (int i = 0; i < sub.MDServices.Length; i++)
                                {
                                    if (i + 1 < sub.MDServices.Length)
                                    {
                                        var product = new MonoProduct(sub.MDServices[i]);
                                        product.ProductName += " +";
                                        monoProducts.Add(product);
                                    }
                                    else
                                    {
                                        monoProducts.Add(new MonoProduct(sub.MDServices[i]));
                                    }
                                }
                            }
                        }
                        else if(!(sub.Identifier.Contains("com.ZalsaTor.passwarden.1month.Win.7dtrial.test.v2") || sub.Identifier.Contains("com.ZalsaTor.passwarden.1month.7dtrial.Win.v1")))
                        {
                            // Unlike family and bundle offers, single plans always show "$" as
                            // currency instead of the parsed currency part.
                            ItemsSource.Add(new PurchaseItem
                            {
                                Price = sub.FormattedPrice,
                                PriceBeforeDot = _priceParts.Item1,
                                PriceAfterDot = _priceParts.Item2,
                                Currency = "$",
                                Period = sub.Period,
                                Count = sub.Count,
                                PlanName = sub.Name,
                                PlanDescription = sub.Description,
                                SavePercent = sub.SavePercent,
                                StoreId = sub.StoreID,
                                Identifier = sub.Identifier,
                                UniqueID = sub.UniqueID,
                                Priority = sub.Priority,
                                PurchaseCommand = PurchaseCommand,
                                BilledMounthly = sub.Billedmounthly,
                                BilledOnce = sub.Billedonce,
                                BilledYearly = sub.Billedyearly,
                                URL = sub.Url
                            });
                        }
                    }
                }
                // Replacing the collections through the setters raises property change, so bound
                // views pick up the new order; the highest Priority comes first.
                ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PurchaseItem>(ItemsSource.OrderByDescending(cur => cur.Priority));
                FamilyItemsSource = new System.Collections.ObjectModel.ObservableCollection<PurchaseFamilyItem>(FamilyItemsSource.OrderByDescending(cur => cur.Priority));

                // The best offer is the one with the lowest Priority. With priorities 3, 1 and 2
                // the list shows 3, 2, 1 and the item with 1 is flagged. An empty list makes First
                // throw, which lands in the catch below and marks loading as failed.
                var bestsub = ItemsSource.OrderBy(i => i.Priority).First();
                bestsub.IsBestOffer = true;
                var bestFamsub = FamilyItemsSource.OrderBy(i => i.Priority).First();
                bestFamsub.IsBestOffer = true;

                PurchaseLoaderStatus = PurchaseLoaderStatus.Loaded;
            }
			catch (Exception e)
			{
				// The base error is shown, and LoadingFailed blocks automatic reloads until
				// ClearSubs, logout or the reload command resets the status.
				await this.requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                PurchaseLoaderStatus = PurchaseLoaderStatus.LoadingFailed;
            }
        }

		/// <summary>
		/// Each read of these command properties builds a new command. Items keep the purchase
		/// command instance they were given at load time.
		/// </summary>
		public RelayCommand ReloadPurchasesCommand => new RelayCommand(async () => { ClearSubs(); await GetPurchases(); });

		public RelayCommand<PurchaseItem> PurchaseCommand => new RelayCommand<PurchaseItem>(async (PurchaseItem purchase) => await InternalPurchaseWithMdDailog(purchase));

		/// <summary>
		/// Buys a single plan by identifier, loading offers first if none are present. It searches
		/// only ItemsSource and goes straight to InternalPurchase, so no upgrade dialog is shown.
		/// </summary>
		public async Task PurchaseFromSalesBanner(string purchaseIdentifier)
		{
			// A load already in progress makes this call do nothing rather than start a second
			// load.
			if (PurchaseLoaderStatus == PurchaseLoaderStatus.Loading)
			{
				return;
			}

			if (ItemsSource == null || ItemsSource.Count == 0)
			{
				await GetPurchases();
			}

			if (ItemsSource == null || ItemsSource.Count == 0)
			{
				return;
			}

			var purchase = ItemsSource.FirstOrDefault(cur => cur?.Identifier == purchaseIdentifier);
			if (purchase != null)
			{
				await InternalPurchase(purchase);
			}
		}
        /// <summary>
        /// A single plan with period Month and count 1 matches a bundle with the same period and
        /// count, and opens the upgrade dialog instead of buying directly. Bundles with period NIL
        /// never match, and family items always buy directly.
        /// </summary>
        private async Task InternalPurchaseWithMdDailog(PurchaseItem purchase)
        {
            var dailogPurchase = monoPurchases.FirstOrDefault(cur => cur.Period != PeriodType.NIL && cur.Period == purchase.Period && cur.Count == purchase.Count);
            if (dailogPurchase != null && !(purchase is PurchaseFamilyItem))
            {
                var dailog = new UpgradeToMDDialog(purchase, dailogPurchase, monoProducts);
                await dailog.ShowAsync();
            }
            else
            {
                await InternalPurchase(purchase);
            }
        }
        /// <summary>
        /// The request UI is started before the devices overflow page reloads and always ended in
        /// finally, even when the reload throws.
        /// </summary>
        public RelayCommand ReloadDevices => new RelayCommand(async () => 
        {
            try
            {
                this.requestUIService.StartRequestUIUpdate();
                await SimpleIoc.Default.GetInstance<DialogsManager>().ReloadDevicesOverFlowPage();
            }
            catch (Exception)
            {
            }
            finally
            {
                await this.requestUIService.EndRequestUIUpdate();
            }
        });

        private Visibility devicesPageVisibility;
        public Visibility DevicesPageVisibility
        {
            get => this.devicesPageVisibility;
            set => Set(ref this.devicesPageVisibility, value);
        }

        /// <summary>
        /// Opening the plan's URL counts as the purchase: the result is true once the link opened
        /// and the AccountUpgraded message was sent. The actual payment happens outside the app.
        /// </summary>
        private async Task<bool> InternalPurchase(PurchaseItem purchase)
        {
            var isConfirmed = false;
            try
            {
                IsRequesting = true;
                this.requestUIService.StartRequestUIUpdate();

                System.Diagnostics.Process.Start(purchase.URL);
                messenger.SendEx(AppMessages.AccountUpgraded);
                isConfirmed = true;
            }
            catch (Exception ex)
            {
                await this.requestUIService.EndRequestUIUpdate(RequestUIHelper.PurchaseError);
            }
            finally
            {
                // The open dialog is read at the start of cleanup. A purchase made while any
                // dialog is open also finishes the account's master flow after the status refresh.
                var currentInstance = SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog;
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                IsRequesting = false;
                await this.requestUIService.EndRequestUIUpdate();
                await this.requestUIService.EndRequestUIUpdate();
                // Account status is refreshed whether or not the link opened, so the app reflects
                // any upgrade made before this call.
                await accountService.UpdateAccountStatusAsync(CancellationToken.None);
                if (currentInstance != DialogType.None)
                {
                    await accountService.MasterFinished();
                }
                currentInstance = DialogType.None;
                // The waiting flag is cleared on every path, including when no dialog was open.
                accountService.IsWaitingForMaster = false;
                accountService = null;
            }

            return isConfirmed;
        }

       

        /// <summary>The account site's device page; the ServerUrl setting moves it (App.xaml.cs).</summary>
        public static string ManageDevicesUrl { get; set; } = "http://account.vendor.example/manage-devices";

        /// <summary>
        /// The user info request runs before the page opens. The device page URL carries the
        /// current access token as its accessToken query value.
        /// </summary>
        public async void StartDeviceManagmentUrl()
        {
            IRpcServiceExtended rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            var user = await rpcService.GetUserInfo();
            Process.Start(ManageDevicesUrl + "?accessToken=" + rpcService.CurrentAccessToken);
        }
    }

    /// <summary>
    /// NotLoaded is the only state that lets a navigation start a load. Loading blocks banner
    /// purchases, and LoadingFailed and Loaded both wait for an explicit reset.
    /// </summary>
    public enum PurchaseLoaderStatus
	{
		NotLoaded,
		Loading,
		LoadingFailed,
		Loaded
	}
}
