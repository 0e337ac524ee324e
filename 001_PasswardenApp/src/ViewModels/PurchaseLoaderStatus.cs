/*
 * Purchase load states; Loading comes after Loaded in value order.
 */
namespace Passwarden.App.ViewModels
{
    public enum PurchaseLoaderStatus
    {
        NotLoaded,
        Loaded,
        Loading,
        LoadingFailed
    }
}
