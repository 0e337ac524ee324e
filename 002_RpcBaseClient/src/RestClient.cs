/*
 * Builds each REST call as one Flurl request chain. The base URL comes from the injected provider
 * by key. An optional path segment and query values are appended, the verb is sent with the
 * cancellation token, and the JSON reply is read into T. Nothing is kept between calls except the
 * provider, so each request resolves its base URL afresh. Failures surface as Flurl exceptions,
 * which RestClientDecorator catches when it wraps this class.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;

namespace RpcBase.Client
{
    public class RestClient : IRestClient
    {
        /// <summary>
        /// GetBaseUrl is called once per request, so a provider that changes its answer between
        /// calls affects the very next request.
        /// </summary>
        private readonly IRestClientBaseUrlProvider baseUrlProvider;
        
        public RestClient(IRestClientBaseUrlProvider baseUrlProvider) 
        {
            this.baseUrlProvider = baseUrlProvider;
        }

        public async Task<T> GetRequest<T>(object baseUrlKey, CancellationToken token, string path = null, 
            object queryParams = null)
        {
            // A null path becomes an empty segment and null query values become an empty string,
            // so the chain never receives null. ResponseContentRead makes the call finish only
            // after the whole body is buffered. ReceiveJson then parses the body with the global
            // serializer that RestClientErrorHandling.Register installs.
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .SetQueryParams((object)queryParams ?? string.Empty)
                .GetAsync(token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }

        public async Task<T> PutRequest<T>(object baseUrlKey, object requestObject, CancellationToken token,
            string path = null, 
            (string name, string value)? customHeader = null)
        {
            // The header is added only when the tuple has a value. Otherwise the same JSON PUT is
            // sent without WithHeader.
            if (customHeader != null)
            {
                return
                    await baseUrlProvider.GetBaseUrl(baseUrlKey)
                        .AppendPathSegment(path ?? string.Empty)
                        .WithHeader(customHeader?.name, customHeader?.value)
                        .PutJsonAsync(requestObject, token, HttpCompletionOption.ResponseContentRead)
                        .ReceiveJson<T>().ConfigureAwait(false);
            }
            else
            {
                return
                    await baseUrlProvider.GetBaseUrl(baseUrlKey)
                        .AppendPathSegment(path ?? string.Empty)
                        .PutJsonAsync(requestObject, token, HttpCompletionOption.ResponseContentRead)
                        .ReceiveJson<T>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// requestObject is sent as a raw string body, so it must be a string or null. Any other
        /// type makes the cast throw InvalidCastException before anything is sent.
        /// </summary>
        public async Task<T> PostRequest<T>(object baseUrlKey, object requestObject,  CancellationToken token, string path = null)
        {
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .PostStringAsync((string)requestObject, token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }

        public async Task<T> DeleteRequest<T>(object baseUrlKey, object requestObject, CancellationToken token, 
            string path = null, object queryParams = null)
        {
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .SetQueryParams((object)queryParams ?? string.Empty)
                .DeleteAsync(token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }

        public async Task<T> PostJsonRequest<T>(object baseUrlKey, object requestObject, CancellationToken token,
            string path = null, object queryParams = null)
        {
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .SetQueryParams(queryParams)
                .PostJsonAsync(requestObject, token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }
        
        /// <summary>
        /// A null requestObject is sent as an empty string body. Any other value must be a string,
        /// or the cast throws. Here path comes before the token and has no default.
        /// </summary>
        public async Task<T> PatchRequest<T>(object baseUrlKey, object requestObject, 
            string path, CancellationToken token, object queryParams = null)
        {
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .PatchStringAsync(requestObject == null ? string.Empty : (string)requestObject, token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }

        /// <summary>
        /// requestObject is serialized to JSON as the PATCH body. The parameter order matches
        /// PatchRequest.
        /// </summary>
        public async Task<T> PatchJsonRequest<T>(object baseUrlKey, object requestObject, 
            string path, CancellationToken token, object queryParams = null)
        {
            return await baseUrlProvider.GetBaseUrl(baseUrlKey)
                .AppendPathSegment(path ?? string.Empty)
                .PatchJsonAsync(requestObject, token, HttpCompletionOption.ResponseContentRead)
                .ReceiveJson<T>().ConfigureAwait(false);
        }
    }
}
