/*
 * Wraps another IRestClient so that every verb runs through one retry loop. Each public method
 * packs its call into a lambda and hands it to RequestWithRotate. That method runs the lambda and
 * turns an HTTP 401 reply into SessionException. On a transport failure it asks the shared URL
 * rotator to advance, then runs the lambda again.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;

namespace RpcBase.Client
{
    public class RestClientDecorator : IRestClient
    {
        private readonly IRestClient impl;
        private readonly IRotatorImpl urlRotatorImpl;

        public RestClientDecorator(IRestClient restClient, IRotatorImpl urlRotator)
        {
            impl = restClient;
            urlRotatorImpl = urlRotator;
        }

        public Task<T> GetRequest<T>(object baseUrlKey, CancellationToken token, string path = null, object queryParams = null) 
            => RequestWithRotate(() => impl.GetRequest<T>(baseUrlKey, token, path, queryParams));

        public Task<T> PutRequest<T>(object baseUrlKey, object requestObject, CancellationToken token,
            string path = null, (string name, string value)? customHeader = null)
            => RequestWithRotate(() => impl.PutRequest<T>(baseUrlKey, requestObject, token, path, customHeader));

        public Task<T> PostRequest<T>(object baseUrlKey, object requestObject,  CancellationToken token, string path = null)
            => RequestWithRotate(() => impl.PostRequest<T>(baseUrlKey, requestObject, token, path));

        public Task<T> PostJsonRequest<T>(object baseUrlKey, object requestObject, CancellationToken token, string path = null, object queryParams = null) 
            => RequestWithRotate(() => impl.PostJsonRequest<T>(baseUrlKey, requestObject, token, path, queryParams));

        public Task<T> DeleteRequest<T>(object baseUrlKey, object requestObject, CancellationToken token, 
            string path = null, object queryParams = null) 
            => RequestWithRotate(() => impl.DeleteRequest<T>(baseUrlKey, requestObject, token, path, queryParams));

        public Task<T> PatchRequest<T>(object baseUrlKey, object requestObject, 
            string path, CancellationToken token, object queryParams = null) 
            => RequestWithRotate(() => 
                impl.PatchRequest<T>(baseUrlKey, requestObject, path, token, queryParams));

        public Task<T> PatchJsonRequest<T>(object baseUrlKey, object requestObject, 
            string path, CancellationToken token, object queryParams = null) 
            => RequestWithRotate(() => 
                impl.PatchJsonRequest<T>(baseUrlKey, requestObject, path, token, queryParams));

        private async Task<T> RequestWithRotate<T>(System.Func<Task<T>> action)
        {
            // The starting index is read once, before the first attempt, and passed unchanged to
            // every Next call in this loop.
            var stopIndex = urlRotatorImpl.CurrentUrlsIndex;

            while (true)
            {
                try
                {
                    // The lambda is invoked anew on each pass, so a retry builds and sends a
                    // completely new request rather than replaying the failed one.
                    return await action().ConfigureAwait(false);
                }
                catch (FlurlHttpException e) 
                {
                    // Response is null when no HTTP reply arrived, so only a real 401 reply is
                    // mapped to SessionException. This check comes before rotation, and the
                    // original exception is not attached.
                    if (e.Call.Response?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new SessionException();
                    }
                    else if ((e.InnerException as HttpRequestException) != null && urlRotatorImpl.Next(stopIndex))
                    {
                        // The loop retries only when the failure wraps an HttpRequestException and
                        // Next returns true. A false from Next falls through to the rethrow.
                        continue;
                    }

                    // Any other Flurl error is rethrown with its original stack trace. Exceptions
                    // of other types never enter this catch.
                    throw;
                }
            }
        }
    }
}
