/*
 * Resolves the base address of each of five back-end services from a key, for callers that use
 * IRestClientBaseUrlProvider. Endpoints come from the parameterless constructor, can all be moved
 * under one root by the string constructor, and two can later be replaced with SetBaseUrls. The
 * fields are mutable, so later GetBaseUrl calls see those changes.
 */
using System;
using RpcBase.Client;

namespace RpcClient.Rpc
{
    public class RestClientBaseUrlProvider: IRestClientBaseUrlProvider
    {
        private string authApi = "https://dev-auth-api.vault.example/api/v1";
        private string serviceApi = "https://dev-api.vault.example/api/v1";
        private string simplexApi = "https://dev-sales-api.vault.example/api/v1";
        private string sseApi = "https://dev-sse.vault.example";
        private string kcApi = "https://dev-keychain-api.keychain.example/api/v1";

        /// <summary>
        /// Replaces all five initializer values, so every instance starts from these endpoints
        /// before any override.
        /// </summary>
        public RestClientBaseUrlProvider()
        {
            this.authApi = "https://auth-api.vault.example/api/v1";
            this.serviceApi = "https://api.vault.example/api/v1";
            this.simplexApi = "https://sales-api.vault.example/api/v1";
            this.sseApi = "https://sse.keychain.example";
            this.kcApi = "https://keychain-api.keychain.example/api/v1";
        }

        /// <summary>
        /// Moves every endpoint under one root, the app's ServerUrl setting (for example the
        /// server stand-in in stubs/Server); a null or empty root keeps the endpoints above.
        /// </summary>
        public RestClientBaseUrlProvider(string serverUrl) : this()
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                return;
            }
            // TrimEnd strips every trailing slash: root "R//" becomes "R", so auth becomes
            // "R/auth/api/v1" and not "R//auth/api/v1".
            var root = serverUrl.TrimEnd('/');
            this.authApi = root + "/auth/api/v1";
            this.serviceApi = root + "/api/v1";
            this.simplexApi = root + "/sales/api/v1";
            this.sseApi = root + "/sse";
            this.kcApi = root + "/kc/api/v1";
        }

        /// <summary>
        /// Compares with object.Equals, so only the five BaseUrlKey values match; any other key,
        /// null included, throws NotSupportedException.
        /// </summary>
        public string GetBaseUrl(object key)
        {
            if (Equals(key, BaseUrlKey.Auth))
            {
                return this.authApi;
            }

            if (Equals(key, BaseUrlKey.Services))
            {
                return this.serviceApi;
            }

            if (Equals(key, BaseUrlKey.Simplex))
            {
                return this.simplexApi;
            }

            if (Equals(key, BaseUrlKey.KCA))
            {
                return this.kcApi;
            }

            if (Equals(key, BaseUrlKey.SSE))
            {
                return this.sseApi;
            }

            throw new NotSupportedException($"Key '{key}' is not supported");
        }

        /// <summary>
        /// Sets auth from Item1 and simplex from Item3; Item2 is not read, and the other endpoints
        /// keep their values.
        /// </summary>
        public void SetBaseUrls((string, string, string) tuple)
        {
            this.authApi = tuple.Item1;
            this.simplexApi = tuple.Item3;
        }

    }
}
