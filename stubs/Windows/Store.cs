// Stand-in for the Windows Store service the app calls: the request for the store's
// rate-and-review dialog. This machine has no store to show it, so the request comes back not sent
// (Error).
using Windows.Foundation;

namespace Windows.Services.Store
{
    public enum StoreRateAndReviewStatus
    {
        Succeeded,
        Error
    }

    public sealed class StoreRateAndReviewResult
    {
        public StoreRateAndReviewStatus Status { get; internal set; }
    }

    public sealed class StoreContext
    {
        public static StoreContext GetDefault()
        {
            return new StoreContext();
        }

        public IAsyncOperation<StoreRateAndReviewResult> RequestRateAndReviewAppAsync()
        {
            return AsyncOperation<StoreRateAndReviewResult>.FromResult(new StoreRateAndReviewResult { Status = StoreRateAndReviewStatus.Error });
        }
    }
}
