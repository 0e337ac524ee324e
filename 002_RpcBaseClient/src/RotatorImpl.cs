using System;

namespace RpcBase.Client
{
    using System.Linq;
    using System.Threading;

    using Flurl.Http;

    using Newtonsoft.Json;

    using NLog;

    /// <summary>
    /// Rotator implementation class
    /// </summary>
    public class RotatorImpl : IRestClientBaseUrlProvider
                                  , IRotatorImpl
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IRestClientBaseUrlProvider baseUrlProvider;

        private readonly IRotatorDecoder rotatorDecoder;

        /// <summary>
        /// Index of current url set in urls array
        /// </summary>
        public int CurrentUrlsIndex { get; private set; } = 0;

        /// <summary>
        /// Lock object
        /// </summary>
        private readonly object lockObject = new object();
                                  
        private (string AuthorizationUrl,
                string RemoteBackendUrl,
                string MobileNotificationsUrl)[] generatedUrls = 
        {
            (
                 AuthorizationUrl: "https://auth.vendor-backend.example/api/v1",
                 RemoteBackendUrl: "https://RpcBase.vpn-app.example/api/v1/",
                 MobileNotificationsUrl: "https://api.vendor-backend.example/api/v1"
            )
        };

        /// <summary>
        /// Indicates if we should start rotate
        /// </summary>
        private static readonly AsyncLocal<bool> SuppressRotateAsyncValue = new AsyncLocal<bool>();

        /// <summary>
        /// Indicates if we are allowed to rotate
        /// </summary>
        public bool IsSuppressRotate => SuppressRotateAsyncValue.Value;

        /// <summary>
        /// Return fake IDisposable, so it can be used with using(SuppressRotate())
        /// </summary>
        /// <returns></returns>
        public IDisposable SuppressRotate()
        {
            SuppressRotateAsyncValue.Value = true;
            return new TransactOperation(() => 
            {
                SuppressRotateAsyncValue.Value = false;
            });
        }

        /// <summary>
        /// Callback funciton to notify when new urls were generated
        /// </summary>
        public Action<(string AuthorizationUrl,
            string RemoteBackendUrl,
            string MobileNotificationsUrl)> callbackUrls { get; set; }

        private readonly string ExistedToken = "J3veZwMWqWcRWwODj07BEpYMTF9eiCrn76HEYH7uj0SHkuVLM5fqjdgvb/QzpZWiuH9udAQxhVfQ35iqfnPMuIjZ4z48Oiwf8FkTAz2yXrXvDNjL0E3dS34vNyOaU4JNpvaxGHtc9M+zo1VSzqd1X8tMUp/ZR97L+fu2imIRLtRXGqVp2WH4zZK2oaGp9e54BV3LNWp8kpx/d3oF/jYCzNOh1LVTlj+Vhh2aBlMuqXRTW0/EB9+R6XJ3bdhugxc0wrzWlzZw01mtDjiKuKbMx0vgwjrF9zL7QtBec3VBvrdPJst4gn17XtHEtcyGodWk83u0cMnF+CwUMNXARzGl0HunPJ4S25PdFnAAtrMW+USFylHQh6lBpn5ys34emgKaU2K8Z4wIxHd2wFOdJXPaR1/FnTspM/caJTBuWEJ0nSPdf1ZzMoCqS56y9zqNT8ZCsAjQ1h8J8rGsRB1SbtIGs/Nc0xJKZwXu7dvYzJ5SpYa0I0W1rpWzdQ6CdTDEvrFUfPOcdUaz6/7Mn7wTqF2JothnpXwwKW8/jx0y8zMNzTn+g6ilMOX5ewtvuELzKGkKZMYPlVt4kj3E3p99c+CpB3KDm1Q0x696aJXQ+yR11sIJKJnOXEY39jL8SGPAxSuZv8Ks9bu7Bih91iWq3PL3G3G27s/rByk4A/QeA/SmRFFmSW0JNM362z/wKhkPc/FEfogOoyDerjndIKMBUNB4MFhsNeNevg+JC8JjV3sQEYCFkqPBy4L82x4onBeoAHTfpGVUH+JBX2qcnNF4+8KIVvYIKw9fa4vkcuZz5NG5n5eF1A5Nu2AHEegL5z6BjpUfONUdTc3d8HPl3SqlPmVoEQT8C9WC4ckLy8FToJsK4Yq9S3LXmLbt99vyTP7xIMnmdu5tokZakMQhEqLchKJXhOJuqPyT5hQuCDeu/IXb4Mqsz+j66AU6k1YbPe+gGQLq15eLGmuaDz+z+2uMMnsWl/QM6qZ8DBdDRV0XlYSiY05nW82TfTksm5s5h0QoBTQ0opVHRtXLuO2UF8+XWfMIOYz6qI93pbMmIWukDXYEL3VwXsklx/dEYh2ID+YY0fxIs3I05soGImZiwIwDCrcXocNz5z2gcEsF74qF0oZiZt7/ZX+996QWNcxgBafwLWpnFj8NfFw8fwdmcgZkiZtnzCAm79+1rPDQ5cfL+Tex5TG0lBUC4hkIVe14yfdSfLp9lK9EEM3CDsHeHKKRnhP7b0DM9isfgmjuLDGjEi1xLL4E5O8d7HbS5EL9mYVywBBQkI6BbVX82mQYM79rj5ZGe9lZD0ZvaAmnR3gNpRQr3EkCBRFPqjpxwwIEG5XkD9vqYS436xxQaBh4FoMe1no6FiRgtoqZuJCzsK98uC5N38A01Qk6kVRgGLBbIuXXw4LJ0dwOGpVhU4wHL23FLFLGYKwA/rVqO23Zjg9JPVBQsKurMH34uMR4IhyU6Tblis/hgbaugdgKSkMhobYsj1B4xI6qVw0R53uWeGeOq4hCHJCWDz2Vt4oQ0dWyYiz52WtUjyXZzUQ6SRhsj0SXg7lhFoXuCVgu29Fc4aQqQVZbR/jBkVM9wGa6NfXnrRw4WJcPKfUHrU92arff0XfXEtziL4is4Zg4em1o+7QapIOIXss7er00F7iu6gg5pfMmHOzHKuGqcF3gui2NQOgl8XnwnY6tDcZg64K49pqMS0B46HXT5B9xkVFXP81ofGII/ihD0pswFbeFRi6tvaCxGsBO37MuBF4+xyLSJitRHWQw99Tp72ZVjln0EPcVDrPVr7rjTW5ffMsVMD1qxsAXl/09t33feK1+wZk6TfenIv0P/ASpZt33t5jhxIEwNkcUEGRPxHD/QDPwNaxPobm29G/81izSclwKVC6EG+CRX2SF6AdqkGuX3HY1UuLo1uoSNqWT5gF8wdk0HNsXoXoovcwKWiZRSigt5DpecvBwaySQVHIVue62I7bOy0i3xUnvmQ33O1IzHsLkiG7MvGKu2A3oM/Zus4xBzgLWKMpHzw3LsxA38hFOknV7mCxV4+Niashh1qMMwR3/HHt6YZKzNc7BbAtCPd3crjiAMLnUB4kxTiCHhPTBhRu7fFqFcOt96naDrWWLI0Fuli+yh3/WAEbxBf9VSFduHoYbNdiUQ5aWIe2lTTYcDfBlAQX0f5piFSvKKn10e2K2RBPeP0jAwp0UXwYjtEpz+c4atXmApxaN8/6gIP6sAFjZkJz/nD5Cd4AlG1PliGKoDNViCte9vkPG5gCQp+RaTxqOSuJDq7DJ3EBMLLvEGQ2xIGo6p+4GFD44G7+eSMfu4EBO2hRIpC4sPbsxopWXF4Y0o3Z/AkgTh9KiLl0vWumio2biz56PNhuirkL8ZBUskZt7/VFVW0mcwhJihwbwpCeA6srz/UPdRBSx70zxsfT48jthWdNFvcH5WxUcpySkDlyYWOcT8UC4wwLG0MG0yGmLbLWtpp2aPgUFCy3h2Fu5YUkH4puaPrVL9XYCWBwwTpY0M3QzEqtho13NkVtYK2eV4hOjVbdIFOGjAD/gttPL1ueKaZHgZQAs";

        /// <summary>
        /// Get urls from RU, BR side hosted meta data
        /// </summary>
        private readonly string[] tokensUrls = 
        {
            // AWS
                "https://mirror1-a1b2c3.ssl.cf1.rackcdn.com/token_ws.txt",

                "https://mirror2-d4e5f6.ssl.cf6.rackcdn.com/token_ws.txt",

                "https://mirror3-a7b8c9.ssl.cf4.rackcdn.com/token_ws.txt",

                "https://s3-sa-east-1.amazonaws.com/mirror-token-sa/token_ws.txt",

                "https://s3-us-west-1.amazonaws.com/mirror-token-na/token_ws.txt",

                "https://s3.eu-central-1.amazonaws.com/mirror-token-eu/token_ws.txt",

                "https://s3-ap-southeast-1.amazonaws.com/mirror-token-ap/token_ws.txt",

                // direct links
                "https://static.vendor.example/token/token_ws.txt",

                "https://mirror-check.example/token_ws.txt",

                "https://geo.vendor-cdn.example/token/token_ws.txt",

                // github - backup
                "https://bitbucket.org/example-vendor/token/raw/0000000000000000000000000000000000000000/token_ws.txt",

                "https://raw.githubusercontent.com/example-vendor/token/master/token_ws.txt",

                "https://gitlab.com/ExampleVendor/Project/raw/master/token_ws.txt",

                "https://pastebin.com/dl/EXAMPLE01",

                //DIGITAL OCEAN - Backup
                "https://mirror.ams3.digitaloceanspaces.com/token_ws.txt",

                // External SERVICES
                // google
                "https://drive.google.com/uc?export=download&id=EXAMPLE_FILE_ID",

                // onedrive
                "https://onedrive.live.com/download?cid=EXAMPLECID&resid=EXAMPLECID%21106&authkey=EXAMPLEAUTHKEY",

                // screencloud
                "https://content.screencast.com/users/example.user/folders/Default/media/00000000-0000-0000-0000-000000000000/token_ws.txt?downloadOnly=true",

                // Dropbox External SERVICES
                "https://www.dropbox.com/s/examplefileid/token_ws.txt?dl=1",

                // nihaocloud
                "https://app.nihaocloud.com/f/example0001/?dl=1",

                // emergency
                // google
                "https://drive.google.com/uc?export=download&id=EXAMPLE_FILE_ID",

                // onedrive
                "https://onedrive.live.com/download?cid=EXAMPLECID&resid=EXAMPLECID%21106&authkey=EXAMPLEAUTHKEY",

                // screencloud
                "https://content.screencast.com/users/example.user/folders/Default/media/00000000-0000-0000-0000-000000000000/token_ws.txt?downloadOnly=true",

                // Dropbox External SERVICES
                "https://www.dropbox.com/s/examplefileid/token_ws.txt?dl=1",

                // nihaocloud
                "https://app.nihaocloud.com/f/example0001/?dl=1",

                // DO AM
                "https://mirror.do.am/token_ws.txt",

                // Yandex
                "https://getfile.dokpub.com/yandex/get/https://yadi.sk/i/exampleFileId",

                // cloud mail ru
                "https://cloclo37.datacloudmail.ru/weblink/view/EXAMPLE/example/token_ws.txt?etag=EXAMPLEETAG",

                // nihaocloud
                "https://app.nihaocloud.com/f/example0002/?dl=1"
        };
                               
        class DecodedJson
        {
            [JsonProperty("domain")]
            public string Domain { get; set; }

            [JsonProperty("api_vp")]
            public string Api_vp { get; set; }

            [JsonProperty("api_sx")]
            public string Api_sx { get; set; }

            [JsonProperty("auth_sx")]
            public string Auth_sx { get; set; }
        }

        private bool GenerateMirrorUrl()
        {
            Logger.Info("Start loading token");
            if (!IsExistedTokenFailed) 
            {
                return ProcessEncryptedToken(this.ExistedToken);
            }

            var encryptedToken = this.tokensUrls.AsParallel()
                .Select(i =>
                {
                    try
                    {
                        return i.GetAsync().ReceiveString().Result;
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(i => !string.IsNullOrEmpty(i))
                .FirstOrDefault();

            return ProcessEncryptedToken(encryptedToken);
        }

        private bool IsExistedTokenFailed = false;

        private bool ProcessEncryptedToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                Logger.Error("Token wasn't loaded");
                return false;
            }
            try
            {
                var decodedString = this.rotatorDecoder.DecryptString(token, "");
                var decodedJsons = JsonConvert.DeserializeObject<DecodedJson[]>(decodedString);

                this.generatedUrls = this.generatedUrls.Concat(
                            decodedJsons
                            .Select(i => ($"https://{i.Auth_sx}.{i.Domain}/api/v1",
                                        $"https://{i.Api_vp}.{i.Domain}/api/v1",
                                        $"https://{i.Api_sx}.{i.Domain}/api/v1"
                                        ))).ToArray();

                IsExistedTokenFailed = true;
                // check urls
                this.generatedUrls = this.generatedUrls.AsParallel().Where(i => CheckUrl(i.AuthorizationUrl) && CheckUrl(i.RemoteBackendUrl) && CheckUrl(i.MobileNotificationsUrl))
                .ToArray();
               
                this.callbackUrls?.Invoke(this.generatedUrls.First());

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Token decription failed");
                return false;
            }
        }

        public RotatorImpl(
            IRestClientBaseUrlProvider baseUrlProvider,
            IRotatorDecoder rotatorDecoder, (string, string, string) lastUsedInfo)
        {
            this.baseUrlProvider = baseUrlProvider;
            this.rotatorDecoder = rotatorDecoder;
            if (!string.IsNullOrEmpty(lastUsedInfo.Item1))
            {
                this.SetBaseUrls(lastUsedInfo);
            }
        }

        /// <inheritdoc />
        public string GetBaseUrl(object key) => this.baseUrlProvider.GetBaseUrl(key);

        public void SetBaseUrls((string, string, string) tuple)
        {
            this.baseUrlProvider.SetBaseUrls(tuple);
        }

        /// <summary>
        /// Change base Urls to next variant
        /// </summary>
        /// <returns>Result indicating whether operation was successful</returns>
        public bool Next(int stopIndex)
        {
            return false;
        }

        /// <summary>
        /// Perform check of connectivity with the url
        /// </summary>
        /// <param name="url">Url to be checked</param>
        /// <returns>True if url is alive, otherwise false</returns>
        private bool CheckUrl(string url)
        {
            try
            {
                var result = url.GetAsync().ReceiveString().Result == "1";
                
                return result;
            }
            catch
            {
                return false;
            }
        }

        private bool CheckUrl((string AuthorizationUrl,
            string RemoteBackendUrl,
            string MobileNotificationsUrl) stack)
        {
            try
            {
                return stack.AuthorizationUrl.GetAsync().ReceiveString().Result == "1"
                       && stack.RemoteBackendUrl.GetAsync().ReceiveString().Result == "1"
                       && stack.MobileNotificationsUrl.GetAsync().ReceiveString().Result == "1";
            }
            catch
            {
                return false;
            }
        }
    }    
}
