/*
 * Supplies service favicons to the UI through one shared instance. GetFaviconImage answers from an
 * in-memory cache or registers the caller as a waiter. The load methods run on thread-pool threads
 * and try, in order, an application resource, a PNG file in a Favicons folder beside the assembly,
 * and then the icon server. The server returns icon URLs whose bytes are downloaded, cached and
 * written to disk. CacheIcon is the single point where images enter the cache and pending waiters
 * are notified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Flurl.Http;
using Flurl.Util;
using Newtonsoft.Json;
using Passwarden.App.Helpers;

namespace Passwarden.App.Favicon
{
    public class GetFaviconResponce
    {
        private readonly long validCode;
        /// <summary>
        /// Holds a URL; its bytes are downloaded separately with GetBytesAsync.
        /// </summary>
        [JsonProperty("icon")] public string icon { get; set; }
        [JsonProperty("response")] public long Response { get; set; }
        [JsonProperty("error")]    public string ErrorMessage { get; set; }
        [JsonProperty("success")]  public bool InnerStatus { get; set; }
        
        /// <summary>
        /// validCode keeps its default of 0, so a response code of 0 or a success flag of true both
        /// count as success.
        /// </summary>
        [JsonIgnore]
        public bool Success => Response == validCode || InnerStatus;
    }

    public class FaviconService
    {
        /// <summary>
        /// Created in the static constructor; every static entry point forwards to this instance.
        /// </summary>
        private static FaviconService faviconService;

        /// <summary>
        /// CodeBase is a file URI, so going through Uri.LocalPath turns it into a plain local
        /// directory path before "/Favicons" is appended.
        /// </summary>
        static FaviconService()
        {
            faviconService = new FaviconService();
            var uri = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase));
            favPath = uri.LocalPath + "/Favicons";

            if (!Directory.Exists(favPath))
            {
                Directory.CreateDirectory(favPath);
            }
        }

        /// <summary>
        /// Returns null both for a blank key and for a key not cached yet. Only the second case
        /// registers the waiter, and this call itself starts no download.
        /// </summary>
        public static BitmapImage GetFaviconImage(string key, IFaviconWaiter waiter)
        {
            return faviconService.GetFaviconImageNonStatic(key, waiter);
        }

        /// <summary>
        /// Keys are lower-cased service keys. This dictionary also serves as the lock for both
        /// dictionaries.
        /// </summary>
        private Dictionary<string, BitmapImage> cachedIcons = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// Waiters for each key are held until the first image for that key is cached.
        /// </summary>
        private Dictionary<string, List<IFaviconWaiter>> waiters = 
            new Dictionary<string, List<IFaviconWaiter>>();

        private string iconApi = "https://icons.zalsator.example/api/v1/icon";
        private string iconsApi = "https://icons.zalsator.example/api/v1/icons";

        /// <summary>
        /// Moves both icon endpoints under one root, the app's ServerUrl setting.
        /// </summary>
        public static void SetServerUrl(string serverUrl)
        {
            faviconService.iconApi = serverUrl.TrimEnd('/') + "/icons/api/v1/icon";
            faviconService.iconsApi = serverUrl.TrimEnd('/') + "/icons/api/v1/icons";
        }

        private  BitmapImage GetFaviconImageNonStatic(string key, IFaviconWaiter waiter)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // Lower-casing makes lookups match the keys the loaders cache under.
            key = key.ToLower();

            // Worker-thread loads fill the cache and take the waiters under the same lock.
            lock (cachedIcons)
            {
                if (cachedIcons != null && cachedIcons.ContainsKey(key))
                {
                    return cachedIcons[key];
                }
                else
                {
                    if (waiters != null)
                    {
                        if (waiters.TryGetValue(key, out List<IFaviconWaiter> list))
                        {
                            // Duplicates are not filtered, so a waiter that asks twice is notified
                            // twice.
                            list.Add(waiter);
                        }
                        else
                        {
                            var valueList = new List<IFaviconWaiter>();
                            valueList?.Add(waiter);
                            if (valueList != null)
                            {
                                waiters.Add(key, valueList);
                            }
                        }
                    }
                    return null;
                }
            }
        }
        
        public static async void LoadAndCacheMultiFavicons(List<string> iconKeyList, string currentAccessToken)
        {
            // The bulk load runs at most once per process, and later calls are ignored even with
            // other keys. The flag is set before the work starts, so a failed load is not retried.
            if(alreadySentAll) return;       
            alreadySentAll = true;
            await Task.Run(() => faviconService.LoadAndCacheMultiFaviconsNonStatic(iconKeyList, currentAccessToken));
        }
        
        private async Task LoadAndCacheMultiFaviconsNonStatic(List<string> iconKeyList, string currentAccessToken)
        {
            var requestList = new List<string>();

            foreach(var key in iconKeyList)
            {
                var serviceKeyForDictionary = key.ToLower();

                // Icons shipped as application resources win, under names such as
                // "mail_BitmapImage".
                var res = Application.Current.Resources[serviceKeyForDictionary + "_BitmapImage"];

                if (res is BitmapImage bitmapImageFromDictionary)
                {
                    CacheIcon(serviceKeyForDictionary, bitmapImageFromDictionary);
                    continue;
                }

                // A key whose path would leave the Favicons folder gets null here, so it skips the
                // disk and is asked of the server.
                var filePath = GetIconFilePath(serviceKeyForDictionary);
        
                if (filePath != null && File.Exists(filePath))
                {
                    var fileBytes = File.ReadAllBytes(filePath);
                    
                    if (fileBytes != null)
                    {
                        CacheIcon(serviceKeyForDictionary, ImageFromBytes(fileBytes));
                        continue;
                    }
                }
                
                requestList.Add(serviceKeyForDictionary);
            }

            if (requestList.Count > 0)
            {
                // All missing keys go in one request, with services sent as a JSON array string
                // such as ["mail","bank"].
                var jsonArray = JsonConvert.SerializeObject(requestList);

                var param = new Dictionary<string, string>
                {
                    { "services", jsonArray},
                    { "extension", "png" }
                };
                            
                // The reply maps each service key to an icon URL.
                var iconList = await GetMultiFaviconsRequest("X-KS-ACCESS-TOKEN", currentAccessToken, param);
                
                if (iconList != null)
                {
                    try
                    {
                        // Each URL is downloaded in turn, and the first failure silently ends the
                        // remaining downloads. Server keys are used as returned, with no
                        // lower-casing.
                        foreach (var pair in iconList.ToKeyValuePairs())
                        {
                            var imageBytes = await pair.Value.ToString().GetBytesAsync().ConfigureAwait(false);
                            CacheIcon(pair.Key, ImageFromBytes(imageBytes));
                            
                            var filePath = GetIconFilePath(pair.Key);
        
                            // An existing file is never overwritten.
                            if (filePath != null && !File.Exists(filePath))
                            {
                                File.WriteAllBytes(filePath, imageBytes);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Records raw keys, so each key gets at most one single-icon load per process. "Mail" and
        /// "mail" are separate entries even though both end up under one cache key.
        /// </summary>
        private static HashSet<string> alreadySent = new HashSet<string>();
        private static string favPath;
        private static bool alreadySentAll = false;
        
        public static async void LoadAndCacheFavicon(string serviceKey, string currentAccessToken)
        {
            if (string.IsNullOrWhiteSpace(serviceKey) || alreadySent.Contains(serviceKey))
            {
                return;
            }

            alreadySent.Add(serviceKey);
            await Task.Run(() => faviconService.LoadAndCacheFaviconNonStatic(serviceKey, currentAccessToken));
        }

        private async Task LoadAndCacheFaviconNonStatic(string serviceKey, string currentAccessToken)
        {
            serviceKey = serviceKey.ToLower();

            // The check is done under the lock so a key already delivered by another load is not
            // fetched again.
            lock (cachedIcons)
            {
                if (cachedIcons == null || cachedIcons.ContainsKey(serviceKey)) return;
            }
            
            var serviceKeyForDictionary = serviceKey.ToLower() + "_BitmapImage";
            
            var res = Application.Current.Resources[serviceKeyForDictionary];

            if (res is BitmapImage bitmapImageFromDictionary)
            {
                CacheIcon(serviceKey, bitmapImageFromDictionary);
                return;
            }
            
            var filePath = GetIconFilePath(serviceKey);
        
            if (filePath != null && File.Exists(filePath))
            {
                var fileBytes = File.ReadAllBytes(filePath);
                
                if (fileBytes != null)
                {
                    CacheIcon(serviceKey, ImageFromBytes(fileBytes));
                    return;
                }
            }

            try
            {
                // Produces the query "service=<key>&extension=png".
                var param = new Dictionary<string, string> {{"service", serviceKey}, {"extension", "png"}};
            
                var result = await GetFaviconRequest("X-KS-ACCESS-TOKEN", currentAccessToken, param);
            
                // With no success or no icon URL nothing is cached, and waiters for the key stay
                // registered until some other load delivers it.
                if (result != null && result.Success && !string.IsNullOrEmpty(result.icon))
                {
                    try
                    {
                        var imageBytes = await result.icon.GetBytesAsync().ConfigureAwait(false);
                        
                        CacheIcon(serviceKey, ImageFromBytes(imageBytes));

                        // filePath was computed before the request, so a key rejected by
                        // GetIconFilePath is cached in memory but never saved.
                        if (filePath != null && !File.Exists(filePath))
                        {
                            File.WriteAllBytes(filePath, imageBytes);
                        }
                    }
                    catch (Exception e)
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Maps a key to "&lt;favicons folder&gt;/&lt;key&gt;.png", or to null if the path is
        /// invalid or resolves outside that folder; for example "../x" resolves one level up and is
        /// rejected.
        /// </summary>
        private static string GetIconFilePath(string serviceKey)
        {
            try
            {
                var baseDir = Path.GetFullPath(favPath);
                var fullPath = Path.GetFullPath(Path.Combine(baseDir, serviceKey + ".png"));
                // The trailing separator stops a sibling folder such as "Favicons2" from passing
                // the prefix check.
                var prefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the first non-null image for a key is kept. Waiters are notified once and then
        /// removed, so late registrations need a fresh lookup. This is called from Task.Run threads
        /// as well, so the cache and the waiters are changed under a lock.
        /// </summary>
        private void CacheIcon(string serviceKey, BitmapImage bitmapImage)
        {
            lock (cachedIcons)
            {
                // Null images are ignored, so a failed decode does not block a later valid image
                // for the same key.
                if (cachedIcons != null && !cachedIcons.ContainsKey(serviceKey) && bitmapImage != null)
                {
                    cachedIcons.Add(serviceKey, bitmapImage);
                
                    if (waiters != null && waiters.TryGetValue(serviceKey, out List<IFaviconWaiter> waitersForKey))
                    {
                        foreach (var waiter in waitersForKey)
                        {
                            // FaviconIsReady runs on the loading thread, usually a thread-pool
                            // thread, while the lock is held.
                            waiter.FaviconIsReady(bitmapImage);
                        }
                        waiters.Remove(serviceKey);
                    }
                }
            }
        }

        private BitmapImage ImageFromBytes(byte[] imageData)
        {
            // An empty download yields null, which CacheIcon then ignores.
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            
            var bitmapImage = new BitmapImage();
            using (var stream = new MemoryStream(imageData))
            {
                stream.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole stream during EndInit, so the stream can be disposed
                // right after.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = null;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
            }

            // Freezing lets an image built on a worker thread be used by the UI thread.
            bitmapImage.Freeze();

            return bitmapImage;
        }

        private async Task<GetFaviconResponce> GetFaviconRequest(string headerKey, string headerValue, object queryParams = null)
        {
            try
            {
                
                // The dictionary's pairs become query parameters. Any HTTP, network or JSON
                // failure makes this return null.
                return await iconApi
                    .WithHeader(headerKey, headerValue)
                    .SetQueryParams(queryParams ?? string.Empty)
                    .GetAsync()
                    .ReceiveJson<GetFaviconResponce>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        
        private async Task<Dictionary<string, string>> GetMultiFaviconsRequest(string headerKey, string headerValue, object queryParams = null)
        {
            try
            {
                
                // The response is read as a key-to-URL dictionary; any failure returns null and
                // the caller caches nothing from this batch.
                return await iconsApi
                    .WithHeader(headerKey, headerValue)
                    .SetQueryParams(queryParams ?? string.Empty)
                    .GetAsync()
                    .ReceiveJson<Dictionary<string, string>>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        
        
    }
}
