/*
 * Wraps an RPC PurchaseInfo for display. Most properties read straight through to it, while store
 * values, flags and the formatted price are set from outside. Period is worked out lazily from the
 * first non-empty period string in the inner info, and on that read it also sets the three billing
 * flags.
 */
using GalaSoft.MvvmLight.Ioc;
using RpcClient.Rpc.DataObjects;
using System;
using System.Linq;

namespace Passwarden.App.AppServices {
    public class SubscriptionItem {

        public SubscriptionItem(PurchaseInfo info)
        {
            this.info = info;
        }

        /// <summary>
        ///     Inner Purchase Info from RPC for product
        /// </summary>
        private readonly PurchaseInfo info;

        /// <summary>
        /// Period recomputes on every read while this equals UNDEFINED.
        /// </summary>
        private PeriodType period;

        public bool IsFamilySubscription { get; set; }

        public bool IsBestSeller { get; set; }

        public string Name => info.PlanName;
        public string Description => info.Description;
        public string Url => info.URL;

        public int StoreCost { get; set; }

        public int Price => info.Cost;

        public bool IsMdBundle => info.MdBundle;
        public string[] MDServices => info.PurchaseInfoServices.Services;
        /// <summary>
        /// A missing priority counts as 0.
        /// </summary>
        public int Priority => info.Priority.GetValueOrDefault();

        public int Count => info.PackageCount;
        public int SavePercent { get; set; }

        public string Identifier =>
            info.Identifier;

        public string UniqueID => info.Id;

        public string StoreID { get; set; }

        public string FormattedPrice { get; set; }

        public bool IsDurableOrSubscription { get; set; }

        public string PurchaseDescription { get; set; }

        public bool Billedmounthly { get; set; }

        public bool Billedyearly { get; set; }

        public bool Billedonce { get; set; }

        public PeriodType Period
        {
            get
            {
                if (period == PeriodType.UNDEFINED)
                {
                    // This local shadows the field; the assignments below use this.period to reach
                    // the field.
                    var period = info.PurchaseInnerInfo.FirstOrDefault(i => !string.IsNullOrEmpty(i.Period))?.Period;
                    // For example, "100 years" maps to LIFETIME, "1 month" to MONTH and "1 year"
                    // to YEAR. The substring tests are case-sensitive and run in that order, so a
                    // string containing both month and year counts as monthly; no match leaves the
                    // flags unchanged.
                    if (period == "100 years")
                    {
                        this.period = PeriodType.LIFETIME;
                        Billedonce = true;
                        Billedmounthly = false;
                        Billedyearly = false;
                    }
                    else if (period != null && period.Contains("month"))
                    {
                        this.period = PeriodType.MONTH;
                        Billedonce = false;
                        Billedmounthly = true;
                        Billedyearly = false;
                    }
                    else if (period != null && period.Contains("year"))
                    {
                        this.period = PeriodType.YEAR;
                        Billedonce = false;
                        Billedmounthly = false;
                        Billedyearly = true;
                    }
                }
                // The billing flags change only when Period is read, so they keep their earlier
                // values until then.
                return this.period;
            }
        }
    }
}
