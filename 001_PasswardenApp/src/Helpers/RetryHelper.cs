/*
 * Runs an async operation under a Polly policy that retries while the result fails a predicate,
 * with a fixed wait between tries.
 */
using MetroLog;
using Polly;
using Polly.Retry;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.Helpers
{
    public class RetryHelper<T>
    {
        private readonly AsyncRetryPolicy<T> policy;

        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<RetryHelper<T>>();

        /// <summary>
        /// Retries without any delay.
        /// </summary>
        public RetryHelper(int maxAttemptCnt, Func<T, bool> predicate) : 
            this(maxAttemptCnt, TimeSpan.Zero, predicate)
        {
        
        }
        public RetryHelper(int maxAttemptCnt, int sleepDurationMs, Func<T, bool> predicate) :
            this(maxAttemptCnt, TimeSpan.FromMilliseconds(sleepDurationMs), predicate)
        {
        
        }

        public RetryHelper(int maxAttemptCnt, TimeSpan sleepDuration, Func<T, bool> predicate)
        {
            // Retries results for which predicate returns false, up to maxAttemptCnt times after
            // the first call; if every try fails, the last result is returned instead of an
            // exception, and exceptions from the handler are not retried.
            policy = Policy<T>
                .HandleResult(i => !predicate(i))
                .WaitAndRetryAsync(maxAttemptCnt, i => sleepDuration);
        }

        public async Task<T> Run(Func<CancellationToken, int, Task<T>> handler, CancellationToken token = default)
        {
            int attempt = 0;
            return await policy.ExecuteAsync(async (t) =>
            {
                // attempt is captured and incremented on each call, so the handler sees 0 on the
                // first try; with maxAttemptCnt 3 it can see 0 through 3.
                return await handler(t, attempt++);
            }, token);
        }
    }
}
