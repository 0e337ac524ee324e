/*
 * Base types for get responses map the JSON "data" field to an array of T or to a single T, and
 * each constructor passes 0 to ResponseBase.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public class GetResponseBase : ResponseBase
    {
        protected GetResponseBase() : base(0)
        {

        }
    }


    public class GetResponseBase<T> : ResponseBase
    {
        [JsonProperty("data")]
        public T[] Data { get; set; }


        protected GetResponseBase() : base(0)
        {

        }
    }

    /// <summary>
    /// Use this form when "data" holds one object rather than an array.
    /// </summary>
    public class GetResponseBaseSingle<T> : ResponseBase
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        protected GetResponseBaseSingle() : base(0)
        {

        }
    }
}
