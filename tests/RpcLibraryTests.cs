using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RpcBase.Client;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.RequestBuilding;
using Xunit;

namespace Passwarden.Tests
{
    public class RpcLibraryTests
    {
        internal class InfoProvider : IRestClientInfoProvider
        {
            public string DeviceId
            {
                get { return "device-1"; }
            }
            public string DeviceModel
            {
                get { return "model"; }
            }
            public string Device
            {
                get { return "pc"; }
            }
            public string Platform
            {
                get { return "windows"; }
            }
            public Version PlatformVersion
            {
                get { return new Version(10, 0); }
            }
            public int ApplicationId
            {
                get { return 7; }
            }
            public string ApplicationVersion
            {
                get { return "1.2.3"; }
            }
            public string UserFirstName
            {
                get { return "Ann"; }
            }
            public string UserLastName
            {
                get { return "Lee"; }
            }
            public string ServiceKey
            {
                get { return "vault"; }
            }
        }

        internal class Localizer : IRpcServiceLocalizer
        {
            public string GetLocalized(string arg)
            {
                return arg;
            }
            public string GetLocalizedWithArg(string arg, string value)
            {
                return arg + value;
            }
        }

        private class OneUrl : IRestClientBaseUrlProvider
        {
            private readonly string url;
            public OneUrl(string url)
            {
                this.url = url;
            }
            public string GetBaseUrl(object key)
            {
                return url;
            }
            public void SetBaseUrls((string, string, string) tuple)
            {
            }
        }

        private class NoRotation : IRotatorImpl
        {
            public bool Next(int stopIndex)
            {
                return false;
            }
            public int CurrentUrlsIndex
            {
                get { return 0; }
            }
            public IDisposable SuppressRotate()
            {
                return null;
            }
        }

        private static RpcService Service(LoopbackHttp http)
        {
            return new RpcService(new RequestBuilder(new InfoProvider()),
                new RestClientDecorator(new RestClient(new OneUrl(http.BaseUrl)), new NoRotation()),
                new Localizer());
        }

        [Fact]
        public async Task An_unknown_error_code_carries_the_servers_first_error_text()
        {
            using (var http = new LoopbackHttp(_ => (200, "{\"response\":777,\"errors\":[{\"code\":1,\"long_desc\":\"broken\"}]}")))
            {
                var ex = await Assert.ThrowsAsync<ResponseException>(() => Service(http).GetUserInfo());
                Assert.Equal(777, ex.ResponseCode);
                Assert.Equal("Unknown server error 'broken'", ex.Message);
            }
        }

        [Fact]
        public async Task Response_503_is_an_invalid_session_even_when_success_is_set()
        {
            using (var http = new LoopbackHttp(_ => (200, "{\"response\":503,\"success\":true}")))
            {
                var ex = await Assert.ThrowsAsync<InvalidSessionException>(() => Service(http).GetUserInfo());
                Assert.Equal(503, ex.ResponseCode);
            }
        }
    }
}
