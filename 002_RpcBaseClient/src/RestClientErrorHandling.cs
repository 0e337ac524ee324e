/*
 * Replaces Flurl's global JSON serializer with a Newtonsoft one whose error callback marks every
 * error as handled. A bad value in a reply is then skipped instead of making ReceiveJson throw.
 */
using Flurl.Http;
using Flurl.Http.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;

namespace RpcBase.Client
{
    public static class RestClientErrorHandling
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        
        public static void Register()
        {
            FlurlHttp.Configure(settings => 
            {
                settings.JsonSerializer = 
                    new NewtonsoftJsonSerializer(new JsonSerializerSettings { Error = ErrorHandler });
            });
        }

        private static void ErrorHandler(object o, ErrorEventArgs e)
        {
            e.ErrorContext.Handled = true;
        }
    }
}
