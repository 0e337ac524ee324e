/*
 * Sales banner load states; NoOffer, not NotLoaded, is the zero default.
 */
namespace Passwarden.App.Models
{
    public enum SalesBannerState
    {
        NoOffer,
        NotLoaded,
        Loading,
        Loaded
    }
}
