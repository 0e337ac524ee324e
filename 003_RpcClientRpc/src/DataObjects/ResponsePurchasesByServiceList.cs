/*
 * Purchase list response with an interface view; the array stays null when "purchases" is absent.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public interface IResponsePurchasesByServiceList
    {
        PurchaseInfo[] Purchases { get; set; }
    }

    /// <summary>
    /// Several names share each value: None, UNDEFINED and NIL are 0; Month, MONTH and PtMonthly
    /// are 1; Year, YEAR and PtYearly are 2; Lifetime, LIFETIME and PtDurable are 3.
    /// </summary>
    public enum PeriodType
    {
        None,
        Month,
        Year,
        Lifetime,
        UNDEFINED = None,
        NIL = None,
        MONTH = Month,
        YEAR = Year,
        LIFETIME = Lifetime,
        PtMonthly = Month,
        PtYearly = Year,
        PtDurable = Lifetime
    }

    public class ResponsePurchasesByServiceList : ResponseBase, IResponsePurchasesByServiceList
    {
        [JsonProperty("purchases")]
        public PurchaseInfo[] Purchases { get; set; }
    }
}
