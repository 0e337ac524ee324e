/*
 * Hooks into Flurl's global before-call, after-call and error events and writes one NLog entry per
 * event. Requests and responses are logged at Info, errors at Error. LogCore builds each entry
 * from the relevant content: either full headers plus the pretty-printed JSON body, or, when
 * LogOnlyUrls is set, a single regex match from the body. Responses to requests whose body carries
 * an "action" field are labelled with that action's name. Register must run before a request is
 * made for that request to be logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl.Http.Configuration;
using Newtonsoft.Json;
using NLog;

namespace RpcBase.Client
{
    public static class RestClientLogRegister
    {
        private enum CallType { Request, Response, Error }
        
        /// <summary>
        /// Finds the "action" name/value pair in request bodies for the short form.
        /// RequestActionNameRegex matches the same text but also captures the value as "name".
        /// </summary>
        private static readonly Regex RequestRegex = 
            new Regex("\"action\":\\s*\"[^\"]+\"", RegexOptions.Compiled);
        private static readonly Regex RequestActionNameRegex =
            new Regex("\"action\":\\s*\"(?<name>[^\"]+)\"", RegexOptions.Compiled);
        /// <summary>
        /// Finds a "response" key followed by digits in response bodies, such as "response": 42.
        /// </summary>
        private static readonly Regex ResponseRegex = 
            new Regex("\"response\":\\s*[0-9]+", RegexOptions.Compiled);
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This switch is read on every log call. When it is true, only the short regex match is
        /// logged instead of the headers and full body.
        /// </summary>
        public static bool LogOnlyUrls { get; set; } = false;

        public static void Register()
        {
            FlurlHttp.Configure(settings =>
            {
                // Removing each handler before adding it stops a repeated Register from attaching
                // it twice, which would double every log entry.
                settings.BeforeCallAsync -= OnSettingsBeforeCallAsync;
                settings.BeforeCallAsync += OnSettingsBeforeCallAsync;
                settings.AfterCallAsync -= OnSettingsAfterCallAsync;
                settings.AfterCallAsync += OnSettingsAfterCallAsync;
                settings.OnErrorAsync -= OnErrorAsync;
                settings.OnErrorAsync += OnErrorAsync;
            });
        }

        private static async Task OnErrorAsync(HttpCall call)
        {
            await LogCore(call, CallType.Error).ConfigureAwait(false);
        }

        private static async Task OnSettingsBeforeCallAsync(HttpCall call)
        {
            await LogCore(call, CallType.Request).ConfigureAwait(false);
        }

        private static async Task OnSettingsAfterCallAsync(HttpCall call)
        {
            await LogCore(call, CallType.Response).ConfigureAwait(false);
        }

        private static async Task LogCore(HttpCall call, CallType type)
        {
            var str = new StringBuilder();

            // Responses log their reply content, while requests and errors both log the request
            // content. Response may be null here, hence the null-conditional.
            var content = type == CallType.Response ? call.Response?.Content : call.Request.Content;
            // A null content gives a null string, which skips the body section below.
            var contentStr = content != null ? await content.ReadAsStringAsync().ConfigureAwait(false) : null;
            
            // The response is labelled with the action named in the request body. For example, a
            // request {"action": "login"} yields "  - Response of action 'login'".
            if (type == CallType.Response && !string.IsNullOrEmpty(call.RequestBody))
            {
                var actionNameMatch = RequestActionNameRegex.Match(call.RequestBody);
                if (actionNameMatch.Success)
                {
                    str.AppendLine("  - Response of action '" + actionNameMatch.Groups["name"].Value + "'");
                }
            }

            // When the body is empty nothing more is appended, so the entry may hold only the
            // action label or be empty.
            if (!string.IsNullOrEmpty(contentStr))
            {
                if (!LogOnlyUrls)
                {
                    LogContentCompletely(call, type, str, content, contentStr);
                }
                else
                {
                    LogContentShort(type, str, contentStr);
                }
            }

            if (type == CallType.Error)
            {
                Logger.Error(str.ToString());
            }
            else
            {
                Logger.Info(str.ToString());
            }
        }
        
        private static void LogContentShort(CallType type, StringBuilder str, string contentStr)
        {
            // Errors get no regex, so the short form appends nothing for them.
            var r = type == CallType.Request ? RequestRegex : type == CallType.Response ? ResponseRegex : null;
            var match = r?.Match(contentStr);
            if (match?.Success == true)
            {
                str.AppendLine("  - Content:");
                str.AppendLine("    " + match.Value);
            }
        }

        private static void LogContentCompletely(HttpCall call, CallType type, StringBuilder str, HttpContent content, string contentStr)
        {
            str.AppendLine("  - Headers:");
            
            // Error calls get null headers and fall into the placeholder line. A response call
            // without a response does the same.
            System.Net.Http.Headers.HttpHeaders headers = type == CallType.Response ? call.Response?.Headers : type == CallType.Request ? call.Request.Headers : null;
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    str.AppendLine("    " + h.Key + ": " + string.Join(", ", h.Value));
                }
            }
            else
            {
                str.AppendLine("    [headers or response are null]");
            }

            if (content != null)
            {
                str.AppendLine("  - Content headers:");
                foreach (var h in content.Headers)
                {
                    str.AppendLine("    " + h.Key + ": " + string.Join(", ", h.Value));
                }

                if (contentStr?.Length > 0)
                {
                    str.AppendLine("  - Content:");
                    str.AppendLine(JsonPrettify(contentStr, "    "));
                }
            }
            else
            {
                str.AppendLine("  - [no content]");
            }
        }

        /// <summary>
        /// json must be non-null and non-empty, because json[0] is read first; LogCore only passes
        /// non-empty text. Text that does not start with '{' or '[', including text with leading
        /// whitespace, is returned unchanged.
        /// </summary>
        public static string JsonPrettify(string json, string indent)
        {
            if (json[0] != '{' && json[0] != '[')
            {
                return json;
            }
            
            try
            {
                string newJson;
                using (var stringReader = new StringReader(json))
                {
                    using (var stringWriter = new StringWriter())
                    {
                        var jsonTextReader = new JsonTextReader(stringReader);
                        var jsonTextWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented };
                        // WriteToken copies the tokens from the reader, so the writer's Indented
                        // setting reformats the value.
                        jsonTextWriter.WriteToken(jsonTextReader);
                        newJson = stringWriter.ToString();
                    }
                }
                
                if (!string.IsNullOrEmpty(indent))
                {
                    // Example: with indent "    ", {"a":1} becomes the three lines "    {", "
                    // \"a\": 1" and "    }", joined by CRLF. Blank lines are dropped.
                    newJson = string.Join("\r\n", newJson.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(i => indent + i));
                }
                
                return newJson;
            }
            catch (JsonException)
            {
                // Malformed JSON makes the reader throw a JsonException (JsonReaderException
                // derives from it), and the original text is logged as is.
                return json;
            }
        }
    }
}
