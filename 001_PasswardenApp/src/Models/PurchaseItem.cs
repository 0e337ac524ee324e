/*
 * Describes one purchasable plan for display through plain auto-properties, which raise no change
 * notification. It also holds a command that starts the purchase and a helper that splits a
 * formatted price.
 */
using System;
using System.Text;
using System.Windows.Input;
using RpcClient.Rpc.DataObjects;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class PurchaseItem : PropertyChangedBase
    {
        public bool IsBestOffer { get; set; }

        public string PlanName { get; set; }
        public int SavePercent { get; set; }
        public string PlanDescription { get; set; }
        public int Priority { get; set; }
        public PeriodType Period { get; set; }
        public int Count { get; set; }
        public string Identifier { get; set; }
        public string UniqueID { get; set; }
        public string StoreId { get; set; }
        public string Price { get; set; }
        public string URL { get; set; }

        public string ProductName { get; set; }

        public string PriceAfterDot { get; set; }

        public string PriceBeforeDot { get; set; }

        public string Currency { get; set; }

        /// <summary>
        /// The three billing flags start false and are independent, and nothing here keeps only one
        /// of them set.
        /// </summary>
        public bool BilledYearly { get; set; } = false;

        public bool BilledMounthly { get; set; } = false;

        public bool BilledOnce { get; set; } = false;

        public bool IsDurableOrSubscription { get; set; } = false;

        /// <summary>
        /// Takes the last two characters as the part after the dot and all earlier characters as
        /// the other part, and the currency returned is always "$". For "12.99", Substring(3) gives
        /// "99" and Remove(3) gives "12.", so the result is ("12.", "99", "$"). A null input, or
        /// one shorter than two characters, throws inside the try and yields three empty strings.
        /// </summary>
        public static (string, string, string) DefinePriceParts(string formattedPrice)
        {
            try {
                var sb = new StringBuilder();
                sb.Capacity = formattedPrice.Length;

                var sb1 = new StringBuilder();
                sb1.Capacity = 2;

                var sb2 = new StringBuilder();

                var sb3 = "$";

                var forCheck = formattedPrice.Substring(formattedPrice.Length - 2);

                return (formattedPrice.Remove(formattedPrice.Length - 2), forCheck, sb3);
            } catch (Exception) {
                return ("", "", "");
            }
        }

        public ICommand PurchaseCommand { get; set; }
    }
}
