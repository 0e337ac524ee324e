namespace RpcBase.Client
{
    using System.Threading.Tasks;

    /// <summary>
    /// Generic REST client
    /// </summary>
    public interface IRestClient
    {
        /// <summary>
        /// GET Request
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="path">Request path</param>
        /// <param name="queryParams">Query params</param>
        /// <returns>Task with a result</returns>
        Task<T> GetRequest<T>(object baseUrlKey, System.Threading.CancellationToken token,
            string path = null,
            object queryParams = null);

        /// <summary>
        /// PUT Request with JSON object
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="path">Request path</param>
        /// <returns>Task with a result</returns>
        Task<T> PutRequest<T>(object baseUrlKey, object requestObject, System.Threading.CancellationToken token,
            string path = null, (string name, string value)? customHeader = null);

        /// <summary>
        /// POST Request with JSON object
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="path">Request path</param>
        /// <returns>Task with a result</returns>
        Task<T> PostRequest<T>(object baseUrlKey, object requestObject, System.Threading.CancellationToken token,
            string path = null);

        /// <summary>
        /// POST Request with JSON object
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="path">Request path</param>
        /// <param name="queryParams">Query parameters</param>
        /// <returns>Task with a result</returns>
        Task<T> PostJsonRequest<T>(object baseUrlKey, object requestObject, System.Threading.CancellationToken token,
            string path = null, object queryParams = null);

        /// <summary>
        /// DELETE Request with JSON object
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="path">Request path</param>
        /// <param name="queryParams">Query parameters</param>
        /// <returns>Task with a result</returns>
        Task<T> DeleteRequest<T>(object baseUrlKey, object requestObject, System.Threading.CancellationToken token,
            string path = null, object queryParams = null);

        /// <summary>
        /// PATCH Request with default content type (not json)
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="path">Request path</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="queryParams">Query parameters</param>
        /// <returns>Task with a result</returns>
        Task<T> PatchRequest<T>(
            object baseUrlKey,
            object requestObject,
            string path,
            System.Threading.CancellationToken token,
            object queryParams = null);

        /// <summary>
        /// PATCH Request with JSON content type
        /// </summary>
        /// <typeparam name="T">Result type</typeparam>
        /// <param name="baseUrlKey">Base Url key</param>
        /// <param name="requestObject">Json object to be sent as request body</param>
        /// <param name="path">Request path</param>
        /// <param name="token">Cancellation token</param>
        /// <param name="queryParams">Query parameters</param>
        /// <returns>Task with a result</returns>
        Task<T> PatchJsonRequest<T>(
            object baseUrlKey,
            object requestObject,
            string path,
            System.Threading.CancellationToken token,
            object queryParams = null);
    }
}
