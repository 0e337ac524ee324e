/*
 * Holds the purchase catalog fetched from the RPC service. LoadAsync requests the plan list for
 * the given product and for a second, teams product. It skips one sale identifier, wraps each
 * remaining PurchaseInfo in a SubscriptionItem and marks purchases as available. ClearOldInfo and
 * ClearAll reset the availability flag and the stored keys, and ClearAll also empties
 * Subscriptions on logout. GetPurchasesList returns a single raw list without touching any cached
 * state.
 */
using System;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.Extended;
using System.Collections.Generic;
using System.Threading.Tasks;
using RpcClient.Rpc;
using System.Linq;
using System.Threading;
using MetroLog;
using Passwarden.App.Helpers;
using GalaSoft.MvvmLight.Messaging;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices {
    
    public class PurchasesService
    {
        /// <summary>
        /// Evaluated on every access, fetching a logger from the default log manager each time.
        /// </summary>
        static ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<PurchasesService>();
        private readonly IRpcServiceExtended rpcService;
        private readonly IMessenger messenger;
        private string PurchaseMicrosoftKey;

        public string SubscriptionMicrosoftKey;
        public IResponsePurchasesByServiceList purchasesByServiceList;
        public readonly AccountService accountService;
        private readonly ISettings settings;
        public readonly IAccountStatus accountStatus;
        public readonly IRpcService rpcService2;
        public bool isPurchasesAvailable = false;
        
        public PurchasesService(IRpcServiceExtended rpcService, GalaSoft.MvvmLight.Messaging.IMessenger messenger, AccountService accountService, ISettings settings)
        {
            this.rpcService = rpcService;
            this.messenger = messenger;
            this.accountService = accountService;
            this.settings = settings;
        }

        public IResponsePurchasesByServiceList PurchasesByServiceList => purchasesByServiceList;
        public List<SubscriptionItem> Subscriptions { get; set; }
        

        public async Task LoadAsync(string service, string product, CancellationToken token = default(CancellationToken))
        {
            // Reuses the existing list instance when there is one, so holders of that reference
            // see it emptied and refilled rather than replaced.
            if (Subscriptions == null)
            {
                Subscriptions = new List<SubscriptionItem>();
            }
            else
            {
                Subscriptions.Clear();
            }

            // The two requests run one after the other. A failure or cancellation in either
            // propagates, leaving Subscriptions empty and the availability flag unchanged.
            var firstReq = await rpcService.GetPurchasesByServiceListAsync(service, product, token);
            var secondReq = await rpcService.GetPurchasesByServiceListAsync(service, "passwarden_teams", token);

            // Results of the first request come first, so plans keep the order: requested product,
            // then teams product.
            var request = firstReq.Purchases.Concat(secondReq.Purchases).ToArray();
            firstReq.Purchases.Concat(secondReq.Purchases).ToArray();

            foreach (var info in request)
            {
                // Any purchase whose identifier contains this sale identifier is skipped entirely.
                if (!info.Identifier.Contains("web.Passwarden.Lifetime-flash-sale-2021"))
                {
                    // Only an exact, case-sensitive match on this service name makes a family
                    // subscription; every other purchase is added as an individual plan.
                    if (info?.Service == "PASSWARDEN_TEAMS")
                    {
                        info.PlanName = info.PlanName;
                        // FormattedPrice is the integer cost as plain text; for example, a cost of
                        // 4999 becomes "4999" with no currency formatting.
                        SubscriptionItem item = new SubscriptionItem(info)
                        {
                            IsFamilySubscription = true,
                            FormattedPrice = info.Cost.ToString()
                        };
                        Subscriptions.Add(item);
                        continue;
                    }

                    info.PlanName = info.PlanName;
                    SubscriptionItem item2 = new SubscriptionItem(info)
                    {
                        IsFamilySubscription = false,
                        FormattedPrice = info.Cost.ToString()
                    };
                    Subscriptions.Add(item2);
                }
            }

            // Set only after the whole list has been built.
            isPurchasesAvailable = true;
        }

        /// <summary>
        /// Unlike ClearAll, this leaves Subscriptions untouched.
        /// </summary>
        public void ClearOldInfo()
        {
            isPurchasesAvailable = false;
            PurchaseMicrosoftKey = null;
            SubscriptionMicrosoftKey = null;
        }

        public bool IsPurchasesAvailable()
        {
            return isPurchasesAvailable;
        }

        private async void DoDelayedUpdateAccountStatus(int tryTimes = 5)
        {
            var retry = new RetryHelper<bool>(tryTimes, 5000, i => i);
            // The expiration is captured before refreshing, so each attempt can compare it with
            // the refreshed status.
            var timeBeforeUpdate = accountService.AccountStatus.Expiration;
            await retry.Run(
                async (token, i) =>
                {
                    try
                    {
                        await accountService.UpdateAccountStatusAsync(token).ConfigureAwait(false);
                    }
                    catch (ResponseException e)
                    {
                        // A response error is logged and reported as true, the same result as an
                        // expiration that did not move backwards.
                        Logger.Warn("Error delayed update account status", e);
                        return true;
                    }

                    // For example, an expiration that stayed the same or moved later returns true;
                    // an earlier one returns false.
                    return timeBeforeUpdate <= accountService.AccountStatus.Expiration;
                });
        }

#pragma warning disable CS1998 // This async method lacks 'await' operators and will run synchronously. Consider using the 'await' operator to await non-blocking API calls, or 'await Task.Run(...)' to do CPU-bound work on a background thread.

        /// <summary>
        /// Clear all purchases array, call this method on logout.
        /// </summary>
        public async Task<bool> ClearAll()
        {
            // Contains no await, so it completes synchronously; false is returned only if clearing
            // throws.
            try
            {
                isPurchasesAvailable = false;
                PurchaseMicrosoftKey = null;
                SubscriptionMicrosoftKey = null;
                // Null-conditional because Subscriptions stays null until the first LoadAsync.
                Subscriptions?.Clear();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
#pragma warning restore CS1998 // This async method lacks 'await' operators and will run synchronously. Consider using the 'await' operator to await non-blocking API calls, or 'await Task.Run(...)' to do CPU-bound work on a background thread.

        public async Task<IResponsePurchasesByServiceList> GetPurchasesList(string service, string product, CancellationToken token = default(CancellationToken))
        {
            // Passes the RPC response through unchanged, without filtering it or touching
            // Subscriptions.
            var request = await rpcService.GetPurchasesByServiceListAsync(service, product, token);
            return request;
        }

    }


}
