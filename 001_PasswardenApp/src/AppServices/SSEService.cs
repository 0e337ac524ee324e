/*
 * Keeps one long-lived server-sent events connection open for the current keychain and passes each
 * received event to SyncService. Login, logout and keychain-initialized messages from the
 * messenger drive StartSSELogic and StopSSELogic. These two are linked by the shared haveToWork
 * flag and the list of cancellation token sources, so a stop cancels the active request and ends
 * the retry loop. StartSSELogic builds the request from the keychain UUID and access token,
 * ParseResponseData reads the stream line by line, and ConvertResponseData turns each data line
 * into an event. When the server is unreachable, returns an error status or rejects an expired
 * token, the loop waits or refreshes the token, then reconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using RpcBase.Client;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;

namespace Passwarden.App.AppServices
{
    [ExcludeFromCodeCoverage]
    public class SSEService
    {
        private readonly ILogger Logger = LogManagerFactory.DefaultLogManager.GetLogger<SSEService>();

        private readonly IMessenger messenger;
        private readonly IRpcServiceExtended rpcService;

        /// <summary>
        /// Holds the source for the active request. StartSSELogic leaves exactly one entry after
        /// setup, and StopSSELogic cancels every entry.
        /// </summary>
        private List<CancellationTokenSource> SSECancellationTokenSource = new List<CancellationTokenSource>();

        private SyncService syncService;

        /// <summary>
        /// True while the loop in StartSSELogic should keep reconnecting; it is set just before
        /// each request and cleared only by StopSSELogic, and while it is true further starts
        /// return early.
        /// </summary>
        private bool haveToWork;

        private Task SSETask;
        /// <summary>
        /// Keychain whose events are streamed, sent as the kc_uuid query value; null or empty makes
        /// StartSSELogic return without connecting.
        /// </summary>
        private string CurrentKeyChainUUID;

        private CancellationToken SSECancellationToken;

        public SSEService(IMessenger messenger, IRpcServiceExtended rpcService)
        {
            this.messenger = messenger;
            this.rpcService = rpcService;
            this.messenger.Subscribe(AppMessages.Login, this, this.OnLoginMessage);
            this.messenger.Subscribe(AppMessages.Logout, this, this.OnLogoutMessage);
            this.messenger.Subscribe<AppMessages, string>(AppMessages.CurrentKeyChainInitialized, this, this.OnKeyChainChange);
        }

        /// <summary>
        /// A repeated UUID is ignored; otherwise the running stream is stopped and, 200 ms later,
        /// started again for the new keychain.
        /// </summary>
        private async void OnKeyChainChange(string obj)
        {
            try
            {
                await Task.Run(async () =>
                {
                    if (CurrentKeyChainUUID == obj)
                        return;
                    CurrentKeyChainUUID = obj;
                    this.StopSSELogic();
                    await Task.Delay(200);
                    SSETask = null;
                    await this.StartSSELogic();
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {

            }
        }

        internal void ClearData()
        {
            this.StopSSELogic();
            SSETask = null;
        }

        private async void OnLogoutMessage()
        {
            this.StopSSELogic();
            await Task.Delay(200);
            SSETask = null;
        }

        /// <summary>
        /// A non-null SSETask means a stream was already started, so it is stopped first; the new
        /// start runs on the thread pool and connects after the one-second delay in StartSSELogic.
        /// </summary>
        public void OnLoginMessage()
        {
            if (SSETask != null)//logged in from a user that is not keychainsettings.current user
            {
                this.StopSSELogic();
            }

            this.SSETask = Task.Run(async () =>
            {
                await this.StartSSELogic();
            });
        }

        static int pendingStarts = 0;

        /// <summary>
        /// Each caller raises the counter, waits a second and lowers it; only the last caller of a
        /// burst sees zero and proceeds, so overlapping starts collapse into one. The counter is
        /// static and updated atomically.
        /// </summary>
        public async Task StartSSELogic()
        {
            Interlocked.Increment(ref pendingStarts);
            await Task.Delay(1000);
            if (Interlocked.Decrement(ref pendingStarts) != 0)
                return;

            if (String.IsNullOrEmpty(CurrentKeyChainUUID))
                return;

            // A loop is already running, so this call leaves it in place.
            if (haveToWork)
                return;

            // StopSSELogic sets syncService to null, so it is resolved again here before any event
            // is forwarded.
            if (syncService == null)
            {
                syncService = SimpleIoc.Default.GetInstance<SyncService>();
            }

            do
            {
                try
                {
                    // Follows the keychain the crypto service reports now, so a reconnect after a
                    // keychain switch uses the new UUID.
                    if (SimpleIoc.Default.GetInstance<CryptoService>().GetCurrentKeychainUUID().CompareTo(CurrentKeyChainUUID) != 0)
                        CurrentKeyChainUUID = SimpleIoc.Default.GetInstance<CryptoService>().GetCurrentKeychainUUID();

                    HttpWebRequest request = WebRequest.CreateHttp(SimpleIoc.Default.GetInstance<IRestClientBaseUrlProvider>().GetBaseUrl(BaseUrlKey.SSE) + $"?kc_uuid={CurrentKeyChainUUID}");
                    request.Headers.Add("X-KS-ACCESS-TOKEN", rpcService.CurrentAccessToken);

                    // Cancels and drops any earlier source before creating the one whose token
                    // guards this request.
                    if(SSECancellationTokenSource.Count != 0)
                        foreach (var t in this.SSECancellationTokenSource)
                            t.Cancel();

                    this.SSECancellationTokenSource.Clear();
                    this.SSECancellationTokenSource.Add(new CancellationTokenSource());
                    this.SSECancellationToken = this.SSECancellationTokenSource.Last().Token;

                    this.haveToWork = true;

                    // GetResponse blocks until headers arrive; the loop repeats whenever the
                    // stream ends or fails until StopSSELogic clears haveToWork.
                    // Cancelling the token aborts the request, so a stop ends a read that is
                    // waiting for the next event.
                    using (this.SSECancellationToken.Register(request.Abort))
                    {
                        await this.ParseResponseData(request.GetResponse(), this.SSECancellationToken);
                    }
                }
                catch (WebException e)//can be disconnected too
                {
                    // No response at all means the host could not be reached, and the loop waits
                    // 30 seconds before reconnecting.
                    if (e.Response == null)
                    {//server unreachable
                        await Task.Delay(30000);
                    }
                    // A 401 triggers a token refresh before the next attempt; a failed refresh or
                    // any other error status waits 30 seconds before the request is retried.
                    if ((e.Response as HttpWebResponse) != null && (e.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        //token expired
                        try
                        {
                            await rpcService.LoginWithRefreshToken(rpcService.RefreshToken);
                        }
                        catch
                        {
                            await Task.Delay(30000);
                        }
                    }
                    else if (e.Response != null)
                    {
                        await Task.Delay(30000);
                    }
                }
                catch (Exception e)
                {
                    // Cancellation ends the method instead of reconnecting.
                    if (e is OperationCanceledException)
                        return;
                    // ParseResponseData raises this message after repeated read failures; other
                    // errors reconnect without a pause.
                    if (e.Message == "Network is unreachable")
                    {
                        await Task.Delay(30000);
                    }
                }
            } while (this.haveToWork);
        }

        /// <summary>
        /// Clears the loop flag and cancels the sources, aborting the request that is open. The
        /// sync service reference is dropped and is resolved again on the next start.
        /// </summary>
        public void StopSSELogic()
        {
            this.syncService = null;
            this.haveToWork = false;
            foreach (var t in this.SSECancellationTokenSource)
                t.Cancel();
        }

        static int networkErrorCounter;

        private async Task ParseResponseData(WebResponse response, CancellationToken cancellationToken)
        {
            networkErrorCounter = 0;
            var stream = response.GetResponseStream();
            try
            {
                using (var reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var line = await reader.ReadLineAsync();

                        if (!String.IsNullOrEmpty(line))
                        {
                            // Only lines starting with "d" are used, with their first five
                            // characters dropped, so the line "data:abc" passes "abc" on; blank
                            // lines and other lines are ignored.
                            if (line.StartsWith("d"))
                            {
                                this.ConvertResponseData(line.Substring(5));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation passes through unchanged. Any other error raised after the token
                // was cancelled, such as a read failing because the request was aborted, becomes
                // OperationCanceledException, so StartSSELogic stops rather than reconnects.
                if (e is OperationCanceledException)
                    throw e;
                cancellationToken.ThrowIfCancellationRequested();

                networkErrorCounter++;
                if (networkErrorCounter >= 10)
                    throw new Exception("Network is unreachable", e);
            }
            finally
            {
                networkErrorCounter = 0;
            }
        }

        /// <summary>
        /// Parses one data payload into an event through NotificationGenerator and hands it to
        /// syncService; a null event is dropped.
        /// </summary>
        private void ConvertResponseData(string data)
        {
            try
            {
                IEvent Event = NotificationGenerator.GetInnerInfoFromString(data);

                if (Event == null)
                    return;

                this.syncService.ProcessEvent(Event);
            }
            catch
            {

            }
        }
    }
}
